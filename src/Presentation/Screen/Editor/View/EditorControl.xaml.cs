/*
 * Code-behind for the editor screen. It registers entrance animations for its panels and keeps the
 * toolbox grid columns in step with the view model's IsToolboxDocked flag. Widths are applied once
 * when the screen is ready and again on each matching property change from the view model, so
 * docking toggles reshape the grid without a XAML binding.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Calsafen.RaySuite.Common;
using Calsafen.RaySuite.Common.Animation;
using Calsafen.RaySuite.Common.PresentationFramework;
using LorraVo.Data;
using LorraVo.Presentation.Screen.Editor.ViewModel;
using Calsafen.RaySuite.Common.Controls.Shell;
namespace LorraVo.Presentation.Screen.Editor.View
{
	public partial class EditorControl:RayScreenControl
  {
		public EditorControl()
    {
        InitializeComponent();
        // The middle, right and checklist panels slide left, the swipe bar gets a bottom-bar
        // animation, and the left panel fades in while its four elements slide right, all with the
        // value 200.
        Animations.Add(new SlideLeftAnimation(Middle, 200));
        Animations.Add(new SlideLeftAnimation(Right, 200));
        Animations.Add(new SlideLeftAnimation(TabsCheckList, 200));

        Animations.Add(new BottomBarAnimation(SwipeBar, 200));

        Animations.Add(new FadeInAnimation(Left, 200));
        Animations.Add(new SlideRightAnimation(Left.Element1, 200));
        Animations.Add(new SlideRightAnimation(Left.Element2, 200));
        Animations.Add(new SlideRightAnimation(Left.Element3, 200));
        Animations.Add(new SlideRightAnimation(Left.Element4, 200));
    }

    protected override void OnReady() {
        base.OnReady();

        EditorViewModel viewModel = DataContext as EditorViewModel;
        if (viewModel==null) {
          return;
        }

        // The handler is hooked only if DataContext is already an EditorViewModel when the screen
        // is ready; otherwise the method returns and no docking changes are followed.
        viewModel.PropertyChanged+=OnViewModelPropertyChanged; 
        // Undocked: the first column drops to zero star width with no minimum and the second
        // column to 0 pixels. Docked: the first column takes one star share of at least 150
        // pixels, and the second is 10 pixels wide.
        if (!viewModel.IsToolboxDocked) {
          Col1.MinWidth=0;
          Col1.Width=new GridLength(0,GridUnitType.Star);
          Col2.Width=new GridLength(0,GridUnitType.Pixel);
          return;
        }

        Col1.MinWidth=150;
        Col1.Width=new GridLength(1,GridUnitType.Star);
        Col2.Width=new GridLength(10,GridUnitType.Pixel);
      }

      void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
        // Only a change to the one property name from the string table triggers a relayout, using
        // the same width rules as OnReady.
        if (e.PropertyName == Resources2.StringTable.Nx1nXtn1ZX(23460)) {
          EditorViewModel viewModel = DataContext as EditorViewModel;
          if (viewModel==null) {
            return;
          }

          if (!viewModel.IsToolboxDocked) {
            Col1.MinWidth=0;
            Col1.Width=new GridLength(0,GridUnitType.Star);
            Col2.Width=new GridLength(0,GridUnitType.Pixel);
            return;
          }

          Col1.MinWidth=150;
          Col1.Width=new GridLength(1,GridUnitType.Star);
          Col2.Width=new GridLength(10,GridUnitType.Pixel);
        }
      }
    }
}
