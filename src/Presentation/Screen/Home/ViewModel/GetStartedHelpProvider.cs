namespace LorraVo.Presentation.Screen.Home.ViewModel
{
    using Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation;
    
    using log4net;
    
    using LorraVo.Core.Helpers;
    
    using ZetaLongPaths;
    
    /// <summary>
    /// This class provides the help for the plug-in screen.
    /// </summary>
    public class GetStartedHelpProvider : ChmHelpProvider
    {
        #region Global Variables

        /// <summary>
        /// The logger instance for this class.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(GetStartedHelpProvider));

        /// <summary>
        /// The chm help file path.
        /// </summary>
        private static readonly string ChmHelpFile = 
            ZlpPathHelper.Combine(DirectoryHelper.BaseDirectory, "Help", "LorraVo.chm");

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="GetStartedHelpProvider"/> class over the program's help file.
        /// </summary>
        public GetStartedHelpProvider()
            : base(ChmHelpFile)
        {
        }
    }
}
