/*
 * A backstage page that keeps the application object passed to its constructor and exposes it
 * read-only, so views bound to the page can reach it.
 */
using System.Windows.Controls;
using Calsafen.RaySuite.Common.Controls.BackStage.Items;

namespace LorraVo.Presentation.Screen.Backstage
{
    internal class ApplicationBackstagePage<T> : BackStagePage<T> where T : Control
    {
        /// <summary>
        /// Assigned once in the constructor and never replaced.
        /// </summary>
        private readonly LorraVoApplication application;

        public ApplicationBackstagePage(string header, LorraVoApplication application)
            : base(header)
        {
            this.application = application;
        }

        public LorraVoApplication Application
        {
            get { return application; }
        }
    }
}
