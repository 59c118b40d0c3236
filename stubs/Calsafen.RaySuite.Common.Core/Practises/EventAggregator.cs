// Stand-in for the vendor's Calsafen.RaySuite.Common library: the publish/subscribe events that LorraVo uses.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Calsafen.RaySuite.Common.Practises.EventAggregator
{
    /// <summary>
    /// Where a subscriber is called.
    /// </summary>
    public enum ThreadOption
    {
        /// <summary>On the publishing thread.</summary>
        PublisherThread,

        /// <summary>On the UI thread: through the synchronization context of the subscribing thread, if it has one.</summary>
        UIThread
    }

    /// <summary>
    /// Hands out one shared instance per event type.
    /// </summary>
    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : new();
    }

    /// <summary>
    /// Hands out one shared instance per event type.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, object> events = new Dictionary<Type, object>();

        public TEvent GetEvent<TEvent>() where TEvent : new()
        {
            lock (this.events)
            {
                if (!this.events.TryGetValue(typeof(TEvent), out object existing))
                {
                    existing = new TEvent();
                    this.events.Add(typeof(TEvent), existing);
                }

                return (TEvent)existing;
            }
        }
    }

    /// <summary>
    /// An event with a payload: Publish calls every subscriber.
    /// </summary>
    public class PubSubEvent<TPayload>
    {
        private readonly List<KeyValuePair<Action<TPayload>, SynchronizationContext>> subscribers = new List<KeyValuePair<Action<TPayload>, SynchronizationContext>>();

        public void Subscribe(Action<TPayload> action)
        {
            this.Subscribe(action, ThreadOption.PublisherThread);
        }

        public void Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            SynchronizationContext context = threadOption == ThreadOption.UIThread ? SynchronizationContext.Current : null;
            lock (this.subscribers)
            {
                this.subscribers.Add(new KeyValuePair<Action<TPayload>, SynchronizationContext>(action, context));
            }
        }

        public void Publish(TPayload payload)
        {
            KeyValuePair<Action<TPayload>, SynchronizationContext>[] current;
            lock (this.subscribers)
            {
                current = this.subscribers.ToArray();
            }

            foreach (var subscriber in current)
            {
                if (subscriber.Value == null)
                {
                    subscriber.Key(payload);
                }
                else
                {
                    Action<TPayload> action = subscriber.Key;
                    subscriber.Value.Post(_ => action(payload), null);
                }
            }
        }
    }
}
