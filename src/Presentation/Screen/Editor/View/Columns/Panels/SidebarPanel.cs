/*
 * Lays out three children as a sidebar. When the width exceeds 250, they sit side by side as two
 * equal columns around a 10-wide separator. Otherwise they stack vertically: child 0 at its
 * desired height, then a 10-high separator, then child 2 filling whatever height remains. The
 * measure and arrange passes repeat the same width test, so both passes agree on the orientation.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorraVo.Presentation.Screen.Editor.View.Columns.Panels
{
    /// <summary>
    /// Simple panel for the special sidebar layout
    /// </summary>
    public class SidebarPanel : Panel
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            // The base result is not used; the desired size comes from the value returned at the
            // end.
            base.MeasureOverride(availableSize);

            double result = availableSize.Width;
            // 250 is the switch point between the side-by-side and stacked layouts.
            // ArrangeOverride applies the same test to finalSize.
            bool horizontal = availableSize.Width > 250;

            double acummulator = 0;

            for (int i = 0; i < VisualChildrenCount; i++)
            {
                // Children that are not FrameworkElements are skipped but still use up their
                // index, so index 0, 1 or 2 always refers to the same slot.
                FrameworkElement element = GetVisualChild(i) as FrameworkElement;
                if (element == null)
                {
                    continue;
                }

                if (horizontal)
                {
                    // For example, width 410 gives two columns of 200 around the 10-wide
                    // separator.
                    double width = (availableSize.Width - 10) / 2;
                    switch (i)
                    {
                        case 0:
                            element.Measure(new Size(width, availableSize.Height));
                            break;
                        case 1:
                            element.Measure(new Size(10, availableSize.Height));
                            break;
                        case 2:
                            element.Measure(new Size(width, availableSize.Height));
                            break;
                    }
                }
                else
                {
                    switch (i)
                    {
                        case 0:
                            // Child 0 may use at most the full height minus the separator's 10.
                            element.Measure(new Size(availableSize.Width, availableSize.Height - 10));
                            // Only the stacked case accumulates height, because child 2's share
                            // depends on what children 0 and 1 take.
                            acummulator += element.DesiredSize.Height;
                            break;
                        case 1:
                            element.Measure(new Size(availableSize.Width, 10));
                            acummulator += 10;
                            break;
                        case 2:
                            // For example, height 600 with child 0 at 150 gives an accumulator of
                            // 160, so child 2 is measured at 430, and at 0 when nothing remains.
                            element.Measure(new Size(availableSize.Width, System.Math.Max(0, availableSize.Height - 10 - acummulator)));
                            break;
                    }
                }
            }

            // The panel asks for the whole available width and height, so it fills its slot rather
            // than sizing itself to its children.
            return new Size(result, availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            base.ArrangeOverride(finalSize);

            double acummulatedVertical = 0;
            double acummulatedHorizontal = 0;

            bool horizontal = finalSize.Width > 250;

            for (int i = 0; i < VisualChildrenCount; i++)
            {
                FrameworkElement element = GetVisualChild(i) as FrameworkElement;
                if (element == null)
                {
                    continue;
                }

                if (horizontal)
                {
                    // This matches the measure pass: the separator is 10 wide and the other
                    // children get half of the remaining width. x advances by each width while y
                    // stays at 0.
                    double width = i == 1 ? 10 : (finalSize.Width - 10) / 2;
                    element.Arrange(new Rect(new Point(acummulatedHorizontal, acummulatedVertical), new Size(width, finalSize.Height)));
                    acummulatedHorizontal += width;
                }
                else
                {
                    // Child 0 keeps its desired height and the separator is fixed at 10. Child 2
                    // fills the rest, e.g. 600 - 10 - 160 = 430, and gets 0 when nothing remains.
                    double height = i == 1 ? 10 : element.DesiredSize.Height;
                    // Child 2's desired height is ignored here; its height is recomputed from the
                    // heights actually arranged above it.
                    if (i == 2)
                    {
                        height = System.Math.Max(0, finalSize.Height - 10 - acummulatedVertical);
                    }

                    element.Arrange(new Rect(new Point(acummulatedHorizontal, acummulatedVertical), new Size(finalSize.Width, height)));
                    // The running total places each child directly below the previous one.
                    acummulatedVertical += height;
                }
            }

            return finalSize;
        }
    }
}
