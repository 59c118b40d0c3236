// Stand-in for the vendor's Calsafen.RaySuite.Common library: where the framework keeps its own settings.
namespace Calsafen.RaySuite.Common.PresentationFramework.Settings
{
    /// <summary>
    /// Reads and stores the framework's settings by category and key.
    /// </summary>
    public interface ISettingsProvider
    {
        T GetSetting<T>(string category, string key);

        bool SaveSetting<T>(string category, string key, T value);
    }
}
