using System;

namespace LorraVo.Plugins.Services
{
    /// <summary>
    /// A plug-in of the same name and version is already loaded.
    /// </summary>
    public class DuplicatePluginException : Exception
    {
        public DuplicatePluginException(string message)
            : base(message)
        {
        }
    }
}
