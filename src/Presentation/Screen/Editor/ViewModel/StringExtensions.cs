/*
 * Adds a Contains overload with a StringComparison; it is true when IndexOf finds toCheck
 * anywhere, and an empty toCheck gives true.
 */
using System;

namespace LorraVo.Presentation.Screen.Editor.ViewModel
{
    public static class StringExtensions
    {
        public static bool Contains(this string source, string toCheck, StringComparison comparison)
        {
            return source.IndexOf(toCheck, comparison) >= 0;
        }
    }
}
