/*
 * Routes navigation requests from bindable commands to listeners through one lazily created shared
 * instance. GoToTabCommand casts its parameter to a Tab and raises GoToTab. GoToElementCommand
 * resolves its parameter to a SelectableItem, either directly or by looking up a literal's element
 * id in the checklist view model's element map. It then raises GoToElement on the application
 * dispatcher and highlights the element. The commands are static and always raise through
 * Instance, so listeners must subscribe to that same instance.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Calsafen.RaySuite.Common.Practises.Mvvm;
using LorraVo.Presentation.Checklist.ViewModel;
using LorraVo.Presentation.Checklist.ViewModel.Items;
using LorraVo.Presentation.Screen.Editor.View;
using LorraVo.Presentation.Screen.Editor.ViewModel;

namespace LorraVo.Presentation.Screen.Editor.Helpers
{
    public class GoToTabHelper : NotifyPropertyChangedImpl
    {
        public event EventHandler<GoToTabEventArgs> GoToTab;
        public event EventHandler<GoToElementEventArgs> GoToElement;

        #region Singleton Implementation
        // Singleton Implementation
        // Class is lazy initialized
        private static GoToTabHelper instance;
        public static GoToTabHelper Instance
        {
            // The instance is created on first read and reused afterwards, with no locking around
            // its creation.
            get { return instance ?? (instance = new GoToTabHelper()); }
        }

        private GoToTabHelper()
        {
            
        }
        #endregion

        #region ICommand

        private static ICommand goToTabCommand;
        public static ICommand GoToTabCommand
        {
            get
            {
                // Built once and cached; a parameter of a type other than Tab makes the cast throw
                // when the command executes.
                return goToTabCommand ?? 
                    (goToTabCommand = new RelayCommand(param => GoToTabHelper.Instance.RaiseGoToTab((Tab)param)));
            }
        }

        private static ICommand goToElementCommand;
        public static ICommand GoToElementCommand 
        {
            get 
            { 
                return goToElementCommand ?? 
                    (goToElementCommand = new RelayCommand(param =>
                    {
                        // A SelectableItem parameter is used as is, only a LiteralViewModel is
                        // resolved further, and any other value ends the command without effect.
                        var element = param as SelectableItem;
                        if (element == null)
                        {
                            var literalViewModel = param as LiteralViewModel;
                            if (literalViewModel != null)
                            {
                                // The element id is looked up in the checklist view model reached
                                // through the clause's group, or, when the clause has no group,
                                // through the group of its base element.
                                var clause = literalViewModel.ParentClause;
                                var groupViewModel = clause.GroupViewModel;
                                var baseElementViewModel = clause.BaseElementViewModel;
                                
                                if (groupViewModel != null)
                                {
                                    BaseElementViewModel possibleMatchBaseElementViewModel = null;

                                    // When the id is absent, TryGetValue leaves the out variable
                                    // null, and the check below then turns that into a silent
                                    // return.
                                    groupViewModel.GetChecklistViewModel().AllElementViewModels.TryGetValue(
                                        literalViewModel.Literal.ElementId, out possibleMatchBaseElementViewModel);
                                    element = possibleMatchBaseElementViewModel;
                                }
                                else
                                {
                                    BaseElementViewModel possibleMatchBaseElementViewModel = null;

                                    baseElementViewModel.GroupViewModel.GetChecklistViewModel()
                                        .AllElementViewModels.TryGetValue(
                                        literalViewModel.Literal.ElementId, out possibleMatchBaseElementViewModel);
                                    element = possibleMatchBaseElementViewModel;
                                }
                            }

                            if (element == null)
                            {
                                // Couldn't determine the element we should go to
                                return;
                            }
                        }
                        // Dispatcher.Invoke raises the event synchronously on the UI thread, so
                        // handlers may touch WPF objects, and highlighting happens only after all
                        // handlers have returned.
                        Application.Current.Dispatcher.Invoke(() => GoToTabHelper.Instance.RaiseGoToElement(element));
                        element.Highlight();
                    })); 
            }
        }

        #endregion
        #region Event Helper Methods

        protected virtual void RaiseGoToTab(Tab tab)
        {
            RaiseGoToTab(new GoToTabEventArgs(tab));
        }

        protected virtual void RaiseGoToTab(GoToTabEventArgs e)
        {
            // Copying the delegate to a local before the null check means a handler removed in
            // between cannot cause a call through null.
            var handler = GoToTab;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void RaiseGoToElement(SelectableItem element)
        {
            RaiseGoToElement(new GoToElementEventArgs(element));
        }

        protected virtual void RaiseGoToElement(GoToElementEventArgs e)
        {
            var handler = GoToElement;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        /// <summary>
        /// Carries the element resolved by GoToElementCommand to GoToElement subscribers.
        /// </summary>
        public class GoToElementEventArgs : EventArgs
        {
            public GoToElementEventArgs(SelectableItem element)
            {
                Element = element;
            }

            public SelectableItem Element { get; private set; }
        }

        /// <summary>
        /// Carries the tab requested through GoToTabCommand to GoToTab subscribers.
        /// </summary>
        public class GoToTabEventArgs : EventArgs
        {
            public GoToTabEventArgs(Tab tab)
            {
                Tab = tab;
            }

            public Tab Tab { get; private set; }
        }
    }
}
