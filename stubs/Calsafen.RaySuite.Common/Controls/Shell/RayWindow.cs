// Stand-in for the vendor's Calsafen.RaySuite.Common library: the framework's window.
using System.Windows;

namespace Calsafen.RaySuite.Common.Controls.Shell
{
    /// <summary>
    /// The base of the application's windows; a plain WPF window here.
    /// </summary>
    public class RayWindow : Window
    {
    }
}
