// Stand-in for the vendor's Calsafen.RaySuite.Common library: licence states and feature names.
namespace Calsafen.RaySuite.Common.License.Enums
{
    /// <summary>
    /// The state of a licence term; negative values are not licensed.
    /// </summary>
    public enum LicenseState
    {
        /// <summary>Not licensed.</summary>
        Invalid = -1,

        /// <summary>Licensed by a valid term.</summary>
        Valid = 1,

        /// <summary>Licensed and in use.</summary>
        Active = 2
    }
}

namespace Calsafen.RaySuite.Common.License.Features
{
    /// <summary>
    /// Names of the features a licence can carry.
    /// </summary>
    public static class LicenseFeatures
    {
        /// <summary>The number of plug-in slots.</summary>
        public const string PLUGINSLOTOPTION = "PLUGINSLOTOPTION";
    }
}
