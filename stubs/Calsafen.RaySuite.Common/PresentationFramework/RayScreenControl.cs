// Stand-in for the vendor's Calsafen.RaySuite.Common library: the view of a screen, with its entry animations.
using System.Collections.Generic;
using System.Windows.Controls;
using Calsafen.RaySuite.Common.Animation;

namespace Calsafen.RaySuite.Common.PresentationFramework
{
    /// <summary>
    /// The view of a <see cref="RayScreen"/>; plays its animations each time it is shown.
    /// </summary>
    public class RayScreenControl : UserControl
    {
        public RayScreenControl()
        {
            this.Loaded += (s, e) =>
            {
                if (RaySuiteCommonAnimationManager.Instance.AnimationsEnabled)
                {
                    this.Animations.ForEach(a => a.Begin());
                }
            };
        }

        public List<AnimationBase> Animations { get; } = new List<AnimationBase>();

        public RayScreen RayScreen { get; internal set; }

        /// <summary>
        /// Called once the screen has joined this view to its view model.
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
