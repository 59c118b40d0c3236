using System.Collections.Generic;
using System.Linq;
using LorraVo.Data.Definition.Plugin;

namespace LorraVo.Data
{
    /// <summary>
    /// Extension methods the program calls with <c>using LorraVo.Data;</c>.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Null-safe form of <see cref="string.IsNullOrEmpty(string)"/>.
        /// </summary>
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// True for a null or empty sequence.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        /// <summary>
        /// The weight in milliseconds that progress and the modal-job threshold give a runtime class.
        /// </summary>
        public static int ToMillis(this ExpectedRuntime runtime)
        {
            switch (runtime)
            {
                case ExpectedRuntime.Long:
                    return 5000;
                case ExpectedRuntime.Indefinite:
                case ExpectedRuntime.RemoteBlockingAll:
                    return 30000;
                case ExpectedRuntime.Interactive:
                    return 1000;
                default:
                    return 100;
            }
        }
    }
}
