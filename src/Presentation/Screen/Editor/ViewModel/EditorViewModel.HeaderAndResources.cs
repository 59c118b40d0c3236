namespace LorraVo.Presentation.Screen.Editor.ViewModel
{
    #region using

    using LorraVo.Core.Helpers;
    using LorraVo.Messaging;

    #endregion using

    /// <summary>
    /// The members of the editor's view model that its drop handlers and file commands use.
    /// </summary>
    public partial class EditorViewModel
    {
        /// <summary>
        /// The localization category of the editor's drag and drop texts.
        /// </summary>
        public const string RessourceName = LorraVo.Constants.LocalizationCategory;

        /// <summary>
        /// The selected element's plug-in function: "function (plug-in version)", or null.
        /// </summary>
        public string HeaderText
        {
            get
            {
                var function = this.Function;
                return function == null ? null : string.Format("{0} ({1} {2})", function.FunctionName, function.PluginName, function.PluginVersion);
            }
        }

        /// <summary>
        /// The title of the current checklist, or null.
        /// </summary>
        public string Title
        {
            get { return this._checklistService.HasActiveChecklist ? this._checklistService.CurrentChecklist.Title : null; }
        }

        /// <summary>
        /// Tells the plug-in parameters the checklist's resource files (the choices of list parameters).
        /// </summary>
        public void UpdateResourceFileList()
        {
            this.Application.EventAggregator.GetEvent<ResourcesUpdateEvent>().Publish(new ResourcesUpdatePayLoad(FileHelper.GetResourceFiles()));
        }
    }
}
