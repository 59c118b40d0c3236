/*
 * Keeps a singleton list of recently opened files for a recent-items control. The list is loaded
 * lazily from an XML file and wraps each RecentFile in a RecentItemProxy. Each add, pin, unpin or
 * remove goes through Save. Save first runs CleanUpRecentFileList, which drops entries whose file
 * is missing and case-insensitive duplicates, then raises the change event. Save then writes at
 * most 30 entries, pinned ones first and then the newest. Open and Explorer act on a single item
 * by loading it into the application or showing its folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using log4net;
using Calsafen.RaySuite.Common.Controls.RecentItems;
using Calsafen.RaySuite.Common.Localization;
using Calsafen.RaySuite.Common.Practises.Mvvm;
using LorraVo.Core.Helpers;
using LorraVo.Data;
using LorraVo.Plugins;
using LorraVo.Plugins.Services;
using LorraVo.Presentation;
using LorraVo.Services.Dialogs;
using ZetaLongPaths;
using Application = System.Windows.Application;
using LocalizationHelper = Calsafen.RaySuite.Common.Localization.Localization.LocalizationHelper;

namespace LorraVo.Services.RecentFile
{
    public class RecentFileService : IRecentFileService, IRecentItemManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RecentFileService));

        public event Delegates.RecentFileListChangedHandler RecentFileListChangedEvent;

        /// <summary>
        /// The static instance of the RecentFileService
        /// </summary>
        private static IRecentFileService _instance;

        /// <summary>
        /// Gets the instance of the IRecentFileService as a singleton
        /// </summary>
        public static IRecentFileService Instance => _instance ?? (_instance = new RecentFileService());

        /// <summary>
        /// Hide the constructor
        /// </summary>
        private RecentFileService()
        {
        }

        private ObservableCollection<RecentItemProxy> _recentFiles;

        /// <summary>
        /// Gets a list of recent files.
        /// </summary>
        public ObservableCollection<RecentItemProxy> RecentFiles
        {
            get
            {
                if (_recentFiles == null)
                {
                    try
                    {
                        // An empty location yields a fresh empty collection that is not stored in
                        // _recentFiles. The next access tries loading again, and items added to
                        // that collection are not kept.
                        if (string.IsNullOrEmpty(DirectoryHelper.XmlRecentLocation))
                            return new ObservableCollection<RecentItemProxy>();
                        _recentFiles = new ObservableCollection<RecentItemProxy>(XmlSerializationHelper.Deserialize<List<RecentFile>>(DirectoryHelper.XmlRecentLocation).Select(x => new RecentItemProxy(x)));
                        Log.Debug(LocalizationHelper.GetResource("LID_Text_RecentFileList_LoadedSuccessful"));
                        // _recentFiles is assigned before this call, so the cleanup's use of
                        // RecentFiles does not re-enter loading. The Save prunes missing and
                        // duplicate entries and rewrites the trimmed file.
                        Save();
                    }
                    catch (Exception exception)
                    {

                        // Any load failure caches an empty list, so loading is not retried for the
                        // rest of the run.
                        Log.Error(LocalizationHelper.GetResource("LID_Error_RecentFileList_LoadingFailed"), exception);
                        _recentFiles = new ObservableCollection<RecentItemProxy>();

                    }
                }
                return _recentFiles;
            }
        }

        public RecentItemProxy AddRecentFile(string path, string title)
        {
            if (path == null) throw new ArgumentNullException("path");
            if (title == null) throw new ArgumentNullException("title");
            // Paths match case-insensitively, so "C:\A.txt" and "c:\a.txt" refresh one entry's
            // date and title instead of adding a second one.
            var recentFile = RecentFiles.FirstOrDefault(x => string.Equals(x.File, path, StringComparison.InvariantCultureIgnoreCase));
            if (recentFile != null)
            {
                recentFile.RecentFile.LastAccessDate = DateTime.Now;
                recentFile.RecentFile.Name = title;
            }
            else
            {
                var recentFileType = ZlpPathHelper.GetExtension(path).GetRecentFileType();
                recentFile = new RecentItemProxy(new RecentFile
                {
                    LastAccessDate = DateTime.Now,
                    Name = title,
                    Path = path,
                    RecentFileType = recentFileType

                });
                RecentFiles.Add(recentFile);
            }
            // The cleanup in Save removes a new entry whose file does not exist on disk. The proxy
            // returned is then no longer in RecentFiles.
            Save();
            return recentFile;
        }

        public void CleanUpRecentFileList()
        {
            try
            {
                // remove not existing ones
                if (!RecentFiles.IsNullOrEmpty())
                {
                    // The removal list starts with entries whose file is missing on disk.
                    var otherRecentFiles = RecentFiles.Where(recentFile => !ZlpIOHelper.FileExists(recentFile.File)).ToList();

                    // remove duplicate ones
                    var existingFiles = new HashSet<string>();
                    // The first occurrence of a lower-cased path is kept and later ones are
                    // marked. An entry that is both missing and a duplicate is listed twice, and
                    // its second Remove finds nothing.
                    foreach (var recentFile in RecentFiles)
                    {
                        if (existingFiles.Contains(recentFile.File.ToLowerInvariant()))
                        {
                            // this is actually a duplicate
                            otherRecentFiles.Add(recentFile);
                        }
                        else
                        {
                            existingFiles.Add(recentFile.File.ToLowerInvariant());
                        }
                    }

                    if (!otherRecentFiles.IsNullOrEmpty())
                    {
                        
                        // Removal happens after the scans are done, because changing the
                        // collection while enumerating it would throw.
                        foreach (var recentFile in otherRecentFiles)
                        {
                            RecentFiles.Remove(recentFile);
                            Log.DebugFormat(LocalizationHelper.GetResource("LID_Error_RecentFileList_RemoveNotExists"), recentFile.File);
                        }
                    }
                }

                // Raised on every cleanup, even when nothing was removed, and so on every Save.
                RaiseRecentFileListChangedEvent();
            }
            catch (Exception e)
            {
                // Failures are only logged, and the list may be left partly cleaned.
                Log.Warn(LocalizationHelper.GetResource("LID_Error_RecentFileList_RemoveFromList"), e);
            }
        }

        private void Save()
        {
            CleanUpRecentFileList();
            try
            {
                // Only the written copy is capped. With 35 unpinned entries, the 30 most recent
                // are saved, while memory keeps all 35 until the next load.
                XmlSerializationHelper.Serialize(DirectoryHelper.XmlRecentLocation,
                RecentFiles.Select(x => x.RecentFile)
                .OrderByDescending(x => x.Favorite)
                .ThenByDescending(x => x.LastAccessDate)
                .Take(30)
                .ToList());
            }
            catch (Exception e)
            {
                Log.Warn(LocalizationHelper.GetResource("LID_Error_RecentFileList_SaveRecentfiles"), e);
            }
        }

        /// <summary>
        /// Notifies all who listens to RecentFileListChanged-Event that there was a change.
        /// </summary>
        private void RaiseRecentFileListChangedEvent()
        {
            if (RecentFileListChangedEvent == null) return;

            // Calls from a non-UI thread are queued asynchronously on the dispatcher. UI-thread
            // calls invoke handlers directly.
            if (Application.Current.Dispatcher != null && !Application.Current.Dispatcher.CheckAccess())
                Application.Current.Dispatcher.BeginInvoke((Action)(() => RecentFileListChangedEvent(this, new EventArgs())));
            else
                RecentFileListChangedEvent(this, new EventArgs());
        }

        public void ClearRecentList()
        {
            RecentFiles.Clear();
            // Writes an empty list directly, bypassing Save and its cleanup.
            XmlSerializationHelper.Serialize(DirectoryHelper.XmlRecentLocation, new List<RecentFile>());
            RaiseRecentFileListChangedEvent();
        }

        public void Pin(IRecentItem item)
        {
            // The setter changes RecentFile.Favorite. Save then sorts pinned entries ahead, so
            // they survive the 30-entry cap.
            item.IsPinned = true;
            Save();
        }

        public void Unpin(IRecentItem item)
        {
            item.IsPinned = false;
            Save();
        }

        public void Open(IRecentItem item)
        {
            // The backstage is closed before loading, and the view screen is shown after the Load
            // call returns.
            if (LorraVoApplication.Instance.BackStageControl != null)
                LorraVoApplication.Instance.BackStageControl.Close();

            LoadSaveService.Instance.Load(LorraVoApplication.Instance.MessageBoxService, LorraVoApplication.Instance.BackgroundWorkService, item.File);
            LorraVoApplication.Instance.GoTo(Constants.Ids.Screen.View, true);
        }

        public void Explorer(IRecentItem item)
        {
            // The directory is quoted so a path containing spaces reaches explorer.exe as one
            // argument.
            Process.Start("explorer.exe", "\"" + ZlpPathHelper.GetDirectoryPathNameFromFilePath(item.File) + "\"");
        }

        public void Remove(IRecentItem item)
        {
            // The as-cast turns any IRecentItem that is not a RecentItemProxy into null, which
            // removes nothing. Save still runs.
            RecentFiles.Remove(item as RecentItemProxy);
            Save();
        }

        public bool SupportsRemoving => true;

        public bool SupportsExplorer => true;

        public bool SupportsPinning => true;
    }


    /// <summary>
    /// Adapts a RecentFile to IRecentItem for the control. IsPinned maps onto Favorite, and the
    /// other members read straight from the wrapped object.
    /// </summary>
    public class RecentItemProxy : NotifyPropertyChangedImpl, IRecentItem
    {
        public RecentItemProxy(RecentFile recentFile)
        {
            if (recentFile == null)
                throw new ArgumentNullException("recentFile");
            this.RecentFile = recentFile;
        }

        public RecentFile RecentFile { get; private set; }

        public bool IsPinned
        {
            get { return this.RecentFile.Favorite; }
            set
            {
                // The change notification fires only when the value actually differs.
                if (value != this.RecentFile.Favorite)
                {
                    this.RecentFile.Favorite = value;
                    RaisePropertyChanged("IsPinned");
                }
            }
        }

        public DateTime Date => this.RecentFile.LastAccessDate;

        public string ProjectType => this.RecentFile.RecentFileType.ToString();

        public string DisplayName => this.RecentFile.Name;

        public string File => this.RecentFile.Path;

        /// <summary>
        /// Tag is not backed by RecentFile, so it is never serialized.
        /// </summary>
        public string Tag { get; set; }
    }
}
