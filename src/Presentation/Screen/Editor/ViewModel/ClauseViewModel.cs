/*
 * Wraps one conjunctive clause of a condition for the editor and turns each of its literals into a
 * LiteralViewModel that is handed this clause as its parent. A clause belongs either to an element
 * view model or to a group view model. The constructor used decides which parent is set, and the
 * other stays null. The checklist view model is reached through whichever parent is present.
 * RefreshChecklistState uses it to recompute checklist status and the visibility of the owning
 * element.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using log4net;
using LorraVo.Data.Definition.Condition;
using Calsafen.RaySuite.Common.PresentationFramework;
using LorraVo.Presentation.Checklist.ViewModel.Items;
using LorraVo.Presentation.Checklist.ViewModel;
using Calsafen.RaySuite.Common.Localization.Localization;
using LorraVo.Presentation.Checklist;

namespace LorraVo.Presentation.Screen.Editor.ViewModel
{
    public class ClauseViewModel : RayViewModel
    {
        //logmanager
        private static readonly ILog mLogger = LogManager.GetLogger(typeof(ClauseViewModel));

        //membervariables
        private readonly ConjunctiveClause mClause;
        private ObservableCollection<LiteralViewModel> mLiterals;
        private BaseElementViewModel mBaseElementViewModel;
        private GroupViewModel mGroupViewModel;

        /// <summary>
        /// Literals are wrapped in the clause's own enumeration order. Only the element parent is
        /// set, so ChecklistViewModel is resolved through baseElementViewModel.
        /// </summary>
        public ClauseViewModel(ConjunctiveClause clause, BaseElementViewModel baseElementViewModel)
        {
            BaseElementViewModel = baseElementViewModel;
            this.mClause = clause;
            Literals = new ObservableCollection<LiteralViewModel>();
            foreach (ConditionLiteral literal in clause)
            {
                this.Literals.Add(new LiteralViewModel(this, literal));
            }
            this.RaisePropertyChanged("Literals");
        }

        /// <summary>
        /// Same as the element constructor, but only the group parent is set, so ChecklistViewModel
        /// is resolved through the group's GetChecklistViewModel.
        /// </summary>
        public ClauseViewModel(ConjunctiveClause clause, GroupViewModel groupViewModel)
        {
            GroupViewModel = groupViewModel;
            this.mClause = clause;
            Literals = new ObservableCollection<LiteralViewModel>();
            foreach (ConditionLiteral literal in clause)
            {
                this.Literals.Add(new LiteralViewModel(this, literal));
            }
            this.RaisePropertyChanged("Literals");
        }

        public ObservableCollection<LiteralViewModel> Literals
        {
            get { return this.mLiterals; }
            private set { this.mLiterals = value; }
        }

        public ConjunctiveClause Clause
        {
            get { return this.mClause; }
        }

        public BaseElementViewModel BaseElementViewModel
        {
            get { return this.mBaseElementViewModel; }
            private set { this.mBaseElementViewModel = value; }
        }

        public GroupViewModel GroupViewModel
        {
            get { return this.mGroupViewModel; }
            private set { this.mGroupViewModel = value; }
        }

        /// <summary>
        /// Status is updated before visibility. If neither parent is set, the ChecklistViewModel
        /// getter throws at the first step.
        /// </summary>
        internal void RefreshChecklistState()
        {
            ChecklistViewModel.UpdateStatus();
            // With a group parent, the group's first item stands in for the element whose
            // visibility is updated. First throws if the group has no items.
            var element = BaseElementViewModel ?? this.GroupViewModel.Items.First();
            ChecklistViewModel.UpdateVisbility(element.BaseElement);
        }

        public ChecklistViewModel ChecklistViewModel
        {
            get
            {
                // The element parent takes precedence when both are non-null.
                if (BaseElementViewModel != null)
                    return this.BaseElementViewModel.ChecklistViewModel;
                else if (GroupViewModel != null)
                    return this.GroupViewModel.GetChecklistViewModel();
                else
                {
                    // With no parent at all, a localized error is built, logged and then thrown,
                    // so callers of the getter see the same exception that was logged.
                    Exception ex =
                        new Exception(
                            LocalizationHelper.GetLocalizedString("LorraVo.Strings.EditorStrings",
                                "clauseNoParentErrorText"));
                    mLogger.Error(ex);
                    throw ex;
                }
            }
        }
    }
}
