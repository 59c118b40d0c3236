namespace LorraVo.Presentation.Screen.About.ViewModel
{
    /// <summary>
    /// The localization category and keys of the about screen's texts (in the registered Lang texts).
    /// </summary>
    public static class Localize
    {
        public const string CommonLorraVoStringCategory = Constants.LocalizationCategory;

        public const string CommonLorraVoLicensedDllsKey = "LicensedDlls";

        public const string CommonLorraVoNotAvailablePlaceholderKey = "NotAvailable";

        /// <summary>
        /// The label of the "Addon2" licence component.
        /// </summary>
        public const string JobConfigurationsScreenAddonMapiKey = "Addon2";
    }
}
