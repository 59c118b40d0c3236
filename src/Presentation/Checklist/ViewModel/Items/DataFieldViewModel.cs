/*
 * Wraps a DataFieldElement for the checklist view and forwards each property to it. It raises
 * change notifications, and when Data or NoRestraint change it asks the checklist to recompute its
 * status.
 */
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Element;
using LorraVo.Presentation.Screen.Viewer.ViewModel;

namespace LorraVo.Presentation.Checklist.ViewModel.Items {
  public class DataFieldViewModel : BaseElementViewModel {
    private readonly DataFieldElement baseElement;

    public DataFieldViewModel(BaseElement baseElement, ViewerViewModel viewerViewModel) : base(baseElement,
      viewerViewModel) {
      // The cast throws InvalidCastException if the element is not a DataFieldElement.
      this.baseElement = (DataFieldElement) baseElement;
    }

    public override void ElementReset(bool updateStatus = true) {
      this.baseElement.Reset();
      // Raised so bindings reread the value Reset left behind.
      this.RaisePropertyChanged("Data");
      // Passing false skips the checklist status recomputation.
      if (updateStatus) {
        this.ViewerViewModel.ChecklistViewModel.UpdateStatus();
      }
    }

    public string DefaultValue {
      get {
        return this.baseElement.DefaultValue;
      }

      set {
        this.baseElement.DefaultValue = value;
        // Going through the Data setter also updates the checklist status and raises "Data".
        this.Data = value;
        this.RaisePropertyChanged("DefaultValue");
      }
    }

    public bool NoRestraint {
      get {
        return this.baseElement.NoRestraint;
      }

      set {
        this.baseElement.NoRestraint = value;
        this.ViewerViewModel.ChecklistViewModel.UpdateStatus();
        this.RaisePropertyChanged("NoRestraint");
      }
    }

    public string Data {
      get {
        return this.baseElement.Data;
      }

      set {
        this.baseElement.Data = value;
        this.ViewerViewModel.ChecklistViewModel.UpdateStatus();
        this.RaisePropertyChanged("Data");
      }
    }
  }
}
