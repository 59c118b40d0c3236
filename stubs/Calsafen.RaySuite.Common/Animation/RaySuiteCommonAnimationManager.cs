// Stand-in for the vendor's Calsafen.RaySuite.Common library: the switch for the framework's animations.
namespace Calsafen.RaySuite.Common.Animation
{
    /// <summary>
    /// Tells whether the framework plays animations.
    /// </summary>
    public sealed class RaySuiteCommonAnimationManager
    {
        public static RaySuiteCommonAnimationManager Instance { get; } = new RaySuiteCommonAnimationManager();

        public bool AnimationsEnabled { get; set; } = true;
    }
}
