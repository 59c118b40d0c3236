// Stand-in for the vendor's Calsafen.RaySuite.Common library: the view model base of a screen.
using Calsafen.RaySuite.Common.Practises.Mvvm;

namespace Calsafen.RaySuite.Common.PresentationFramework
{
    /// <summary>
    /// The view model of a <see cref="RayScreen"/>.
    /// </summary>
    public class RayViewModel : NotifyPropertyChangedImpl
    {
        public RayScreen RayScreen { get; internal set; }

        /// <summary>
        /// Called once the screen has made this view model and its view.
        /// </summary>
        protected virtual void OnReady()
        {
        }

        internal void Ready()
        {
            this.OnReady();
        }
    }
}
