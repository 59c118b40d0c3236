// Stand-in for the vendor's Calsafen.RaySuite.Common library: screens of a RayApplication, built from a view and a view model.
using System;
using System.Windows.Input;
using Calsafen.RaySuite.Common.Practises.Mvvm;

namespace Calsafen.RaySuite.Common.PresentationFramework
{
    /// <summary>
    /// A screen with its view (presenter) and view model.
    /// </summary>
    public interface IRayScreenMvvm<out TView, out TViewModel>
        where TView : RayScreenControl
        where TViewModel : RayViewModel
    {
        TView Presenter { get; }
    }

    /// <summary>
    /// Raised before a screen becomes the current one.
    /// </summary>
    public class ScreenOpeningEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Raised after a screen became the current one.
    /// </summary>
    public class ScreenOpenedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Raised before the current screen is left; setting Cancel keeps it.
    /// </summary>
    public class ScreenClosingEventArgs : EventArgs
    {
        public ScreenClosingEventArgs(string newScreenId)
        {
            this.NewScreenId = newScreenId;
        }

        public string NewScreenId { get; }

        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Raised after the screen was left.
    /// </summary>
    public class ScreenClosedEventArgs : EventArgs
    {
    }

    public delegate void ScreenOpenedHandler(object sender, ScreenOpenedEventArgs e);

    /// <summary>
    /// A screen registered with a <see cref="RayApplication"/> under an id.
    /// </summary>
    public abstract class RayScreen : NotifyPropertyChangedImpl
    {
        private string name;

        private ICommand showHelp;

        private RayScreenControl presenter;

        public event EventHandler<ScreenOpeningEventArgs> ScreenOpening;

        public event ScreenOpenedHandler ScreenOpened;

        public event EventHandler<ScreenClosingEventArgs> ScreenClosing;

        public event EventHandler<ScreenClosedEventArgs> ScreenClosed;

        public string Id { get; internal set; }

        public string Name
        {
            get { return this.name; }
            set
            {
                this.name = value;
                this.RaisePropertyChanged(nameof(this.Name));
            }
        }

        public RayApplication RayApplication { get; internal set; }

        /// <summary>
        /// The view; it and its view model are made on first use.
        /// </summary>
        public RayScreenControl Presenter
        {
            get
            {
                if (this.presenter == null)
                {
                    // Set before OnReady runs, so that OnReady may already reach the presenter.
                    RayViewModel viewModel;
                    this.presenter = this.CreatePresenter(out viewModel);
                    viewModel.Ready();
                    this.presenter.Ready();
                }

                return this.presenter;
            }
        }

        /// <summary>
        /// Opens this screen's help; enabled while <see cref="CanOpenHelp"/> is true.
        /// </summary>
        public ICommand ShowHelp
        {
            get { return this.showHelp ?? (this.showHelp = new RelayCommand(p => this.OpenHelp(), p => this.CanOpenHelp())); }
        }

        /// <summary>
        /// Goes to another screen of the application.
        /// </summary>
        public void GoTo(string id, bool addToHistory)
        {
            this.RayApplication.GoTo(id, addToHistory);
        }

        protected virtual bool CanOpenHelp()
        {
            return false;
        }

        protected virtual void OpenHelp()
        {
        }

        protected abstract RayScreenControl CreatePresenter(out RayViewModel viewModel);

        internal bool OnClosing(ScreenClosingEventArgs e)
        {
            this.ScreenClosing?.Invoke(this, e);
            return !e.Cancel;
        }

        internal void OnOpening()
        {
            this.ScreenOpening?.Invoke(this, new ScreenOpeningEventArgs());
        }

        internal void OnOpened()
        {
            this.ScreenOpened?.Invoke(this, new ScreenOpenedEventArgs());
        }

        internal void OnClosed()
        {
            this.ScreenClosed?.Invoke(this, new ScreenClosedEventArgs());
        }
    }

    /// <summary>
    /// A screen that makes its view and view model, joins them and calls their OnReady.
    /// </summary>
    public abstract class RayScreen<TView, TViewModel> : RayScreen, IRayScreenMvvm<TView, TViewModel>
        where TView : RayScreenControl, new()
        where TViewModel : RayViewModel, new()
    {
        TView IRayScreenMvvm<TView, TViewModel>.Presenter
        {
            get { return (TView)this.Presenter; }
        }

        protected override RayScreenControl CreatePresenter(out RayViewModel viewModel)
        {
            viewModel = new TViewModel { RayScreen = this };
            return new TView { RayScreen = this, DataContext = viewModel };
        }
    }
}
