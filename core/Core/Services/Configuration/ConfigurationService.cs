/*
 * Keeps the program's settings as text keyed by `Setting`, in two dictionaries. `saved` mirrors
 * the file as last read or written, and `values` holds the current, possibly pending, values.
 * `Read` starts from the defaults and lays over them each file element whose name parses as a
 * `Setting`. The setters change `values` and raise the change event only when the text really
 * changes. `SaveConfigFile` writes `values` and copies them into `saved`, while `DiscardChanges`
 * reads the file again and raises the event for each setting that differed. Four flags also take
 * nullable overrides that win over the stored value and are never written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LorraVo.Core.Helpers;
using log4net;

namespace LorraVo.Core.Services.Configuration
{
    /// <summary>
    /// The stored settings (elements of the configuration file).
    /// </summary>
    public enum Setting
    {
        SelectedLanguage,
        AnimationsEnabled,
        /// <summary>The recent-files list (<see cref="IConfigurationService.RecentVisible"/>).</summary>
        RecentMax,
        SuppressMessages,
        PlugInElementsReadonly,
        SignChecklistOnSaving,
        RejectUnsignedChecklist,
        RejectUntrustedCertificates,
        RayFlowUrl,
        LastOpenFolder
    }

    /// <summary>
    /// Which setting changed.
    /// </summary>
    public class ConfigChangedEventArgs : EventArgs
    {
        public ConfigChangedEventArgs(Setting setting)
        {
            this.Setting = setting;
        }

        public Setting Setting { get; }
    }

    /// <summary>
    /// The program's settings. Changes stay pending (and <see cref="IsDirty"/>) until <see cref="SaveConfigFile"/>;
    /// the command line's overrides win over the stored values and are not stored.
    /// </summary>
    public interface IConfigurationService
    {
        /// <summary>
        /// Raised by `Set`, `Override` and `DiscardChanges`, once for each setting whose value
        /// actually changed; handlers run synchronously on the caller's thread.
        /// </summary>
        event EventHandler<ConfigChangedEventArgs> ConfigurationChangedEvent;

        /// <summary>
        /// Compares only stored values; setting an override never makes the service dirty.
        /// </summary>
        bool IsDirty { get; }

        /// <summary>Culture name of the user interface, e.g. "de-DE".</summary>
        string SelectedLanguage { get; set; }

        bool AnimationsEnabled { get; set; }

        bool RecentVisible { get; set; }

        bool SuppressMessages { get; set; }

        bool PlugInElementsReadonly { get; set; }

        bool SignChecklistOnSaving { get; set; }

        bool RejectUnsignedChecklist { get; set; }

        bool RejectUntrustedCertificates { get; set; }

        string RayFlowUrl { get; set; }

        string LastOpenFolder { get; set; }

        /// <summary>
        /// Null means no override; a non-null value is returned by the matching getter instead of
        /// the stored flag.
        /// </summary>
        bool? OverridePlugInElementsReadonly { get; set; }

        bool? OverrideSignChecklistOnSaving { get; set; }

        bool? OverrideRejectUnsignedChecklist { get; set; }

        bool? OverrideRejectUntrustedCertificates { get; set; }

        /// <summary>Writes the settings to <see cref="DirectoryHelper.XmlConfigLocation"/>.</summary>
        void SaveConfigFile();

        /// <summary>Drops pending changes: reads the settings file again.</summary>
        void DiscardChanges();
    }

    public class ConfigurationService : IConfigurationService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ConfigurationService));
        /// <summary>
        /// The constructor runs once, on the first read of `Instance`, and reads the settings file
        /// at that moment.
        /// </summary>
        private static readonly Lazy<IConfigurationService> LazyInstance = new Lazy<IConfigurationService>(() => new ConfigurationService());

        /// <summary>
        /// Every `Setting` member has an entry here, so each dictionary built from it holds all
        /// keys; the getters' indexers and `IsDirty`'s `saved[v.Key]` rely on that.
        /// </summary>
        private static readonly Dictionary<Setting, string> Defaults = new Dictionary<Setting, string>
        {
            { Setting.SelectedLanguage, "en-US" },
            { Setting.AnimationsEnabled, "true" },
            { Setting.RecentMax, "true" },
            { Setting.SuppressMessages, "false" },
            { Setting.PlugInElementsReadonly, "false" },
            { Setting.SignChecklistOnSaving, "false" },
            { Setting.RejectUnsignedChecklist, "false" },
            { Setting.RejectUntrustedCertificates, "false" },
            { Setting.RayFlowUrl, string.Empty },
            { Setting.LastOpenFolder, string.Empty }
        };

        /// <summary>
        /// Last stored state; `IsDirty` and `DiscardChanges` compare `values` against it.
        /// </summary>
        private Dictionary<Setting, string> saved;
        private Dictionary<Setting, string> values;
        private bool? overridePlugInElementsReadonly;
        private bool? overrideSignChecklistOnSaving;
        private bool? overrideRejectUnsignedChecklist;
        private bool? overrideRejectUntrustedCertificates;

        private ConfigurationService()
        {
            this.saved = Read();
            // A separate copy is needed so that edits leave `saved` unchanged and dirtiness can be
            // detected.
            this.values = new Dictionary<Setting, string>(this.saved);
        }

        public static IConfigurationService Instance => LazyInstance.Value;

        public event EventHandler<ConfigChangedEventArgs> ConfigurationChangedEvent;

        /// <summary>
        /// Plain string comparison; e.g. with "true" saved, setting `AnimationsEnabled` to false
        /// makes this true, and setting it back to true clears it.
        /// </summary>
        public bool IsDirty => this.values.Any(v => this.saved[v.Key] != v.Value);

        public string SelectedLanguage { get => this.values[Setting.SelectedLanguage]; set => this.Set(Setting.SelectedLanguage, value); }

        public bool AnimationsEnabled { get => this.Flag(Setting.AnimationsEnabled); set => this.Set(Setting.AnimationsEnabled, value); }

        public bool RecentVisible { get => this.Flag(Setting.RecentMax); set => this.Set(Setting.RecentMax, value); }

        public bool SuppressMessages { get => this.Flag(Setting.SuppressMessages); set => this.Set(Setting.SuppressMessages, value); }

        /// <summary>
        /// With an override of false and a stored "true", this returns false; the setter still
        /// changes the stored value, which stays hidden until the override is cleared to null.
        /// </summary>
        public bool PlugInElementsReadonly { get => this.overridePlugInElementsReadonly ?? this.Flag(Setting.PlugInElementsReadonly); set => this.Set(Setting.PlugInElementsReadonly, value); }

        public bool SignChecklistOnSaving { get => this.overrideSignChecklistOnSaving ?? this.Flag(Setting.SignChecklistOnSaving); set => this.Set(Setting.SignChecklistOnSaving, value); }

        public bool RejectUnsignedChecklist { get => this.overrideRejectUnsignedChecklist ?? this.Flag(Setting.RejectUnsignedChecklist); set => this.Set(Setting.RejectUnsignedChecklist, value); }

        public bool RejectUntrustedCertificates { get => this.overrideRejectUntrustedCertificates ?? this.Flag(Setting.RejectUntrustedCertificates); set => this.Set(Setting.RejectUntrustedCertificates, value); }

        public string RayFlowUrl { get => this.values[Setting.RayFlowUrl]; set => this.Set(Setting.RayFlowUrl, value); }

        public string LastOpenFolder { get => this.values[Setting.LastOpenFolder]; set => this.Set(Setting.LastOpenFolder, value); }

        public bool? OverridePlugInElementsReadonly
        {
            get => this.overridePlugInElementsReadonly;
            set => this.Override(ref this.overridePlugInElementsReadonly, value, Setting.PlugInElementsReadonly);
        }

        public bool? OverrideSignChecklistOnSaving
        {
            get => this.overrideSignChecklistOnSaving;
            set => this.Override(ref this.overrideSignChecklistOnSaving, value, Setting.SignChecklistOnSaving);
        }

        public bool? OverrideRejectUnsignedChecklist
        {
            get => this.overrideRejectUnsignedChecklist;
            set => this.Override(ref this.overrideRejectUnsignedChecklist, value, Setting.RejectUnsignedChecklist);
        }

        public bool? OverrideRejectUntrustedCertificates
        {
            get => this.overrideRejectUntrustedCertificates;
            set => this.Override(ref this.overrideRejectUntrustedCertificates, value, Setting.RejectUntrustedCertificates);
        }

        public void SaveConfigFile()
        {
            var path = DirectoryHelper.XmlConfigLocation;
            // `XElement.Save` needs the folder to exist, so it is created first; this does nothing
            // if the folder is already there.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // One element per setting, named after the enum member, under a "Configuration" root;
            // `Read` maps the names back, so renaming a member makes its stored value fall back to
            // the default.
            new XElement("Configuration", this.values.Select(v => new XElement(v.Key.ToString(), v.Value))).Save(path);
            // Runs only after the write succeeds; if `Save` throws, the changes stay pending and
            // `IsDirty` stays true.
            this.saved = new Dictionary<Setting, string>(this.values);
        }

        public void DiscardChanges()
        {
            this.saved = Read();
            // The changed keys are collected before `values` is replaced, because afterwards the
            // two dictionaries are equal.
            var changed = this.values.Where(v => this.saved[v.Key] != v.Value).Select(v => v.Key).ToList();
            this.values = new Dictionary<Setting, string>(this.saved);
            // Raised after the replacement, so handlers read the restored values; the overrides
            // are left as they are.
            changed.ForEach(this.Raise);
        }

        /// <summary>
        /// The stored settings; defaults for those missing (or all, when the file is missing or unreadable).
        /// </summary>
        private static Dictionary<Setting, string> Read()
        {
            var settings = new Dictionary<Setting, string>(Defaults);
            var path = DirectoryHelper.XmlConfigLocation;
            try
            {
                if (File.Exists(path))
                {
                    foreach (var element in XElement.Load(path).Elements())
                    {
                        // Case-sensitive parse; unknown element names are skipped, and a repeated
                        // name keeps its last value.
                        if (Enum.TryParse(element.Name.LocalName, out Setting setting))
                        {
                            settings[setting] = element.Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warn("The configuration file " + path + " could not be read; the defaults apply.", ex);
            }
            return settings;
        }

        private bool Flag(Setting setting)
        {
            // `bool.TryParse` accepts "true" or "false" in any letter case; any other text, such
            // as "yes" or an empty string, reads as false.
            return bool.TryParse(this.values[setting], out var value) && value;
        }

        private void Set(Setting setting, object value)
        {
            // A bool becomes "true" or "false", a string is kept as it is, and null is stored as
            // an empty string, e.g. `RayFlowUrl = null` stores "".
            var text = value is bool flag ? (flag ? "true" : "false") : (string)value ?? string.Empty;
            // Assigning the same text again raises no event.
            if (this.values[setting] != text)
            {
                this.values[setting] = text;
                this.Raise(setting);
            }
        }

        private void Override(ref bool? field, bool? value, Setting setting)
        {
            // Raises the event for the underlying setting so that listeners re-read the effective
            // value; the stored value is left untouched.
            if (field != value)
            {
                field = value;
                this.Raise(setting);
            }
        }

        private void Raise(Setting setting)
        {
            this.ConfigurationChangedEvent?.Invoke(this, new ConfigChangedEventArgs(setting));
        }
    }
}
