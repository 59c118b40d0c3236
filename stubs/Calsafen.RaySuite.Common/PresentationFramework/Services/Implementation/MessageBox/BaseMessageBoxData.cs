// Stand-in for the vendor's Calsafen.RaySuite.Common library: what a message box shows.
using System;
using System.Windows;
using Calsafen.RaySuite.Common.Practises.Mvvm;

namespace Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation.MessageBox
{
    /// <summary>
    /// The text, image, buttons and title of a message box; a template may add content below the text.
    /// </summary>
    public abstract class BaseMessageBoxData : NotifyPropertyChangedImpl
    {
        protected BaseMessageBoxData(string content, MessageBoxImage image, MessageBoxButton buttons)
        {
            this.Content = content;
            this.Type = image;
            this.Buttons = buttons;
        }

        public string Content { get; }

        public MessageBoxImage Type { get; set; }

        public MessageBoxButton Buttons { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Tells whether a button is enabled; null enables all.
        /// </summary>
        public Predicate<MessageBoxResult> ButtonStatePredicate { get; set; }

        /// <summary>
        /// A template shown below the text, with this data as its content; null shows none.
        /// </summary>
        public virtual DataTemplate MessageContentTemplate
        {
            get { return null; }
        }
    }
}
