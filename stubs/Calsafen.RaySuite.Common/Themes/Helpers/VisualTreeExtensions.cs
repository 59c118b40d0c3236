// Stand-in for the vendor's Calsafen.RaySuite.Common library: visual tree helpers.
using System.Windows;
using System.Windows.Media;

namespace Calsafen.RaySuite.Common.Themes.Helpers
{
    /// <summary>
    /// Finds elements in the visual tree.
    /// </summary>
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// Gets the first descendant of type T, depth first; null if there is none.
        /// </summary>
        public static T GetVisualDescendent<T>(this DependencyObject element)
            where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                var found = child as T ?? child.GetVisualDescendent<T>();
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
