/*
 * Holds the string keys that the editor looks up in one localization category; each key's value
 * equals its name, so a key such as Common_Error is looked up as "Common_Error".
 */
namespace LorraVo.Core
{
    /// <summary>
    /// The editor's localization category and keys.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Every key below belongs to this category, which is the same category as
        /// LorraVo.Constants.LocalizationCategory; a text is found by passing this category
        /// together with one of the keys.
        /// </summary>
        public const string Table_Common = LorraVo.Constants.LocalizationCategory;

        public const string Common_Confirm = "Common_Confirm";

        public const string Common_ConfirmationChangingFileForElement = "Common_ConfirmationChangingFileForElement";

        public const string Common_Error = "Common_Error";

        public const string Common_CopyExternalFileHint = "Common_CopyExternalFileHint";

        public const string Common_ConfirmationCopyExternalFile = "Common_ConfirmationCopyExternalFile";

        public const string Common_MultipleCopyExternalFileHint = "Common_MultipleCopyExternalFileHint";

        public const string Common_ConfirmationMultipleCopyExternalFile = "Common_ConfirmationMultipleCopyExternalFile";

        public const string Common_ImportExportFileFailed = "Common_ImportExportFileFailed";

        public const string Common_DeleteImageFileFailed = "Common_DeleteImageFileFailed";

        public const string Common_PluginSettings = "Common_PluginSettings";
    }
}
