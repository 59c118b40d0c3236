/*
 * Loads the report profiles from a JSON file on first use, keeping the file's text as the saved
 * state and a deserialized copy as the working settings. The wrapper properties and the profile
 * methods edit that working copy in place. IsDirty compares the copy's serialized form with the
 * saved text. SaveSettings makes the copy's text the new saved state, and DiscardChanges rebuilds
 * the copy from the saved text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using LorraVo.Core.Helpers;
using LorraVo.Core.Services.Report.Enums;
using log4net;

[assembly: InternalsVisibleTo("LorraVo.Tests")]

namespace LorraVo.Core.Services.Report
{
    /// <summary>
    /// Keeps the report profiles in <c>ReportProfiles.json</c> in the config directory; changes count as dirty
    /// until they are saved or discarded.
    /// </summary>
    public class ReportSettingsService : IReportSettingsService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ReportSettingsService));

        /// <summary>
        /// Enums are written as their names, and saving and loading share these options so that
        /// IsDirty compares texts written in the same format.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };

        /// <summary>
        /// The file is read only when Instance is first used.
        /// </summary>
        private static readonly Lazy<ReportSettingsService> LazyInstance =
            new Lazy<ReportSettingsService>(() => new ReportSettingsService(Path.Combine(DirectoryHelper.ConfigDirectory, "ReportProfiles.json")));

        private readonly string file;

        /// <summary>The settings as last loaded or saved.</summary>
        private string saved;

        private Settings settings;

        internal ReportSettingsService(string file)
        {
            this.file = file;
            // Without a file, the saved state is the text of the default settings, so a fresh
            // start is not dirty and nothing is written until SaveSettings.
            this.saved = File.Exists(file) ? File.ReadAllText(file) : Serialize(new Settings());
            this.DiscardChanges();
        }

        public static ReportSettingsService Instance => LazyInstance.Value;

        /// <summary>
        /// Any edit through the wrappers below makes the two texts differ until the settings are
        /// saved or discarded, and setting a value back to what was saved makes them clean again.
        /// </summary>
        public bool IsDirty => Serialize(this.settings) != this.saved;

        public List<string> AllProfileNames => this.settings.Profiles.Select(p => p.Name).ToList();

        public string ActiveProfileName
        {
            // The name of the profile actually in use, which is the first profile's name when the
            // stored active name matches none.
            get => this.CurrentReportProfile.Name;
            set
            {
                if (this.Find(value) == null)
                {
                    Log.Warn($"Report profile '{value}' not found; '{this.ActiveProfileName}' stays active.");
                    return;
                }
                this.settings.ActiveProfileName = value;
            }
        }

        /// <summary>
        /// Falls back to the first profile when the stored name matches none, so the profile list
        /// must never be empty.
        /// </summary>
        public ReportProfile CurrentReportProfile => this.Find(this.settings.ActiveProfileName) ?? this.settings.Profiles[0];

        /// <summary>
        /// Each wrapper reads and writes the current profile directly, so changing
        /// ActiveProfileName changes what all of them show and edit.
        /// </summary>
        public string ProfileDescription { get => this.CurrentReportProfile.Description; set => this.CurrentReportProfile.Description = value; }

        public ReportExportType ProfileExportType { get => this.CurrentReportProfile.ProfileExportType; set => this.CurrentReportProfile.ProfileExportType = value; }

        public ReportPageSize ReportPageSize { get => this.CurrentReportProfile.PageSize; set => this.CurrentReportProfile.PageSize = value; }

        public float HtmlPageWidth { get => this.CurrentReportProfile.HtmlPageWidth; set => this.CurrentReportProfile.HtmlPageWidth = value; }

        public ReportFontSize ReportFontSize { get => this.CurrentReportProfile.FontSize; set => this.CurrentReportProfile.FontSize = value; }

        public string ProfileLogoPath { get => this.CurrentReportProfile.LogoPath; set => this.CurrentReportProfile.LogoPath = value; }

        public bool IsSummaryPageEnabled { get => this.CurrentReportProfile.IsSummaryPageEnabled; set => this.CurrentReportProfile.IsSummaryPageEnabled = value; }

        public bool IsProtocolPageEnabled { get => this.CurrentReportProfile.IsProtocolPageEnabled; set => this.CurrentReportProfile.IsProtocolPageEnabled = value; }

        public bool IsEmptyPageEnabled { get => this.CurrentReportProfile.IsEmptyPageEnabled; set => this.CurrentReportProfile.IsEmptyPageEnabled = value; }

        public bool AreSummaryAndProtocolPagesActive => this.IsSummaryPageEnabled && this.IsProtocolPageEnabled;

        public ReportSigneesCount SummarySigneesCount { get => this.CurrentReportProfile.SummarySigneesCount; set => this.CurrentReportProfile.SummarySigneesCount = value; }

        public ReportSigneesCount ProtocolSigneesCount { get => this.CurrentReportProfile.ProtocolSigneesCount; set => this.CurrentReportProfile.ProtocolSigneesCount = value; }

        public int MaxLogoWidth => 300;

        public int MaxLogoHeight => 100;

        public void CreateProfile(string name)
        {
            // Names are compared exactly, so "a" and "A" can both exist; the new profile gets
            // ReportProfile's defaults and does not become active.
            if (string.IsNullOrWhiteSpace(name) || this.Find(name) != null)
            {
                throw new ArgumentException($"A report profile named '{name}' exists already or the name is empty.");
            }
            this.settings.Profiles.Add(new ReportProfile { Name = name });
        }

        public void RemoveProfile(string name)
        {
            // For an unknown name Find gives null, and removing null from the list changes
            // nothing.
            this.settings.Profiles.Remove(this.Find(name));
            // Keeps at least one profile: removing the last one brings back one named Default.
            if (this.settings.Profiles.Count == 0)
            {
                this.settings.Profiles.Add(new ReportProfile { Name = Settings.DefaultName });
            }
            // Example: with profiles Default and A and A active, removing A makes Default active.
            if (this.Find(this.settings.ActiveProfileName) == null)
            {
                this.settings.ActiveProfileName = this.settings.Profiles[0].Name;
            }
        }

        public void DiscardChanges()
        {
            // Replaces the whole working copy, so a ReportProfile fetched earlier no longer
            // belongs to the settings afterwards.
            this.settings = JsonSerializer.Deserialize<Settings>(this.saved, JsonOptions);
        }

        public void SaveSettings()
        {
            var text = Serialize(this.settings);
            // GetFullPath gives a bare file name a directory, since the directory of a bare name
            // is empty; the folder is created before the write.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(this.file)));
            File.WriteAllText(this.file, text);
            // Set only after the write succeeds, so a failing write leaves IsDirty true.
            this.saved = text;
        }

        public bool IsAnyProfileWithSelectedExtension(ReportExportType type)
        {
            return this.settings.Profiles.Any(p => p.ProfileExportType == type);
        }

        public List<string> GetProfileNamesWithSelectedExtension(ReportExportType type)
        {
            return this.settings.Profiles.Where(p => p.ProfileExportType == type).Select(p => p.Name).ToList();
        }

        private static string Serialize(Settings value)
        {
            return JsonSerializer.Serialize(value, JsonOptions);
        }

        private ReportProfile Find(string name)
        {
            return this.settings.Profiles.FirstOrDefault(p => p.Name == name);
        }

        /// <summary>
        /// The file's content: the profiles (at least one) and the active one.
        /// </summary>
        internal class Settings
        {
            public const string DefaultName = "Default";

            /// <summary>
            /// When the file leaves out a property, these defaults stay; a Profiles list in the
            /// file replaces the default list rather than adding to it.
            /// </summary>
            public string ActiveProfileName { get; set; } = DefaultName;

            public List<ReportProfile> Profiles { get; set; } = new List<ReportProfile> { new ReportProfile { Name = DefaultName } };
        }
    }
}
