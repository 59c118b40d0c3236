// Stand-in for the vendor's Calsafen.RaySuite.Common library: the entries of a backstage (pages, buttons, separators).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Calsafen.RaySuite.Common.Practises.Mvvm;

namespace Calsafen.RaySuite.Common.Controls.BackStage.Items
{
    /// <summary>
    /// An entry of the backstage menu.
    /// </summary>
    public abstract class BackStageItem : NotifyPropertyChangedImpl
    {
        private bool isChecked;

        private bool isEnabled = true;

        protected BackStageItem(string header)
        {
            this.Header = header;
        }

        public string Header { get; }

        /// <summary>
        /// A checked page is the one shown; checking a page unchecks the others.
        /// </summary>
        public bool IsChecked
        {
            get { return this.isChecked; }
            set
            {
                this.isChecked = value;
                this.RaisePropertyChanged(nameof(this.IsChecked));
            }
        }

        public virtual bool IsEnabled
        {
            get { return this.isEnabled; }
            set
            {
                this.isEnabled = value;
                this.RaisePropertyChanged(nameof(this.IsEnabled));
            }
        }

        /// <summary>
        /// What the backstage shows while this entry is checked; null for entries that are not pages.
        /// </summary>
        internal virtual FrameworkElement PageContent
        {
            get { return null; }
        }
    }

    /// <summary>
    /// A page: its control T is made on first showing, with the page as its DataContext.
    /// </summary>
    public class BackStagePage<T> : BackStageItem
        where T : Control
    {
        private T control;

        public BackStagePage(string header)
            : base(header)
        {
        }

        internal override FrameworkElement PageContent
        {
            get
            {
                if (this.control == null)
                {
                    this.control = Activator.CreateInstance<T>();
                    this.control.DataContext = this;
                }

                return this.control;
            }
        }
    }

    /// <summary>
    /// A button that runs a command.
    /// </summary>
    public class BackStageButton : BackStageItem
    {
        public BackStageButton(string header, ICommand command)
            : base(header)
        {
            this.Command = command;
        }

        public ICommand Command { get; }
    }

    /// <summary>
    /// A line between groups of entries.
    /// </summary>
    public class BackStageSeparator : BackStageItem
    {
        public BackStageSeparator()
            : base(null)
        {
        }
    }
}
