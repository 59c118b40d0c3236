/*
 * Settings view model that lists the plugin files of one scope: local when the constructor flag is
 * true, global otherwise. It keeps two observable lists, one of DLL plugin file names and one of
 * PowerShell plugin folder names. Its commands pick a file or folder with a dialog and call
 * FileHelper to copy, replace or delete plugins on disk. In the local scope they then reload the
 * plugin service and update the matching list. Replace commands also relink elements of the open
 * checklist to the new plugin's functions. The can-execute checks block changes in the global
 * scope while a checklist is open, block removal of a plugin the checklist uses, and require the
 * PowerShell license term for the PowerShell commands.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using log4net;
using Microsoft.Win32;
using Ookii.Dialogs.Wpf;
using Calsafen.RaySuite.Common.Localization.Localization;
using Calsafen.RaySuite.Common.Practises.Mvvm;
using LorraVo.Core;
using LorraVo.Core.Helpers;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Data.Definition;
using LorraVo.License;
using LorraVo.Plugins.Services;
using LorraVo.Presentation.Screen.Settings.View;
using LorraVo.Properties;
using LorraVo.Services.Dialogs;
using ZetaLongPaths;

namespace LorraVo.Presentation.Screen.Settings.ViewModel
{
    /// <summary>
    /// Implements IPluginsViewModel; one class serves both scopes, and the flag fixed at
    /// construction decides which folders FileHelper works on and whether the plugin service is
    /// touched at all.
    /// </summary>
    public class BasePluginsViewModel : NotifyPropertyChangedImpl, IPluginsViewModel
    {
        /// <summary>
        /// One logger for all instances; failures to copy or remove a plugin are logged as warnings
        /// before the error dialog is shown.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof (BasePluginsViewModel));
        private readonly IChecklistService _checklistService;
        private readonly IPluginService _pluginService;
        private readonly LorraVoApplication _lorraVoApplication;
        /// <summary>
        /// True for the local scope; besides choosing folders, it enables ReadPlugins, the in-use
        /// check and the checklist event subscription.
        /// </summary>
        private readonly bool _localPlugins;

        /// <summary>
        /// Services come from their singletons; both lists are filled before any event can arrive,
        /// so DllPlugins and PowerShellPlugins are never null once construction returns.
        /// </summary>
        public BasePluginsViewModel(LorraVoApplication lorraVoApplication, bool localPlugins)
        {
            _checklistService = ChecklistService.Instance;
            _pluginService = PluginService.Instance;
            _lorraVoApplication = lorraVoApplication;
            _localPlugins = localPlugins;

            UpdatePluginLists();

            if (localPlugins)
            {
                // Only the local instance listens, since the global lists are not tied to a
                // checklist.
                _checklistService.CurrentChecklistChangedEvent += HandleChecklistChanged;
            }
        }

        #region private methods

        /// <summary>
        /// Fetches the names first, then changes each collection on the UI thread through the
        /// dispatcher, as WPF requires for a bound ObservableCollection. After the first call the
        /// same instances are cleared and refilled rather than replaced, because the property
        /// setters raise no change notification and a new instance would not reach existing
        /// bindings.
        /// </summary>
        private void UpdatePluginLists()
        {
            // The folder is read on the calling thread; only the collection update is marshalled.
            var plugins = FileHelper.GetDllPlugins(_localPlugins);
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (DllPlugins == null)
                {
                    DllPlugins = new ObservableCollection<string>();
                }
                else
                {
                    DllPlugins.Clear();
                }
                DllPlugins.AddAll(plugins);
            });

            // The same variable is reused for the PowerShell names, following the same
            // create-or-clear pattern.
            plugins = FileHelper.GetPowerShellPlugins(_localPlugins);
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (PowerShellPlugins == null)
                {
                    PowerShellPlugins = new ObservableCollection<string>();
                }
                else
                {
                    PowerShellPlugins.Clear();
                }
                PowerShellPlugins.AddAll(plugins);
            });
        }

        /// <summary>
        /// Reads the plugins from the current working directory and base directory
        /// </summary>
        private void ReadPlugins()
        {
            // In the global scope the plugin service is left as it is; only local instances reload
            // it.
            if (!_localPlugins)
            {
               return; 
            }

            // Discarding first makes the service hold exactly what the two folders contain now, so
            // a deleted file disappears and a replaced one is not loaded twice; the base directory
            // is read before the working directory.
            _pluginService.DiscardPlugins();
            _pluginService.ReadPluginsFromFolder(DirectoryHelper.BaseDirectory);
            _pluginService.ReadPluginsFromFolder(DirectoryHelper.WorkingDirectory);
        }

        /// <summary>
        /// Maps a list entry back to a plugin through the service's Filenames pairs, whose key
        /// carries Name and Version and whose value is the file name. It is true only when an
        /// element of the open checklist uses a plugin function with that same name and version.
        /// Global scope, no checklist, or an unknown file name all give false.
        /// </summary>
        private bool PluginIsInUse(string filename)
        {
            if (!_localPlugins || !_checklistService.HasActiveChecklist)
            {
                return false;
            }

            var plugin = _pluginService.Filenames.FirstOrDefault(x => x.Value == filename);
            // FirstOrDefault yields the default pair when no loaded plugin has this file name.
            if (plugin.IsDefault())
            {
                return false;
            }

            // Both name and version must match; an element bound to another version of the same
            // plugin does not count as a use.
            return _checklistService.CurrentChecklist.AllElements.Any(x => x.HasPlugin && x.Function.PluginName == plugin.Key.Name && x.Function.PluginVersion == plugin.Key.Version);
        }

        #endregion

        #region AddDllPluginCommand

        private ICommand _addDllPluginCommand;

        /// <summary>
        /// The RelayCommand is created on first access and reused afterwards.
        /// </summary>
        public ICommand AddDllPluginCommand
        {
            get { return _addDllPluginCommand ?? (_addDllPluginCommand = new RelayCommand(AddDllPlugin, CanAddDllPlugin)); }
        }

        /// <summary>
        /// Copies a chosen DLL into the scope's folder, reloads the service, and appends the bare
        /// file name to the list.
        /// </summary>
        private void AddDllPlugin(object obj)
        {
            var dialog = new OpenFileDialog {Filter = Resources.dllfiles};

            var dialogResult = dialog.ShowDialog();
            // ShowDialog returns a nullable bool; null or false means the user cancelled, and
            // nothing happens.
            if (dialogResult != null && (bool) dialogResult)
            {
                var filename = ZlpPathHelper.GetFileNameFromFilePath(dialog.FileName);
                try
                {
                    FileHelper.AddDllPlugin(dialog.FileName, _localPlugins);
                    // The reload comes before the list is updated, so if it throws, the name never
                    // appears in the list.
                    ReadPlugins();
                    DllPlugins.Add(filename);
                }
                catch (DuplicatePluginException ex)
                {
                    // A duplicate is rejected by deleting the file under its new name, so it is
                    // not left in the folder.
                    FileHelper.RemoveDllPlugin(filename, _localPlugins);
                    Logger.Warn(LocalizationHelper.GetLocalizedString(Resources.sourceLorraVo, Resources.pluginWasNotCopied), ex);
                    DialogHelper.ShowError(_lorraVoApplication.MessageBoxService, ex, showExceptionDetails: false);
                }
                catch (Exception ex)
                {
                    // Other failures only log and report; no file cleanup is attempted.
                    Logger.Warn(LocalizationHelper.GetLocalizedString(Resources.sourceLorraVo, Resources.pluginWasNotCopied), ex);
                    DialogHelper.ShowError(_lorraVoApplication.MessageBoxService, ex, showExceptionDetails: false);
                }
            }
        }

        /// <summary>
        /// Local scope may always add; global scope only while no checklist is open.
        /// </summary>
        private bool CanAddDllPlugin(object obj)
        {
            return _localPlugins || !_checklistService.HasActiveChecklist;
        }

        #endregion

        #region RemoveSelectedDllPluginCommand

        private ICommand _removeSelectedDllPluginCommand;

        public ICommand RemoveSelectedDllPluginCommand
        {
            get { return _removeSelectedDllPluginCommand ?? (_removeSelectedDllPluginCommand = new RelayCommand(RemoveSelectedDllPlugin, CanRemoveSelectedDllPlugin)); }
        }

        /// <summary>
        /// Deletes the file, drops it from the list, moves the selection, and finally reloads the
        /// service.
        /// </summary>
        private void RemoveSelectedDllPlugin(object obj)
        {
            try
            {
                FileHelper.RemoveDllPlugin(SelectedDllPlugin, _localPlugins);
                DllPlugins.Remove(SelectedDllPlugin);
                // LastOrDefault gives null on an empty list, which makes the remove and replace
                // predicates false.
                SelectedDllPlugin = DllPlugins.LastOrDefault();
                ReadPlugins();
            }
            catch (Exception ex)
            {
                Logger.Warn(LocalizationHelper.GetLocalizedString(Resources.sourceLorraVo, Resources.pluginWasNotRemoved), ex);
                DialogHelper.ShowError(_lorraVoApplication.MessageBoxService, ex, showExceptionDetails: false);
            }
        }

        private bool CanRemoveSelectedDllPlugin(object obj)
        {
            // A plugin still used by the open checklist cannot be removed; the scope rule is the
            // same as for adding.
            return !string.IsNullOrEmpty(SelectedDllPlugin) && !PluginIsInUse(SelectedDllPlugin) && (_localPlugins || !_checklistService.HasActiveChecklist);
        }

        #endregion

        #region ReplaceSelectedDllPluginCommand

        /// <summary>
        /// Relinks checklist elements that use a plugin of the same name as the one now at
        /// newFilePath. For each such element, the first function whose name equals the element's
        /// function name gets fresh communication info with the new version. For example, an
        /// element on plugin X, function F, is rebound to X's new version if X still offers F. An
        /// element whose function is gone keeps its old info.
        /// </summary>
        private void ReplaceDllPlugin(string newFilePath, bool local)
        {
            // Without an open checklist (always so in the global scope) no element is relinked.
            if (!_checklistService.HasActiveChecklist)
            {
                return;
            }

            // The plugin description is read from the path the user picked.
            var plugin = FileHelper.GetDllPlugin(newFilePath, local);

            foreach (var element in ChecklistService.Instance.CurrentChecklist.AllElements)
            {
                if (element.HasPlugin && element.Function.PluginName == plugin.Name)
                {
                    foreach (var function in plugin.Functions)
                    {
                        if (function.Name == element.Function.FunctionName)
                        {
                            // No old parameter values are copied back here, unlike the PowerShell
                            // replace.
                            element.Function = PluginService.Instance.GeneratePluginCommunicationInfo(element, plugin.Name, plugin.Version, function.Name);
                            break;
                        }
                    }
                }
            }
        }

        private ICommand _replaceSelectedDllPluginCommand;
        public ICommand ReplaceSelectedDllPluginCommand
        {
            get { return _replaceSelectedDllPluginCommand ?? (_replaceSelectedDllPluginCommand = new RelayCommand(ReplaceSelectedDllPlugin, CanReplaceSelectedDllPlugin)); }
        }

        /// <summary>
        /// Replaces the selected DLL with a chosen file, updates the list, reloads, then relinks
        /// checklist elements.
        /// </summary>
        private void ReplaceSelectedDllPlugin(object obj)
        {
            var dialog = new OpenFileDialog { Filter = Resources.dllfiles };

            var dialogResult = dialog.ShowDialog();
            if (dialogResult != null && (bool)dialogResult)
            {
                var filename = ZlpPathHelper.GetFileNameFromFilePath(dialog.FileName);
                try
                {
                    // FileHelper gets both the source path and the name being replaced.
                    FileHelper.ReplaceDllPlugin(dialog.FileName, _localPlugins, SelectedDllPlugin);
                    // A new file of the old name has overwritten the old one, so only another name removes it.
                    if (!string.Equals(filename, SelectedDllPlugin, StringComparison.OrdinalIgnoreCase))
                        FileHelper.RemoveDllPlugin(SelectedDllPlugin, _localPlugins);

                    // Remove then add; when the names are equal, the single entry ends up at the
                    // end of the list.
                    DllPlugins.Remove(SelectedDllPlugin);
                    ReadPlugins();
                    DllPlugins.Add(filename);
                    // Relinking runs after the reload so that, in the local scope, the service
                    // already holds the new plugin when it builds the function info.
                    this.ReplaceDllPlugin(dialog.FileName, _localPlugins);
                }
                catch (DuplicatePluginException ex)
                {
                    FileHelper.RemoveDllPlugin(filename, _localPlugins);
                    Logger.Warn(LocalizationHelper.GetLocalizedString(Resources.sourceLorraVo, Resources.pluginWasNotCopied), ex);
                    DialogHelper.ShowError(_lorraVoApplication.MessageBoxService, ex, showExceptionDetails: false);
                }
                catch (Exception ex)
                {
                    Logger.Warn(LocalizationHelper.GetLocalizedString(Resources.sourceLorraVo, Resources.pluginWasNotCopied), ex);
                    DialogHelper.ShowError(_lorraVoApplication.MessageBoxService, ex, showExceptionDetails: false);
                }
            }
        }

        private bool CanReplaceSelectedDllPlugin(object obj)
        {
            // Unlike remove, there is no in-use check here, because elements that use the plugin
            // are relinked afterwards.
            return !string.IsNullOrEmpty(SelectedDllPlugin) && (_localPlugins || !_checklistService.HasActiveChecklist);
        }

        #endregion

        #region AddPowerShellPluginCommand

        private ICommand _addPowerShellPluginCommand;

        public ICommand AddPowerShellPluginCommand
        {
            get { return _addPowerShellPluginCommand ?? (_addPowerShellPluginCommand = new RelayCommand(AddPowerShellPlugin, CanAddPowerShellPlugin)); }
        }

        /// <summary>
        /// False when no license is loaded, as well as when the loaded license lacks the PowerShell
        /// term.
        /// </summary>
        private bool LicenseContainsPowerShell()
        {
            return LicenseService.Instance.LorraVoLicense != null
                && LicenseService.Instance.LorraVoLicense.Terms.HasTerm(Terms.PowerShell);
        }

        /// <summary>
        /// PowerShell plugins are folders, so a folder dialog is used and the folder itself is
        /// copied.
        /// </summary>
        private void AddPowerShellPlugin(object obj)
        {
            var dialog = new VistaFolderBrowserDialog();

            var dialogResult = dialog.ShowDialog();
            if (dialogResult != null && (bool)dialogResult)
            {
                // For a path without a trailing separator, this yields the folder's own name, e.g.
                // C:\plugins\MyScripts gives MyScripts, which becomes the list entry.
                var filename = ZlpPathHelper.GetFileNameFromFilePath(dialog.SelectedPath);
                try
                {
                    FileHelper.AddPowerShellPlugin(dialog.SelectedPath, _localPlugins);
                    ReadPlugins();
                    PowerShellPlugins.Add(filename);
                }
                catch (DuplicatePluginException ex)
                {
                    FileHelper.RemovePowerShellPlugin(filename, _localPlugins);
                    Logger.Warn(LocalizationHelper.GetLocalizedString(Resources.sourceLorraVo, Resources.pluginWasNotCopied), ex);
                    DialogHelper.ShowError(_lorraVoApplication.MessageBoxService, ex, showExceptionDetails: false);
                }
                catch (InvalidOperationException ex)
                {
                    // When the message defers to an inner exception and one exists, the inner one
                    // is logged and shown, so the user sees the actual cause rather than the
                    // wrapper text.
                    var reportedException = ex.Message.Contains("See the inner exception for details") && ex.InnerException != null 
                        ? ex.InnerException 
                        : ex;

                    Logger.Warn(LocalizationHelper.GetLocalizedString(Resources.sourceLorraVo, Resources.pluginWasNotCopied), reportedException);
                    DialogHelper.ShowError(_lorraVoApplication.MessageBoxService, reportedException, showExceptionDetails: false);
                }
                catch (Exception ex)
                {
                    Logger.Warn(LocalizationHelper.GetLocalizedString(Resources.sourceLorraVo, Resources.pluginWasNotCopied), ex);
                    DialogHelper.ShowError(_lorraVoApplication.MessageBoxService, ex, showExceptionDetails: false);
                }
            }
        }

        private bool CanAddPowerShellPlugin(object obj)
        {
            // Requires the license term and the same scope rule as the DLL commands.
            return LicenseContainsPowerShell() && (_localPlugins || !_checklistService.HasActiveChecklist);
        }

        #endregion

        #region ReplaceSelectedPowerShellPluginCommand

        /// <summary>
        /// Works like the DLL relinking, but also carries over the parameter type and input the
        /// user had entered.
        /// </summary>
        private void ReplacePowerShellPlugin(string newFilePath, bool local)
        {
            // Without an open checklist (always so in the global scope) no element is relinked.
            if (!_checklistService.HasActiveChecklist)
            {
                return;
            }

            var plugin = FileHelper.GetPowerShellPlugin(newFilePath, local);

            foreach (var element in ChecklistService.Instance.CurrentChecklist.AllElements)
            {
                if (element.HasPlugin && element.Function.PluginName == plugin.Name)
                {
                    foreach (var function in plugin.Functions)
                    {
                        if (function.Name == element.Function.FunctionName)
                        {
                            // Clones are taken before Function is replaced, because the
                            // regenerated info brings its own parameter list and the old values
                            // would otherwise be lost.
                            var oldInputs = element.Function.Parameters.Select(x => x.Clone()).ToList();
                            element.Function = PluginService.Instance.GeneratePluginCommunicationInfo(element, plugin.Name, plugin.Version, function.Name);
                            
                            // set old input values
                            foreach (var functionParameter in element.Function.Parameters)
                            {
                                // Parameters are matched by name. Example: old A with input 1 and
                                // B; new A and C. A gets input 1 and its old type back, C keeps
                                // its generated values, and B is dropped.
                                var inputParameter = oldInputs.FirstOrDefault(x => x.Name == functionParameter.Name);
                                if (inputParameter != null)
                                {
                                    functionParameter.ParameterType = inputParameter.ParameterType;
                                    functionParameter.Input = inputParameter.Input;
                                }
                            }
                            break;
                        }
                    }
                }
            }
        }

        private ICommand _replaceSelectedPowerShellPluginCommand;
        public ICommand ReplaceSelectedPowerShellPluginCommand
        {
            get { return _replaceSelectedPowerShellPluginCommand ?? (_replaceSelectedPowerShellPluginCommand = new RelayCommand(ReplaceSelectedPowerShellPlugin, CanReplaceSelectedPowerShellPlugin)); }
        }

        /// <summary>
        /// Replaces the selected PowerShell plugin folder with a chosen one, then updates the list,
        /// reloads, and relinks elements.
        /// </summary>
        private void ReplaceSelectedPowerShellPlugin(object obj)
        {
            var dialog = new VistaFolderBrowserDialog();

            var dialogResult = dialog.ShowDialog();
            if (dialogResult != null && (bool)dialogResult)
            {
                bool replaced;
                var filename = ZlpPathHelper.GetFileNameFromFilePath(dialog.SelectedPath);
                try
                {
                    // The out value reports whether the old plugin was overwritten in place; if it
                    // was not, the old folder is deleted separately so only the new one remains.
                    FileHelper.ReplacePowerShellPlugin(dialog.SelectedPath, _localPlugins, SelectedPowerShellPlugin, out replaced);

                    if (!replaced)
                    {
                        FileHelper.RemovePowerShellPlugin(SelectedPowerShellPlugin, _localPlugins);
                    }

                    // Here the list is updated before the reload, the reverse of the DLL replace.
                    PowerShellPlugins.Remove(SelectedPowerShellPlugin);
                    PowerShellPlugins.Add(filename);
                    ReadPlugins();
                    this.ReplacePowerShellPlugin(dialog.SelectedPath, _localPlugins);
                }
                catch (DuplicatePluginException ex)
                {
                    FileHelper.RemovePowerShellPlugin(filename, _localPlugins);
                    Logger.Warn(LocalizationHelper.GetLocalizedString(Resources.sourceLorraVo, Resources.pluginWasNotCopied), ex);
                    DialogHelper.ShowError(_lorraVoApplication.MessageBoxService, ex, showExceptionDetails: false);
                }
                catch (InvalidOperationException ex)
                {
                    var reportedException = ex.Message.Contains("See the inner exception for details") && ex.InnerException != null
                        ? ex.InnerException
                        : ex;

                    Logger.Warn(LocalizationHelper.GetLocalizedString(Resources.sourceLorraVo, Resources.pluginWasNotCopied), reportedException);
                    DialogHelper.ShowError(_lorraVoApplication.MessageBoxService, reportedException, showExceptionDetails: false);
                }
                catch (Exception ex)
                {
                    Logger.Warn(LocalizationHelper.GetLocalizedString(Resources.sourceLorraVo, Resources.pluginWasNotCopied), ex);
                    DialogHelper.ShowError(_lorraVoApplication.MessageBoxService, ex, showExceptionDetails: false);
                }
            }
        }

        private bool CanReplaceSelectedPowerShellPlugin(object obj)
        {
            return !string.IsNullOrEmpty(SelectedPowerShellPlugin) && LicenseContainsPowerShell() && (_localPlugins || !_checklistService.HasActiveChecklist);
        }

        #endregion

        #region RemoveSelectedPowerShellPluginCommand

        private ICommand _removeSelectedPowerShellPluginCommand;

        public ICommand RemoveSelectedPowerShellPluginCommand
        {
            get { return _removeSelectedPowerShellPluginCommand ?? (_removeSelectedPowerShellPluginCommand = new RelayCommand(RemoveSelectedPowerShellPlugin, CanRemoveSelectedPowerShellPlugin)); }
        }

        /// <summary>
        /// Same sequence as removing a DLL: delete the folder, update the list, move the selection,
        /// reload.
        /// </summary>
        private void RemoveSelectedPowerShellPlugin(object obj)
        {
            try
            {
                FileHelper.RemovePowerShellPlugin(SelectedPowerShellPlugin, _localPlugins);
                PowerShellPlugins.Remove(SelectedPowerShellPlugin);
                SelectedPowerShellPlugin = PowerShellPlugins.LastOrDefault();
                ReadPlugins();
            }
            catch (Exception ex)
            {
                Logger.Warn(LocalizationHelper.GetLocalizedString(Resources.sourceLorraVo, Resources.pluginWasNotRemoved), ex);
                DialogHelper.ShowError(_lorraVoApplication.MessageBoxService, ex, showExceptionDetails: false);
            }
        }

        /// <summary>
        /// Only a New operation refreshes the lists; other checklist changes are ignored.
        /// </summary>
        private void HandleChecklistChanged(object sender, ChecklistChangedEventArgs e)
        {
            if (e.Operation == ChecklistChangedEventArgs.ListOperation.New)
            {
                // Both lists are rebuilt in place through the dispatcher, so this may run on a
                // thread other than the UI thread.
                UpdatePluginLists();
            }
        }

        private bool CanRemoveSelectedPowerShellPlugin(object obj)
        {
            // Combines all the guards: something selected, not in use by the checklist, PowerShell
            // licensed, and the scope rule.
            return !string.IsNullOrEmpty(SelectedPowerShellPlugin) && !PluginIsInUse(SelectedPowerShellPlugin) && LicenseContainsPowerShell() && (_localPlugins || !_checklistService.HasActiveChecklist);
        }


        #endregion

        private string _selectedDllPlugin;
        /// <summary>
        /// The equality guard keeps the view from being notified when the value does not change;
        /// null means nothing is selected.
        /// </summary>
        public string SelectedDllPlugin
        {
            get { return _selectedDllPlugin; }
            set
            {
                if (_selectedDllPlugin == value)
                    return;

                _selectedDllPlugin = value;
                RaisePropertyChanged("SelectedDllPlugin");
            }
        }

        private string _selectedPowerShellPlugin;
        public string SelectedPowerShellPlugin
        {
            get { return _selectedPowerShellPlugin; }
            set
            {
                if (_selectedPowerShellPlugin == value)
                    return;

                _selectedPowerShellPlugin = value;
                RaisePropertyChanged("SelectedPowerShellPlugin");
            }
        }

        private ObservableCollection<string> _dllPlugins;
        /// <summary>
        /// The setter raises no notification; the instance is created once in UpdatePluginLists and
        /// refilled from then on.
        /// </summary>
        public ObservableCollection<string> DllPlugins
        {
            get { return _dllPlugins; }
            private set { _dllPlugins = value; }
        }

        private ObservableCollection<string> _powerShellPlugins;
        public ObservableCollection<string> PowerShellPlugins
        {
            get { return _powerShellPlugins; }
            private set { _powerShellPlugins = value; }
        }
    }
}
