namespace LorraVo.Presentation.Screen.Home.ViewModel
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    
    using System.Windows.Input;
    
    using Calsafen.RaySuite.Common.Controls.Specialized;
    using Calsafen.RaySuite.Common.Localization.Localization;
    using Calsafen.RaySuite.Common.PresentationFramework;
    using Calsafen.RaySuite.Common.Practises.Mvvm;
    
    using Calsafen.RaySuite.Common.Interop;
    
    using log4net;
    
    using LorraVo.Presentation.Screen.Viewer;
    using LorraVo.Core.Helpers;
    using LorraVo.Core.Services.Configuration;
    using LorraVo.Data;
    using LorraVo.Services;
    using LorraVo.Services.Dialogs;
    using LorraVo.Services.RecentFile;
    using LorraVo.Core.Services.ChecklistManagement;
    
    using ZetaLongPaths;
    
    /// <summary>
    /// This class represent the view model of the dashboard screen.
    /// It provides the dashboard application relevant data properties and
    /// also the commands.
    /// </summary>
    public class HomeViewModel : RayViewModel
    {
        #region Global Variables

        /// <summary>
        /// The logger instance for this class.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(HomeViewModel));
        
        /// <summary>
        /// Load save service handles all loading and saving from and to a file
        /// </summary>
        private readonly ILoadSaveService loadSaveService;

        /// <summary>
        /// The checklist service instance.
        /// </summary>
        private readonly IChecklistService checklistService;

        /// <summary>
        /// The configuration service instance.
        /// </summary>
        private readonly IConfigurationService configurationService;

        /// <summary>
        /// The reference to the application.
        /// </summary>
        private LorraVoApplication application;

        /// <summary>
        /// The version.
        /// </summary>
        private string version;

        /// <summary>
        /// The reference to the StartTool command.
        /// </summary>
        private ICommand startTool;

        /// <summary>
        /// The reference to the Configuration command.
        /// </summary>
        private ICommand configuration;

        /// <summary>
        /// The reference to the recent items list.
        /// </summary>
        private ObservableCollection<RecentItemProxy> recentItemsList;

        /// <summary>
        /// reference to the OpenProject command
        /// </summary>
        private ICommand openProject;

        /// <summary>
        /// The reference to the GetStarted command.
        /// </summary>
        private ICommand startGetStartedTool;

        /// <summary>
        /// the field isLorraVoAdvancedAvailable.
        /// </summary>
        private bool isLorraVoAdvancedAvailable;

        #endregion

        #region Constructor

        /// <summary>
        /// The constructor of the view model.
        /// </summary>
        public HomeViewModel()
        {
            // All three services are process-wide instances, so state is shared with other
            // screens.
            this.loadSaveService = LoadSaveService.Instance;
            this.checklistService = ChecklistService.Instance;
            this.configurationService = ConfigurationService.Instance;
            // Availability is checked once, when the view model is constructed. A product
            // installed later is not seen until a new instance is built.
            this.CheckLorraVoAdvancedAvailability();
        }
        #endregion

        #region Override methods

        /// <summary>
        /// Called, when the view model is ready.
        /// </summary>
        protected override void OnReady()
        {
            base.OnReady();

            // The cast throws if the hosting application is not a LorraVoApplication. CreateNew and
            // OpenCommand depend on this field, so they throw if read before OnReady.
            this.application = (LorraVoApplication)this.RayScreen.RayApplication;
            // The setting is copied once here. Later configuration changes are not pushed to the
            // application by this class.
            this.application.AreAnimationsEnabled = this.configurationService.AnimationsEnabled;

            var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
            this.Version = string.Format(
                LocalizationHelper.GetLocalizedString("LorraVo.Locale", "HomeVersion"),
                assemblyVersion.Major,
                assemblyVersion.Minor,
                assemblyVersion.Build,
                assemblyVersion.Revision);

            this.configurationService.ConfigurationChangedEvent += this.ConfigurationChanged;
            // Adding or removing recent files must refresh IsRecentVisible, because its value
            // depends on the collection count.
            this.RecentFileManager.RecentFiles.CollectionChanged += this.RecentFileManager_RecentFiles_CollectionChanged;

            // The view was bound before the application and the version were set.
            this.RaiseAllPropertiesChanged();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the recent file manager.
        /// </summary>
        /// <value>
        /// The recent file manager.
        /// </value>
        public IRecentFileService RecentFileManager
        {
            get
            {
                return RecentFileService.Instance;
            }
        }
        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version of the application.
        /// </value>
        public string Version
        {
            get
            {
                return this.version;
            }

            private set
            {
                this.version = value;
            }
        }

        public ICommand CreateNew
        {
            get
            {
                return this.application.CreateNew;
            }
        }

        public ICommand OpenCommand
        {
            get
            {
                return this.application.OpenCommand;
            }
        }

        /// <summary>
        /// This command can always execute and ignores its parameter.
        /// </summary>
        public ICommand GetStarted
        {
            get
            {
                return this.startGetStartedTool
                       ?? (this.startGetStartedTool = new RelayCommand(
                                                          param => this.StartGetStartedScreen(),
                                                          param => true));
            }
        }
        
        /// <summary>
        /// Gets the Configuration command.
        /// </summary>
        /// <value>
        /// The Configuration command.
        /// </value>
        public ICommand Configuration
        {
            get
            {
                return this.configuration
                       ?? (this.configuration = new RelayCommand(
                                                   param => this.ConfigurationScreen(),
                                                   param => true));
            }
        }

        /// <summary>
        /// Gets or sets the recent item list.
        /// </summary>
        /// <value>
        /// The recent item list.
        /// </value>
        public ObservableCollection<RecentItemProxy> RecentItemsList
        {
            get
            {
                return this.recentItemsList;
            }

            set
            {
                this.recentItemsList = value;
                this.RaisePropertyChanged("RecentItemsList");
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether is recent visible.
        /// </summary>
        public bool IsRecentVisible
        {
            get
            {
                // The recent list shows only when the setting allows it and at least one recent
                // file exists.
                return this.configurationService.RecentVisible
                       && this.RecentFileManager != null
                       && this.RecentFileManager.RecentFiles.Any();
            }
        }

        /// <summary>
        /// Gets the reference to the open project command.
        /// </summary>
        public ICommand OpenProject
        {
            get
            {
                return this.openProject ?? (this.openProject = new RelayCommand(this.DoOpenProject));
            }
        }

        /// <summary>
        /// Gets the StartTool command.
        /// </summary>
        /// <value>
        /// The StartTool command.
        /// </value>
        public ICommand StartTool
        {
            get
            {
                return this.startTool
                       ?? (this.startTool = new RelayCommand(this.StartProductCommand));
            }
        }

        /// <summary>
        /// This property will determine which check will be done 
        /// LorraVo Advanced (with plugin) or standalone (without plugin).
        /// </summary>
        public bool IsLorraVoAdvancedAvailable
        {
            get
            {
                return this.isLorraVoAdvancedAvailable;
            }

            set
            {
                // An unchanged value returns early, so bindings get no change notice for a no-op
                // assignment.
                if (value == this.isLorraVoAdvancedAvailable)
                    return;

                this.isLorraVoAdvancedAvailable = value;

                this.RaisePropertyChanged("IsLorraVoAdvancedAvailable");
            }
        }

        #endregion

        #region Private functions        
        /// <summary>
        /// Checks whether the checklist product is installed.
        /// </summary>
        private void CheckLorraVoAdvancedAvailability()
        {
            ProductBrowser pb = new ProductBrowser();
            // A null product info means the product is not installed. This check only ever sets
            // the flag to true and never clears it.
            if (pb.GetProductInfo("ChecklistApplication", null, null) != null)
            {
                this.IsLorraVoAdvancedAvailable = true;
            }
        }

        /// <summary>
        /// Called, when the configuration has changed.
        /// </summary>
        /// <param name="sender">
        /// The event sender.
        /// </param>
        /// <param name="args">
        /// The event arguments.
        /// </param>
        private void ConfigurationChanged(object sender, ConfigChangedEventArgs args)
        {
            if (args.Setting == Setting.RecentMax)
            {
                this.RaisePropertyChanged("IsRecentVisible");
            }
        }

        /// <summary>
        /// Fires when recent files collection changed.
        /// </summary>
        /// <param name="sender">the sender.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs" /> instance containing the event data.</param>
        private void RecentFileManager_RecentFiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged("IsRecentVisible");
        }

        /// <summary>
        /// Opens the get started help.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        private void StartGetStartedScreen(object parameter = null)
        {
            new GetStartedHelpProvider().ShowHelp();
        }

        /// <summary>
        /// Calls the configuration screen.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        private void ConfigurationScreen(object parameter = null)
        {
            this.RayScreen.GoTo(Constants.Ids.Screen.Settings, false);
        }

        /// <summary>
        /// Opens a checklist from a recent file item.
        /// </summary>
        /// <param name="frontObject">
        /// The front Object.
        /// </param>
        private void DoOpenProject(object frontObject)
        {
            // A parameter that is not a string becomes null here and is rejected together with an
            // empty path.
            var path = frontObject as string;
            if (path.IsNullOrEmpty())
                return;

            this.loadSaveService.Load(this.application.MessageBoxService, this.application.BackgroundWorkService, path);

            // The backstage panel is closed only if it exists and is open. Navigation follows in
            // either case.
            if (LorraVoApplication.Instance.BackStageControl != null && LorraVoApplication.Instance.BackStageControl.IsOpened)
                LorraVoApplication.Instance.BackStageControl.Close();

            this.RayScreen.GoTo(Constants.Ids.Screen.View, false);
        }

        /// <summary>
        /// Tries to start the installed product.
        /// </summary>
        /// <param name="param">
        /// The parameter.
        /// </param>
        private void StartProductCommand(object param)
        {
            // Non-string parameters are ignored, and the command does nothing for them.
            string productname = param as string;

            if (productname == null)
                return;
            
            try
            {
                // Only the "ChecklistApplication" name is handled. Any other name returns without
                // action.
                if (productname == "ChecklistApplication")
                {
                    ProductBrowser pb = new ProductBrowser();
                    ProductInfo pi = pb.GetProductInfo(productname, null, null);

                    // A missing install record means the product is not installed, so nothing is
                    // launched.
                    if (pi == null)
                    {
                        return;
                    }

                    string path = pi.InstallDir;
                    string executableName = @"ChecklistApplication.Warp.exe";

                    // ZlpFileInfo is used so install directories beyond the classic path length
                    // limit still resolve.
                    ZlpFileInfo fo = new ZlpFileInfo(ZlpPathHelper.Combine(path, executableName));

                    // The executable must exist in the install directory. If it does not, the
                    // launch is skipped silently.
                    if (fo.Exists == false)
                    {
                        return;
                    }

                    Process.Start(fo.FullName);
                }
            }
            catch (Exception ex)
            {
                // Any failure in lookup or Process.Start ends the command; it is logged and shown
                // to the user.
                Logger.Error(ex);
                DialogHelper.ShowError(this.application.MessageBoxService, ex);
                return;
            }
        }
        #endregion
    }
}
