// Stand-in for the vendor's Calsafen.RaySuite.Common library: the localization helper that LorraVo uses.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using Calsafen.RaySuite.Common.Localization.Localization.Storage;

namespace Calsafen.RaySuite.Common.Localization.Localization
{
    /// <summary>
    /// The resource managers that texts are looked up in, each under a category name.
    /// </summary>
    public static class ResourceManagerService
    {
        private static readonly Dictionary<string, ResourceManager> Managers = new Dictionary<string, ResourceManager>();

        /// <summary>
        /// Registers a resource manager under a category name; a second one under the same name replaces the first.
        /// </summary>
        public static void RegisterManager(string name, ResourceManager manager)
        {
            lock (Managers)
            {
                Managers[name] = manager;
            }
        }

        /// <summary>
        /// The manager registered under the category, or every registered manager if none is.
        /// </summary>
        internal static ResourceManager[] ManagersFor(string category)
        {
            lock (Managers)
            {
                return category != null && Managers.TryGetValue(category, out ResourceManager manager)
                    ? new[] { manager }
                    : Managers.Values.ToArray();
            }
        }
    }

    /// <summary>
    /// Looks texts up for the current UI culture; a key with no text comes back as the key itself.
    /// </summary>
    public static class LocalizationHelper
    {
        /// <summary>
        /// The culture texts are shown in.
        /// </summary>
        public static CultureInfo CurrentCulture
        {
            get { return CultureInfo.CurrentUICulture; }
        }

        /// <summary>
        /// The text of the key in the manager registered under the category (in every manager if
        /// the category has none).
        /// </summary>
        public static string GetLocalizedString(string category, string key)
        {
            return Find(ResourceManagerService.ManagersFor(category), key);
        }

        /// <summary>
        /// The text of the key in any registered manager.
        /// </summary>
        public static string GetResource(string key)
        {
            return Find(ResourceManagerService.ManagersFor(null), key);
        }

        /// <summary>
        /// Makes the stored UI language the current one, for this thread and every new one.
        /// </summary>
        public static void RestorePreviousUserInterfaceLanguage(ILocalizationStorage storage)
        {
            string name = storage.LoadUserInterfaceLanguage();
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            CultureInfo culture = CultureInfo.GetCultureInfo(name);
            CultureInfo.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }

        private static string Find(IEnumerable<ResourceManager> managers, string key)
        {
            foreach (ResourceManager manager in managers)
            {
                string text = manager.GetString(key, CultureInfo.CurrentUICulture);
                if (!string.IsNullOrEmpty(text))
                {
                    return text;
                }
            }

            return key;
        }
    }
}
