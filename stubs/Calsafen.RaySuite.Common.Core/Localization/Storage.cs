// Stand-in for the vendor's Calsafen.RaySuite.Common library: where the program keeps its UI language.
namespace Calsafen.RaySuite.Common.Localization.Localization.Storage
{
    /// <summary>
    /// Reads the UI language that the program stored (a culture name such as "de-DE").
    /// </summary>
    public interface ILocalizationStorage
    {
        /// <summary>
        /// The stored culture name, or null or empty when none is stored.
        /// </summary>
        string LoadUserInterfaceLanguage();
    }
}
