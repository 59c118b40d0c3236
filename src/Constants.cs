namespace LorraVo
{
  /// <summary>
  /// Shared titles, file dialog filters and screen identifiers. Each filter uses the file dialog
  /// format of description and pattern pairs separated by "|", so a valid filter always has an odd
  /// number of "|". FilterIndex counts these pairs from 1; for example, in DefaultSaveFilter index
  /// 1 is the project type and index 2 the checklist type. Adding or reordering pairs shifts the
  /// index of every later entry.
  /// </summary>
  public class Constants
  {
    #region Strings

    /// <summary>
    /// Changing this title affects only code that references the constant. The "LorraVo" literals
    /// used for localization keys in App are separate and do not follow it.
    /// </summary>
    public const string AppTitle = "LorraVo";
    #endregion

    /// <summary>
    /// Indet-Faktor.
    /// </summary>
    public const int IndentWidth = 15;

    #region Screen Names
    /// <summary>
    /// Dateien vom Typ "Alle Dateien".
    /// </summary>
    public const string DefaultFileFilter = "All Files (*.*)|*.*";

    /// <summary>
    /// Filtert auf *.rqcp und *.rqct Dateien.
    /// </summary>
    public const string DefaultLoadFilter = "LorraVo Projects (.rqcp)|*.rqcp|LorraVo Checklist (.rqct)|*.rqct|All Files (*.*)|*.*";

    /// <summary>
    /// *.rqcp und *.rqct Dateien.
    /// </summary>
    public const string DefaultSaveFilter = "LorraVo Projects (.rqcp)|*.rqcp|LorraVo Checklist (.rqct)|*.rqct";

    /// <summary>
    /// *.rqct Dateien.
    /// </summary>
    public const string DefaultSaveChecklistFilter = "LorraVo Checklist (.rqct)|*.rqct";

    /// <summary>
    /// *.rqcp Dateien.
    /// </summary>
    public const string DefaultSaveProjectFilter = "LorraVo Projects (.rqcp)|*.rqcp";

    /// <summary>
    /// Filtert auf *.rqct und alle Dateien.
    /// </summary>
    public const string DefaultCreateFilter = "LorraVo Checklist (.rqct)|*.rqct|All Files (*.*)|*.*";

    /// <summary>
    /// Dateien des Typs "LorraVo Checklist (.rqct)" und alle Dateien.
    /// </summary>
    public const string DefaultChecklistFilter = "LorraVo Checklist (.rqct)|*.rqct|All Files (*.*)|*.*";

    /// <summary>
    /// Dateien des Typs "LorraVo Project (.rqcp)" und alle Dateien.
    /// </summary>
    public const string DefaultProjectFilter = "LorraVo Project (.rqcp)|*.rqcp|All Files (*.*)|*.*";

    /// <summary>
    /// Dateien des Typs "LorraVo Checklist (.rqct), LorraVo Project (.rqcp)" und alle Dateien.
    /// </summary>
    public const string DefaultGenericFilter = "LorraVo Checklist (.rqct)|*.rqct|LorraVo Project (.rqcp)|*.rqcp|All Files (*.*)|*.*";

    /// <summary>
    /// Dateien des Typs "PDF Files (*.pdf)".
    /// </summary>
    public const string PdfReportFilter = "PDF Files (*.pdf)|*.pdf";
    /// <summary>
    /// Dateien des Typs "Microsoft Word (*.docx)".
    /// </summary>
    public const string WordReportFilter = "Microsoft Word Document (*.docx)|*.docx";

    /// <summary>
    /// Dateien des Typs "Hypertext Markup Language (HTML) (*.html)".
    /// </summary>
    public const string HtmlReportFilter = "HTML File (*.html)|*.html";

    /// <summary>
    /// Dateien des Typs "RTF-Files"
    /// </summary>
    public const string HelpFilesFilter = "RTF Files (.rtf)|*.rtf|PDF Files (.pdf)|*.pdf";

    /// <summary>
    /// Plugin-Dateityp
    /// </summary>
    public const string PluginFilesFilter = "DLL files (.dll)|*.dll";

    /// <summary>
    /// Image Files Filter
    /// </summary>
    public const string ImageFilesFilter = "PNG Files (.png)|*.png";

    /// <summary>
    /// Die Screen-ID für den "Über"-Dialog.
    /// </summary>
    public const string ScreenIdAbout = "LorraVo.About";

    /// <summary>
    /// Die Screen-ID für den "Home"-Dialog.
    /// </summary>
    public const string ScreenIdHome = "LorraVo.Home";

    /// <summary>
    /// Die Screen-ID für den "QC-Viewer"-Dialog.
    /// </summary>
    public const string ScreenIdChecklist = "LorraVo.Viewer";

    /// <summary>
    /// Die Screen-ID für den "Settings"-Dialog.
    /// </summary>
    public const string ScreenIdSettings = "LorraVo.Settings";

    /// <summary>
    /// Die Screen-ID für den "Edit"-Dialog.
    /// </summary>
    public const string ScreenIdEditor = "LorraVo.Editor";

    /// <summary>
    /// Name der "Check-Liste".
    /// </summary>
    public const string ScreenNameChecklist = "Checklist";

    /// <summary>
    /// Name der "Editor".
    /// </summary>
    public const string ScreenNameEditor = "Editor";
    #endregion

    /// <summary>
    /// "Show-Recent".
    /// </summary>
    public const string ShowRecent = "ShowRecent";

    /// <summary>
    /// "Hide-Recent".
    /// </summary>
    public const string HideRecent = "HideRecent";

    /// <summary>
    /// Ein Bezeichner für den Viewer-Dialog für Fehlermeldungen.
    /// </summary>
    public const string DialogStringViewer = "viewer";

    /// <summary>
    /// Ein Bezeichner für den Applicaation-Dialog für Fehlermeldungen.
    /// </summary>
    public const string DialogStringApplication = "application";

    /// <summary>
    /// The localization category of the application's texts (the registered Lang resources).
    /// </summary>
    public const string LocalizationCategory = "LorraVo";

    /// <summary>
    /// Joins a message and the details that follow it.
    /// </summary>
    public const string SentencePart = ": ";

    /// <summary>
    /// Title of error message boxes.
    /// </summary>
    public const string Error = "Error";

    /// <summary>
    /// The open dialogs' file filters.
    /// </summary>
    public static class FileExtension
    {
      public const string All = DefaultLoadFilter;

      public const string Report = DefaultChecklistFilter;

      public const string Project = DefaultProjectFilter;
    }

    /// <summary>
    /// Identifiers.
    /// </summary>
    public static class Ids
    {
      /// <summary>
      /// The ids the screens are registered under; RayFlow is the RayFlow backstage page.
      /// </summary>
      public static class Screen
      {
        public const string Start = ScreenIdHome;

        public const string View = ScreenIdChecklist;

        public const string Editor = ScreenIdEditor;

        public const string Settings = ScreenIdSettings;

        public const string About = ScreenIdAbout;

        public const string RayFlow = "RayFlow";
      }
    }
  }

  /// <summary>
  /// The bracket tokens of hint texts (hidden strings: placeholders).
  /// </summary>
  public static class Styles
  {
    public const string OpenBracket = "<open-bracket>";

    public const string ClosingBracket = "<closing-bracket>";

    public const string NeuOpen = "<neu-open>";

    public const string NeuClosed = "<neu-closed>";
  }
}
