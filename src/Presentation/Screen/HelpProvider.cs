namespace LorraVo.Presentation.Screen
{
    using System;

    using log4net;
    
    using Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation;
    
    using ZetaLongPaths;
    
    /// <summary>
    /// CHM based help provider
    /// </summary>
    public class HelpProvider : ChmHelpProvider
    {
        /// <summary>
        /// The logger instance for this class.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(HelpProvider));

        /// <summary>
        /// The full chm help file path.
        /// </summary>
        private static readonly string ChmHelpFile = 
            ZlpPathHelper.Combine(AppDomain.CurrentDomain.BaseDirectory, "help", "Plugin.chm");

        /// <summary>
        /// Opens <see cref="ChmHelpFile"/>.
        /// </summary>
        public HelpProvider()
            : base(ChmHelpFile)
        {
        }
    }
}
