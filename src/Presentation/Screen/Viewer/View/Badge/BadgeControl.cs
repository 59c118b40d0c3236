/*
 * A button with one extra brush property, BadgeBrush, which defaults to gray and can be styled,
 * and whose look comes from a default style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LorraVo.Presentation.Screen.Viewer.View.Badge
{
    public class BadgeControl : Button
    {
        public static readonly DependencyProperty BadgeBrushProperty =
            DependencyProperty.Register("BadgeBrush", typeof (Brush), typeof(BadgeControl), new UIPropertyMetadata(Brushes.Gray));

        static BadgeControl()
        {
            // Makes WPF look up a default style keyed to BadgeControl instead of reusing the
            // inherited Button style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BadgeControl), new FrameworkPropertyMetadata(typeof(BadgeControl)));
        }
        public Brush BadgeBrush
        {
            get { return (Brush) GetValue(BadgeBrushProperty); }
            set { SetValue(BadgeBrushProperty, value); }
        }
    }
}
