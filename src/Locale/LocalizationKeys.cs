namespace LorraVo
{
    /// <summary>
    /// Localization categories of the load/save dialogs and the viewer.
    /// </summary>
    public static class LocalizationConstants
    {
        public const string ViewerLocalizationKey = Constants.LocalizationCategory;

        public static class Keys
        {
            public const string LorraVo = Constants.LocalizationCategory;
        }
    }

    /// <summary>
    /// The category of the dialog helper's texts.
    /// </summary>
    public static class LocalizationResources
    {
        public const string Language = Constants.LocalizationCategory;
    }

    /// <summary>
    /// Keys of the dialog helper's titles and captions.
    /// </summary>
    public static class LanguageKeys
    {
        public const string ErrorTitle = "ErrorTitle";

        public const string ErrorTitleChecklistLoad = "ErrorTitleChecklistLoad";

        public const string ErrorTitleChecklistSave = "ErrorTitleChecklistSave";

        public const string ErrorTitleRayFlowServiceConnect = "ErrorTitleRayFlowServiceConnect";

        public const string CheckinDialogTitle = "CheckinDialogTitle";

        public const string CheckinDialogOverwriteButtonCaption = "CheckinDialogOverwriteButtonCaption";

        public const string CheckinDialogSaveAsNewCheckButtonCaption = "CheckinDialogSaveAsNewCheckButtonCaption";
    }

    /// <summary>
    /// Keys of the About screen.
    /// </summary>
    public static class Localize
    {
        public const string CommonLorraVoStringCategory = Constants.LocalizationCategory;

        public const string CommonLorraVoLicensedDllsKey = "LicensedDlls";

        public const string CommonLorraVoNotAvailablePlaceholderKey = "NotAvailable";

        public const string JobConfigurationsScreenAddonMapiKey = @"Screens\JobConfigurations\AddonMapi";
    }

    /// <summary>
    /// The categories of the application's error texts.
    /// </summary>
    public sealed class LorraVoLocalization
    {
        public static LorraVoLocalization Instance { get; } = new LorraVoLocalization();

        public string Errors
        {
            get { return Constants.LocalizationCategory; }
        }
    }

    /// <summary>
    /// Keys of the checklist views' error texts.
    /// </summary>
    public static class LocalizationEntries
    {
        public const string kCouldNotLoadRTF = "CouldNotLoadRTF";
    }
}

namespace LorraVo.Locale.Strings
{
    /// <summary>
    /// Keys of the editor's validation texts.
    /// </summary>
    public static class CommonStrings
    {
        public const string General = Constants.LocalizationCategory;

        public const string Validation_Display_NotEmpty = "Validation_Display_NotEmpty";

        public const string Validation_Display_NotUnique = "Validation_Display_NotUnique";
    }
}

namespace LorraVo.Localization
{
    /// <summary>
    /// Keys of the silent mode's error texts; Error_Label is their category.
    /// </summary>
    public static class Key
    {
        public const string Error_Label = Constants.LocalizationCategory;

        public const string Cmd_MissingArgument_Checklist = "Cmd_MissingArgument_Checklist";

        public const string Cmd_NotExistingChecklist = "Cmd_NotExistingChecklist";

        public const string Cmd_VmNotAvailable = "Cmd_VmNotAvailable";

        public const string Cmd_RayFlowInvalidLogin = "Cmd_RayFlowInvalidLogin";

        public const string Cmd_MissingArgument_RFPackageId = "Cmd_MissingArgument_RFPackageId";
    }
}
