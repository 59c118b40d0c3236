using System;
using System.Collections.Generic;
using System.Linq;

namespace LorraVo.Plugins.Services
{
    /// <summary>
    /// Look-ups in plug-in lists.
    /// </summary>
    public static class PluginExtensions
    {
        /// <summary>The plug-in of the name (ignoring case) and version, or null.</summary>
        public static IPlugin FindByNameAndVersion(this IEnumerable<IPlugin> plugins, string name, string version)
        {
            return plugins.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase) && p.Version == version);
        }
    }
}
