using System.Runtime.CompilerServices;

using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Element;
using LorraVo.Presentation.Screen.Viewer.ViewModel;

namespace LorraVo.Presentation.Checklist.ViewModel.Items {
  public class DataFieldViewModel : BaseElementViewModel {
    private readonly DataFieldElement baseElement;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DataFieldViewModel(BaseElement baseElement, ViewerViewModel viewerViewModel) : base(baseElement,
      viewerViewModel) {
      this.baseElement = (DataFieldElement) baseElement;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void ElementReset(bool updateStatus = true) {
      this.baseElement.Reset();
      this.RaisePropertyChanged("Data");
      if (updateStatus) {
        this.ViewerViewModel.ChecklistViewModel.UpdateStatus();
      }
    }

    public string DefaultValue {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return this.baseElement.DefaultValue;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      set {
        this.baseElement.DefaultValue = value;
        // Going through the Data setter makes a new default also replace the current entry and
        // recompute the checklist status.
        this.Data = value;
        this.RaisePropertyChanged("DefaultValue");
      }
    }

    public bool NoRestraint {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return this.baseElement.NoRestraint;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      set {
        this.baseElement.NoRestraint = value;
        // The checklist status is recomputed on every change of this flag.
        this.ViewerViewModel.ChecklistViewModel.UpdateStatus();
        this.RaisePropertyChanged("NoRestraint");
      }
    }

    public string Data {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return this.baseElement.Data;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      set {
        this.baseElement.Data = value;
        // Every write, even one with an unchanged value, recomputes the whole checklist status.
        this.ViewerViewModel.ChecklistViewModel.UpdateStatus();
        this.RaisePropertyChanged("Data");
      }
    }
  }
}
