// Stand-in for the vendor's Calsafen.RaySuite.Common library: the entry animations that screens play on their elements.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Calsafen.RaySuite.Common.Animation
{
    /// <summary>
    /// An animation of one element over a duration in milliseconds.
    /// </summary>
    public abstract class AnimationBase
    {
        protected AnimationBase(FrameworkElement target, int duration)
        {
            this.Target = target;
            this.Duration = TimeSpan.FromMilliseconds(duration);
        }

        protected FrameworkElement Target { get; }

        protected TimeSpan Duration { get; }

        public abstract void Begin();

        /// <summary>
        /// Moves the element in from the given offset while it fades in.
        /// </summary>
        protected void SlideFrom(double x, double y)
        {
            var move = new TranslateTransform(x, y);
            this.Target.RenderTransform = move;
            move.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(x, 0, this.Duration) { EasingFunction = new QuadraticEase() });
            move.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(y, 0, this.Duration) { EasingFunction = new QuadraticEase() });
            this.FadeIn();
        }

        protected void FadeIn()
        {
            this.Target.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, this.Duration));
        }
    }

    /// <summary>
    /// Slides the element in from the right.
    /// </summary>
    public class SlideLeftAnimation : AnimationBase
    {
        public SlideLeftAnimation(FrameworkElement target, int duration)
            : base(target, duration)
        {
        }

        public override void Begin()
        {
            this.SlideFrom(40, 0);
        }
    }

    /// <summary>
    /// Slides the element in from the left.
    /// </summary>
    public class SlideRightAnimation : AnimationBase
    {
        public SlideRightAnimation(FrameworkElement target, int duration)
            : base(target, duration)
        {
        }

        public override void Begin()
        {
            this.SlideFrom(-40, 0);
        }
    }

    /// <summary>
    /// Slides the element in from below.
    /// </summary>
    public class SlideUpAnimation : AnimationBase
    {
        public SlideUpAnimation(FrameworkElement target, int duration)
            : base(target, duration)
        {
        }

        public override void Begin()
        {
            this.SlideFrom(0, 40);
        }
    }

    /// <summary>
    /// Raises a bar from below by its own height.
    /// </summary>
    public class BottomBarAnimation : AnimationBase
    {
        public BottomBarAnimation(FrameworkElement target, int duration)
            : base(target, duration)
        {
        }

        public override void Begin()
        {
            this.SlideFrom(0, this.Target.ActualHeight);
        }
    }

    /// <summary>
    /// Fades the element in.
    /// </summary>
    public class FadeInAnimation : AnimationBase
    {
        public FadeInAnimation(FrameworkElement target, int duration)
            : base(target, duration)
        {
        }

        public override void Begin()
        {
            this.FadeIn();
        }
    }

    /// <summary>
    /// Grows a dashboard tile to its size while it fades in.
    /// </summary>
    public class DashboardAnimation : AnimationBase
    {
        public DashboardAnimation(FrameworkElement target, int duration)
            : base(target, duration)
        {
        }

        public override void Begin()
        {
            var scale = new ScaleTransform(0.9, 0.9);
            this.Target.RenderTransformOrigin = new Point(0.5, 0.5);
            this.Target.RenderTransform = scale;
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(0.9, 1, this.Duration));
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(0.9, 1, this.Duration));
            this.FadeIn();
        }
    }

    /// <summary>
    /// Shows a welcome element for a while: after a delay it fades in, stays, and fades out.
    /// </summary>
    public class WelcomeAnimation : AnimationBase
    {
        private readonly TimeSpan delay;

        private readonly TimeSpan display;

        private readonly TimeSpan fadeOut;

        public WelcomeAnimation(FrameworkElement target, int delay, int fadeIn, int display, int fadeOut)
            : base(target, fadeIn)
        {
            this.delay = TimeSpan.FromMilliseconds(delay);
            this.display = TimeSpan.FromMilliseconds(display);
            this.fadeOut = TimeSpan.FromMilliseconds(fadeOut);
        }

        public override void Begin()
        {
            var shown = this.delay + this.Duration;
            var opacity = new DoubleAnimationUsingKeyFrames();
            opacity.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
            opacity.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(this.delay)));
            opacity.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(shown)));
            opacity.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(shown + this.display)));
            opacity.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(shown + this.display + this.fadeOut)));
            this.Target.BeginAnimation(UIElement.OpacityProperty, opacity);
        }
    }
}
