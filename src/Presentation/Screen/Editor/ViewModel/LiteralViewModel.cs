/*
 * Wraps one condition literal for editing: it resolves the checklist option element the literal
 * refers to, offers that element's choices plus an "is / is not" pair, and writes edits straight
 * back into the literal. Every edit of the option or the negation asks the parent clause to
 * refresh checklist state. Removal deletes the literal from the stored condition through the
 * checklist service, drops this view model from the clause's list and notifies the owning element
 * or group.
 */
using Calsafen.RaySuite.Common.Localization.Localization;
using Calsafen.RaySuite.Common.Practises.Mvvm;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Data;
using LorraVo.Data.Definition.Condition;
using LorraVo.Data.Definition.Element;
using LorraVo.Presentation.Checklist.ViewModel.Items;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace LorraVo.Presentation.Screen.Editor.ViewModel
{
    public class LiteralViewModel : NotifyPropertyChangedImpl
    {
        private readonly IChecklistService _checklistService;
        /// <summary>
        /// The owning clause, used to refresh checklist state after edits and to reach the element
        /// or group the condition belongs to on removal.
        /// </summary>
        private readonly ClauseViewModel _clause;
        /// <summary>
        /// Null when no option element in the current checklist has the literal's ElementId, or
        /// when the match is neither a multi-option nor a checkpoint element.
        /// </summary>
        private readonly IOptionElement _element;

        private ConditionLiteral _literal;
        private List<String> _options;
        private List<String> _negateOptions;
        private ICommand _remove;

        public ConditionLiteral Literal
        {
            get { return _literal; }
            private set { _literal = value; }
        }

        public List<String> Options
        {
            get { return _options; }
            private set { _options = value; }
        }

        public List<String> NegateOptions
        {
            get { return _negateOptions; }
            private set { _negateOptions = value; }
        }

        public LiteralViewModel(ClauseViewModel parentClause, ConditionLiteral literal)
        {
            _checklistService = ChecklistService.Instance;

            _clause = parentClause;

            Literal = literal;

            // The lookup runs once, against whichever checklist is current at construction, so the
            // view model does not follow later checklist switches.
            var checklist = _checklistService.CurrentChecklist;
            _element = checklist.AllElements
                .OfType<IOptionElement>()
                .FirstOrDefault(x => x.ElementId == literal.ElementId);


            // A multi-option element exposes its own option list; a checkpoint instead gets a
            // localized "ok / failed" pair. For any other case Options stays null.
            if (_element as MultiOptionElement != null)
            {
                Options = _element.Options;
            }

            if (_element as CheckpointElement != null)
            {
                Options = new List<string>
                {
                    LocalizationHelper.GetLocalizedString(Properties.Resources.QC, Properties.Resources.QCOk), 
                    LocalizationHelper.GetLocalizedString(Properties.Resources.QC, Properties.Resources.QCFailed)
                };
            }

            // Index 0 means "is" and index 1 means "is not"; Negate itself is a Boolean, so this
            // list is only what the view shows.
            NegateOptions = new List<string>
            {
                LocalizationHelper.GetLocalizedString(Properties.Resources.QC, Properties.Resources.QCIs),
                LocalizationHelper.GetLocalizedString(Properties.Resources.QC, Properties.Resources.QCIsNot)
            };
        }

        public string SelectedOption
        {
            get
            {
                // With no resolved element, the getter throws instead of returning a value.
                if (_element as MultiOptionElement != null)
                    return Literal.Option;

                if (_element as CheckpointElement != null)
                {
                    // Only the stored value "Ok" maps to the first localized label; any other
                    // stored value, including null, shows as failed.
                    return (Literal.Option == "Ok") ? Options[0] : Options[1];
                }

                throw new NotSupportedException(LocalizationHelper.GetLocalizedString(Properties.Resources.QC, Properties.Resources.QCElementTypeNotFound));
            }

            set
            {
                if (_element as MultiOptionElement != null)
                    Literal.Option = value;

                if (_element as CheckpointElement != null)
                {
                    // The inverse of the getter: the first label is stored as "Ok" and any other
                    // text as "NotOk".
                    Literal.Option = (value == Options[0]) ? "Ok" : "NotOk";
                }
                // The notification and the refresh run even when no element was resolved and the
                // literal was left unchanged.
                RaisePropertyChanged(Properties.Resources.SelectedOption);
                this.ParentClause.RefreshChecklistState();
            }
        }

        public Boolean Negate
        {
            get { return Literal.Negate; }
            set
            {
                Literal.Negate = value;
                this.ParentClause.RefreshChecklistState();
            }
        }

        public ClauseViewModel ParentClause
        {
            get { return _clause; }
        }

        public ICommand Remove
        {
            // Created on first access and then reused, so bindings always see the same command
            // instance.
            get { return _remove ?? (_remove = new RelayCommand(RemoveLiteral)); }
        }

        /// <summary>
        /// The parameter is ignored. An element owner takes precedence over a group owner; if the
        /// clause has neither, nothing is removed.
        /// </summary>
        private void RemoveLiteral(object param)
        {
            if (ParentClause.BaseElementViewModel != null)
            {
                _checklistService.RemoveLiteralFromCondition(
                    ParentClause.BaseElementViewModel.BaseElement,
                    ParentClause.Clause, this.Literal);

                // The model is changed first, then the clause's literal list, then the owner is
                // notified, so HasCondition is re-read after the literal is gone.
                ParentClause.Literals.Remove(this);
                
                ParentClause.BaseElementViewModel.RaiseConditionChanged();
                ParentClause.BaseElementViewModel.RaisePropertyChanged(nameof(BaseElementViewModel.HasCondition));
            }
            else if (ParentClause.GroupViewModel != null)
            {
                _checklistService.RemoveLiteralFromCondition(
                    ParentClause.GroupViewModel.Group,
                    ParentClause.Clause, this.Literal);

                ParentClause.Literals.Remove(this);
       
                ParentClause.GroupViewModel.RaiseConditionChanged();
                ParentClause.GroupViewModel.RaisePropertyChanged(nameof(LorraVo.Presentation.Checklist.ViewModel.GroupViewModel.HasCondition));
            }
        }
    }
}
