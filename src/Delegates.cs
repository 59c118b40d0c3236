/*
 * Two delegate types for events, each taking a sender and EventArgs.
 */
using System;

namespace LorraVo
{
  public class Delegates
  {
    public delegate void RecentFileListChangedHandler(object sender, EventArgs args);
    public delegate void ViewModeChangedHandler(object sender, EventArgs args);
  }
}
