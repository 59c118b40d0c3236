/*
 * Editor screen that always allows help and opens it through the application's ShowHelp command
 * with a fixed string-table entry. Its closing handler passes the event arguments to the
 * application's CanClose check.
 */
using Calsafen.RaySuite.Common.PresentationFramework;
using LorraVo.Presentation;
using LorraVo.Presentation.Screen.Editor.View;
using LorraVo.Presentation.Screen.Editor.ViewModel;
using System.Windows;
namespace LorraVo.Presentation.Screen.Editor {
  internal class EditorHelpScreen:RayScreen<EditorControl, EditorViewModel>
  {
    protected override bool CanOpenHelp() {
      return true;
    }
protected override void OpenHelp(){
      base.RayApplication.ShowHelp.Execute(Resources2.StringTable.Nx1nXtn1ZX(23066));
    }
private void OnScreenClosing(object sender, ScreenClosingEventArgs e){
      (base.RayApplication as LorraVoApplication).CanClose(e);
    }
  }
}
