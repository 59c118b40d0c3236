using System.Globalization;
using Calsafen.RaySuite.Common.Localization.Localization.Storage;
using LorraVo.Core.Services.Configuration;

namespace LorraVo.Core.Services.Languages
{
    /// <summary>
    /// A user interface language.
    /// </summary>
    public class Language
    {
        public Language(string culture)
        {
            this.LanguageName = culture;
        }

        /// <summary>The culture name, as stored in the configuration (e.g. "de-DE").</summary>
        public string LanguageName { get; }

        /// <summary>The language's own name, as a list shows it.</summary>
        public override string ToString()
        {
            return CultureInfo.GetCultureInfo(this.LanguageName).NativeName;
        }
    }

    /// <summary>
    /// Gives the localization the language stored in the configuration.
    /// </summary>
    public class LorraVoLocalizationStorage : ILocalizationStorage
    {
        public string LoadUserInterfaceLanguage()
        {
            return ConfigurationService.Instance.SelectedLanguage;
        }
    }
}
