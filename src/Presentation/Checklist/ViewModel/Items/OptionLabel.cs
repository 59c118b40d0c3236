/*
 * Presents one option of a multi-option element as an editable label. Renaming an option changes
 * the element's option list and rebuilds the labels. It also keeps the selection and rewrites
 * condition literals on every element and group that name the old option. If the option was the
 * default, the default moves to the new name. Setting IsDefault makes the option the default and
 * also selects it, unless the element's function has already started.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Calsafen.RaySuite.Common.Practises.Mvvm;

using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Condition;
using LorraVo.Data.Definition.Element;

namespace LorraVo.Presentation.Checklist.ViewModel.Items {
  public class OptionLabel : NotifyPropertyChangedImpl {
    private readonly MultiOptionElement baseElement;
    private readonly MultiOptionViewModel multiOption;
    private string label;

    public OptionLabel(MultiOptionViewModel multiOption, string label) {
      if (multiOption == null) {
        // The exception's parameter name is the type name as written.
        throw new ArgumentNullException("MultiOptionViewModel");
      }

      this.multiOption = multiOption;
      this.baseElement = (MultiOptionElement) multiOption.BaseElement;
      this.label = label;
    }

    public MultiOptionElement GetParent() {
      return this.baseElement;
    }

    public string DisplayName {
      get {
        return this.label;
      }

      set {
        // A name another option already has is refused.
        if (this.label == value || !this.IsValid(value)) {
          return;
        }

        // If the old name is not in the list, the list is left unchanged, but the later steps
        // still run.
        int index = this.baseElement.Options.FindIndex(c => c.Equals(this.label));
        if (index >= 0) {
          this.baseElement.Options[index] = value;
        }

        this.multiOption.BuildLabels();

        // A selected option stays selected under its new name.
        if (this.multiOption.SelectedOption == this.label) {
          this.multiOption.SelectedOption = value;
        }

        // UpdateReferences
        List<ConditionTerm> allConditions = this.baseElement.Checklist.AllElements
          .Where(x => x.HasCondition).Select(x => x.Condition).ToList();
        allConditions.AddRange(this.baseElement.Checklist.Groups.Where(x => x.HasCondition).Select(x => x.Condition));
        // For example, renaming "Yes" to "Ja" rewrites each literal on this element that tests
        // "Yes" to test "Ja".
        foreach (ConditionTerm conditionTerm in allConditions) {
          foreach (ConditionLiteral literal in
            conditionTerm.AllLiterals.Where(c => c.ElementId == this.baseElement.ElementId && c.Option == this.label)) {
            literal.Option = value;
          }
        }

        // This check must come before the label changes, because IsDefault compares against
        // DisplayName, which still returns the old name here.
        if (this.IsDefault) {
          this.SetDefault(value);
        }

        // The label is updated last so every earlier step can still match the old name.
        this.label = value;
        this.RaisePropertyChanged("DisplayName");
      }
    }

    public bool IsDefault {
      get {
        return this.baseElement.DefaultValue == this.DisplayName;
      }

      set {
        // Setting false does nothing, so the default stays where it is.
        if (!value) {
          return;
        }

        this.SetDefault(this.label);
        this.RaisePropertyChanged("IsDefault");
      }
    }

    private void SetDefault(string c) {
      this.baseElement.DefaultValue = c;
      // This amounts to: select the option when there is no function, or when the function has not
      // started yet.
      if (this.multiOption.BaseElement.Function == null ||
          (this.multiOption.BaseElement.Function != null && !this.multiOption.BaseElement.Function.AlreadyStarted)) {
        this.multiOption.SelectedOption = c;
      }
    }

    public bool IsValid(string label) {
      // Contains uses exact, case-sensitive string equality, so "yes" is valid beside "Yes".
      return !this.baseElement.Options.Contains(label);
    }
  }
}
