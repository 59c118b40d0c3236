/*
 * Builds the editor's view of the condition attached to either one element or one group, with one
 * ClauseViewModel per clause in Clauses. It listens to Clauses and to every clause's Literals
 * collection. A clause whose last literal is removed is dropped, and each change makes the parent
 * raise ConditionCounter. Clauses_CollectionChanged moves the literal subscriptions along as
 * clauses come and go. When the model has no condition, Clauses stays null and no handlers are
 * attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using LorraVo.Data.Definition;
using Calsafen.RaySuite.Common.PresentationFramework;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using log4net;
using LorraVo.Presentation.Checklist.ViewModel;
using LorraVo.Presentation.Checklist.ViewModel.Items;

namespace LorraVo.Presentation.Screen.Editor.ViewModel
{
    public class ConditionViewModel : RayViewModel
    {
        /// <summary>
        /// Holds either a BaseElementViewModel or a GroupViewModel. The handlers test its runtime
        /// type to decide whose ConditionCounter to raise.
        /// </summary>
        private readonly object mParent;
        private Group mGroup;
        private BaseElement mElement;
        private ObservableCollection<ClauseViewModel> mClauses;

        public ConditionViewModel(BaseElementViewModel baseElementViewModel)
        {
            mParent = baseElementViewModel;
            BaseElement = baseElementViewModel.BaseElement;
            if (BaseElement.Condition != null)
            {
                Clauses = new ObservableCollection<ClauseViewModel>();
                //Ersetzen in Clauses die ConjunktiveClause durch ConjunctiveClauseViewModel
                foreach (var clause in BaseElement.Condition)
                {
                    this.Clauses.Add(new ClauseViewModel(clause, baseElementViewModel));
                }
                // The collection handler is attached only after the initial fill, so those adds
                // don't reach it. The loop below therefore subscribes the existing clauses'
                // literals by hand.
                Clauses.CollectionChanged += Clauses_CollectionChanged;
                foreach (var clause in Clauses)
                {
                    clause.Literals.CollectionChanged += Literals_CollectionChanged;
                }
            }
        }

        private void Literals_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // OldItems is set for Remove and Replace, and also for Move. In those cases only the
            // clauses that lost those literals are checked. For example, a clause holding just
            // literal a loses a, its Count becomes 0, and the clause is removed.
            if (e.OldItems != null)
            {
                foreach (var literal in e.OldItems.OfType<LiteralViewModel>())
                {
                    ClauseViewModel clause = literal.ParentClause;
                    if (clause.Literals.Count == 0)
                    {
                        // Removing the clause raises Clauses_CollectionChanged, which detaches
                        // this handler from that clause's Literals.
                        this.Clauses.Remove(clause);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Reset carries no OldItems, so every clause is checked. ToArray copies the list
                // first, because removing from Clauses while enumerating it directly would throw
                // InvalidOperationException.
                foreach (var clause in this.Clauses.ToArray())
                {
                    if (!clause.Literals.Any())
                    {
                        this.Clauses.Remove(clause);
                    }
                }
            }

            // The parent is notified on every literal change, additions included, not only when a
            // clause was dropped.
            BaseElementViewModel bElement = mParent as BaseElementViewModel;
            if (bElement != null)
                bElement.RaisePropertyChanged("ConditionCounter");
            else
            {
                GroupViewModel groupViewModel = mParent as GroupViewModel;
                if (groupViewModel != null)
                {
                    groupViewModel.RaisePropertyChanged("ConditionCounter");
                }
            }
        }
        
        /// <summary>
        /// Keeps the literal subscriptions matched to the clauses currently in Clauses, so removed
        /// clauses no longer call back and added ones do.
        /// </summary>
        private void Clauses_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var clause in e.OldItems.OfType<ClauseViewModel>())
                {
                    clause.Literals.CollectionChanged -= Literals_CollectionChanged;
                }
            }

            if (e.NewItems != null)
            {
                foreach (var clause in e.NewItems.OfType<ClauseViewModel>())
                {
                    clause.Literals.CollectionChanged += Literals_CollectionChanged;
                }
            }

            // Adding or removing a clause changes the literal total, so the parent's
            // ConditionCounter is raised here too.
            BaseElementViewModel bElement = mParent as BaseElementViewModel;
            if (bElement != null)
                bElement.RaisePropertyChanged("ConditionCounter");
            else
            {
                GroupViewModel groupViewModel = mParent as GroupViewModel;
                if (groupViewModel != null)
                {
                    groupViewModel.RaisePropertyChanged("ConditionCounter");
                }
            }
        }

        /// <summary>
        /// Mirrors the element constructor for a group's condition. The clauses get the group as
        /// their parent, so they reach the checklist through it.
        /// </summary>
        public ConditionViewModel(GroupViewModel groupViewModel)
        {
            mParent = groupViewModel;
            Group = groupViewModel.Group;
            if (Group.Condition != null)
            {
                Clauses = new ObservableCollection<ClauseViewModel>();
                //Ersetzen in Clauses die ConjunktiveClause durch ConjunctiveClauseViewModel
                foreach (var clause in Group.Condition)
                {
                    this.Clauses.Add(new ClauseViewModel(clause, groupViewModel));
                }
                Clauses.CollectionChanged += Clauses_CollectionChanged;
                foreach (var clause in Clauses)
                {
                    clause.Literals.CollectionChanged += Literals_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Counts literals across all clauses, not clauses. For example, clauses with 2 and 3
        /// literals give 5.
        /// </summary>
        public int ConditionCounter
        {
            get { return this.Clauses.Sum((clause) => clause.Literals.Count); }
        }

        public Group Group
        {
            get { return this.mGroup; }
            private set { this.mGroup = value; }
        }

        public BaseElement BaseElement
        {
            get { return this.mElement; }
            private set { this.mElement = value; }
        }

        public ObservableCollection<ClauseViewModel> Clauses
        {
            get { return this.mClauses; }
            private set { this.mClauses = value; }
        }
    }
}
