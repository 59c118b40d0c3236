// Stand-in for the vendor's Calsafen.RaySuite.Common library: the application object that holds the screens and the shared services.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Calsafen.RaySuite.Common.Animation;
using Calsafen.RaySuite.Common.Core.Services;
using Calsafen.RaySuite.Common.Practises.EventAggregator;
using Calsafen.RaySuite.Common.Practises.Mvvm;
using Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation;
using Calsafen.RaySuite.Common.PresentationFramework.Settings;
using Calsafen.RaySuite.Common.RayFlow.Services;

namespace Calsafen.RaySuite.Common.PresentationFramework
{
    /// <summary>
    /// Holds the screens registered by id, navigates between them and gives the shared services.
    /// </summary>
    public abstract class RayApplication : NotifyPropertyChangedImpl
    {
        /// <summary>
        /// The settings key that stores whether animations are off.
        /// </summary>
        private const string AnimationDisabledKey = "AnimationDisabled";

        private readonly Dictionary<string, RayScreen> screens = new Dictionary<string, RayScreen>();

        private RayScreen currentScreen;

        private RayFlowEntityService rayFlowEntityService;

        private ISettingsProvider settingsProvider;

        private ICommand showHelp;

        private ICommand showHelpToc;

        static RayApplication()
        {
            // Commands are asked for their state again after each input, as WPF's own commands are.
            RelayCommand.JoinRequery = h => CommandManager.RequerySuggested += h;
            RelayCommand.LeaveRequery = h => CommandManager.RequerySuggested -= h;
        }

        protected RayApplication(IMessageBoxService messageBoxService, IBackgroundWorkService backgroundWorkService)
        {
            this.MessageBoxService = messageBoxService;
            this.BackgroundWorkService = backgroundWorkService;
        }

        /// <summary>
        /// The application's id; it is also the category of its settings.
        /// </summary>
        public abstract string AppId { get; }

        public IMessageBoxService MessageBoxService { get; }

        public IBackgroundWorkService BackgroundWorkService { get; }

        public IEventAggregator EventAggregator { get; } = new Practises.EventAggregator.EventAggregator();

        /// <summary>
        /// The screens gone to with history, the current one last.
        /// </summary>
        public Stack<RayScreen> HistoryManager { get; } = new Stack<RayScreen>();

        public RayScreen CurrentScreen
        {
            get { return this.currentScreen; }
            private set
            {
                this.currentScreen = value;
                this.RaisePropertyChanged(nameof(this.CurrentScreen));
            }
        }

        public RayFlowEntityService RayFlowEntityService
        {
            get { return this.rayFlowEntityService; }
            set
            {
                this.rayFlowEntityService = value;
                this.RaisePropertyChanged(nameof(this.RayFlowEntityService));
            }
        }

        /// <summary>
        /// Opens help files; <see cref="ShowHelp"/> and <see cref="ShowHelpToc"/> need one.
        /// </summary>
        public ChmHelpProvider HelpProvider { get; set; }

        /// <summary>
        /// Stores the framework's own settings; setting it applies the stored animation setting.
        /// </summary>
        public ISettingsProvider SettingsProvider
        {
            get { return this.settingsProvider; }
            set
            {
                this.settingsProvider = value;
                RaySuiteCommonAnimationManager.Instance.AnimationsEnabled = !value.GetSetting<bool>(this.AppId, AnimationDisabledKey);
            }
        }

        public bool AreAnimationsEnabled
        {
            get { return RaySuiteCommonAnimationManager.Instance.AnimationsEnabled; }
            set
            {
                RaySuiteCommonAnimationManager.Instance.AnimationsEnabled = value;
                this.SettingsProvider?.SaveSetting(this.AppId, AnimationDisabledKey, !value);
                this.RaisePropertyChanged(nameof(this.AreAnimationsEnabled));
            }
        }

        /// <summary>
        /// Opens the help topic given as the command parameter.
        /// </summary>
        public ICommand ShowHelp
        {
            get { return this.showHelp ?? (this.showHelp = new RelayCommand(p => this.HelpProvider.ShowHelp((string)p), p => this.HelpProvider != null)); }
        }

        /// <summary>
        /// Opens the help's table of contents.
        /// </summary>
        public ICommand ShowHelpToc
        {
            get { return this.showHelpToc ?? (this.showHelpToc = new RelayCommand(p => this.HelpProvider.ShowHelp(), p => this.HelpProvider != null)); }
        }

        /// <summary>
        /// Registers a screen under its id and display name.
        /// </summary>
        public void RegisterScreen(string id, string name, RayScreen screen)
        {
            screen.Id = id;
            screen.Name = name;
            screen.RayApplication = this;
            this.screens.Add(id, screen);
        }

        public RayScreen GetScreen(string id)
        {
            return this.screens[id];
        }

        /// <summary>
        /// Gets the registered screen of the given type.
        /// </summary>
        public RayScreen GetScreen(Type screenType)
        {
            return this.screens.Values.First(screenType.IsInstanceOfType);
        }

        public void GoTo(string id)
        {
            this.GoTo(id, true);
        }

        /// <summary>
        /// Makes the screen with the given id the current one, unless the current screen cancels its closing.
        /// </summary>
        public void GoTo(string id, bool addToHistory)
        {
            var target = this.screens[id];
            var old = this.CurrentScreen;
            if (target == old || (old != null && !old.OnClosing(new ScreenClosingEventArgs(id))))
            {
                return;
            }

            // The view and view model are made (and ready) before the screen hears of its opening.
            _ = target.Presenter;
            target.OnOpening();
            if (addToHistory)
            {
                this.HistoryManager.Push(target);
            }

            this.CurrentScreen = target;
            old?.OnClosed();
            target.OnOpened();
        }
    }
}
