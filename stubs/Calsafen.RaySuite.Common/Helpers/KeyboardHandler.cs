// Stand-in for the vendor's Calsafen.RaySuite.Common library: key shortcuts that a view model registers and a view attaches.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Calsafen.RaySuite.Common.Helpers.KeyboardHandler
{
    /// <summary>
    /// Commands by key and modifiers.
    /// </summary>
    public interface IKeyboardHandler
    {
        void Register(Key key, ModifierKeys modifiers, ICommand command);

        /// <summary>
        /// Runs the command of the key, if one is registered and can execute; true when it ran.
        /// </summary>
        bool Handle(Key key, ModifierKeys modifiers);
    }

    /// <summary>
    /// The commands of a view model; the attached Handler runs them on the element's key presses.
    /// </summary>
    public class KeyboardHandler : IKeyboardHandler
    {
        public static readonly DependencyProperty HandlerProperty = DependencyProperty.RegisterAttached(
            "Handler", typeof(IKeyboardHandler), typeof(KeyboardHandler), new PropertyMetadata(null, OnHandlerChanged));

        private readonly Dictionary<Tuple<Key, ModifierKeys>, ICommand> commands = new Dictionary<Tuple<Key, ModifierKeys>, ICommand>();

        public static IKeyboardHandler GetHandler(DependencyObject element)
        {
            return (IKeyboardHandler)element.GetValue(HandlerProperty);
        }

        public static void SetHandler(DependencyObject element, IKeyboardHandler value)
        {
            element.SetValue(HandlerProperty, value);
        }

        public void Register(Key key, ModifierKeys modifiers, ICommand command)
        {
            this.commands[Tuple.Create(key, modifiers)] = command;
        }

        public bool Handle(Key key, ModifierKeys modifiers)
        {
            ICommand command;
            if (!this.commands.TryGetValue(Tuple.Create(key, modifiers), out command) || !command.CanExecute(null))
            {
                return false;
            }

            command.Execute(null);
            return true;
        }

        private static void OnHandlerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewKeyDown -= OnPreviewKeyDown;
            if (e.NewValue != null)
            {
                element.PreviewKeyDown += OnPreviewKeyDown;
            }
        }

        private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            IKeyboardHandler handler = GetHandler((DependencyObject)sender);
            if (handler != null && handler.Handle(e.Key, Keyboard.Modifiers))
            {
                e.Handled = true;
            }
        }
    }
}
