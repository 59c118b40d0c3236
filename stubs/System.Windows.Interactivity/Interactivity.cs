// Stand-in for the Blend SDK's System.Windows.Interactivity: Behavior<T> and the attached
// Interaction.Behaviors collection that attaches each behaviour to its element.
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace System.Windows.Interactivity
{
    public abstract class Behavior : DependencyObject
    {
        public DependencyObject AssociatedObjectBase { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            // Attaching again simply replaces the element in this stub; the Blend SDK's Behavior
            // throws when it is already attached to another object or when the element is not of
            // its type.
            AssociatedObjectBase = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObjectBase = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject => (T)AssociatedObjectBase;
    }

    public class BehaviorCollection : ObservableCollection<Behavior>
    {
        internal DependencyObject Owner { get; set; }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            if (Owner == null)
            {
                return;
            }

            if (e.OldItems != null)
            {
                foreach (Behavior behavior in e.OldItems)
                {
                    behavior.Detach();
                }
            }

            if (e.NewItems != null)
            {
                foreach (Behavior behavior in e.NewItems)
                {
                    behavior.Attach(Owner);
                }
            }
        }
    }

    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>
        /// The behaviours of <paramref name="obj"/>; one collection per element, made on first use.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection { Owner = obj };
                obj.SetValue(BehaviorsProperty, behaviors);
            }

            return behaviors;
        }
    }
}
