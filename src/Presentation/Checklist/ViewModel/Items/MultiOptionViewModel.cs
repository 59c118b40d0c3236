/*
 * Binds a multiple-choice checklist element to the view and lets the user add and remove its
 * choices. The element's list of option strings is the source; BuildLabels mirrors it as
 * OptionLabel objects in Options, and every edit to the list is followed by a rebuild. The
 * selection is stored as a string in the element, and SelectedOptionLabel is found again by
 * matching DisplayName. Changing the selection asks the checklist view model to update status and
 * visibility. Failures while adding are logged and shown, and failures while removing are shown in
 * a message box.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using log4net;
using Calsafen.RaySuite.Common.Localization.Localization;
using Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation.MessageBox;
using Calsafen.RaySuite.Common.Practises.Mvvm;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Element;
using LorraVo.Presentation.Screen.Viewer.ViewModel;
using LorraVo.Services.Dialogs;

namespace LorraVo.Presentation.Checklist.ViewModel.Items
{
    public class MultiOptionViewModel : BaseElementViewModel
    {
        readonly MultiOptionElement _multiOptionElement;
        private ICommand _addOptionCommand;
        private ICommand _delOptionCommand;
        private ObservableCollection<OptionLabel> _options;
        private static readonly ILog Log = LogManager.GetLogger(typeof (MultiOptionViewModel));

        public MultiOptionViewModel(BaseElement baseElement, ViewerViewModel main) : base(baseElement, main)
        {
            _multiOptionElement = (MultiOptionElement) baseElement;
            // Labels must exist before the loop below, which looks for the stored selection among
            // them.
            BuildLabels();
            foreach (var item in Options)
            {
                if (item.DisplayName == SelectedOption)
                {
                    // Assigning the matching label leaves the element unchanged, because
                    // SelectedOption's setter returns early on an equal value; only the
                    // notification is raised.
                    SelectedOptionLabel = item;
                    break;
                }
            }
        }



        public override void ElementReset(bool updateStatus = true)
        {
            _multiOptionElement.Reset();
            // If no label is named DefaultValue, FirstOrDefault yields null and the selection is
            // cleared, unless there are no labels at all.
            SelectedOptionLabel = Options.FirstOrDefault(c => c.DisplayName == _multiOptionElement.DefaultValue);
            if (updateStatus)
                ViewerViewModel.ChecklistViewModel.UpdateStatus();
            ViewerViewModel.ChecklistViewModel.UpdateVisbility(BaseElement);
            RaisePropertyChanged(() => SelectedOptionLabel);
        }

        /// <summary>
        /// The existing collection is cleared and refilled rather than replaced, so views bound to
        /// Options keep the same instance.
        /// </summary>
        public void BuildLabels()
        {
            if (Options == null)
            {
                Options = new ObservableCollection<OptionLabel>();
            }
            else
            {
                Options.Clear();
            }
            foreach (string opti in _multiOptionElement.Options)
            {
                Options.Add(new OptionLabel(this, opti));
            }
            // A list showing the labels selects the selected one again.
            RaisePropertyChanged(() => SelectedOptionLabel);
        }

        public ICommand AddOptionCommand
        {
            // Built once on first access and cached; adding is always allowed.
            get { return _addOptionCommand ?? (_addOptionCommand = new RelayCommand(AddOption,c=>true)); }
        }

        public ICommand DelOptionCommand
        {
            // Enabled only while RemoveOptionRestriction holds.
            get { return _delOptionCommand ?? (_delOptionCommand = new RelayCommand(RemoveOption, RemoveOptionRestriction)); }
        }

        public ObservableCollection<OptionLabel> Options
        {
            get { return _options; }
            set
            {
                // Assigning the same instance raises no notification.
                if (_options == value)
                    return;

                _options = value;
                RaisePropertyChanged(() => Options);
            }
        }



        /// <summary>
        /// True when a non-empty default is set. Setting true is ignored, while setting false
        /// clears DefaultValue to null.
        /// </summary>
        public bool IsDefaultUsed {
            get { return (!String.IsNullOrEmpty(_multiOptionElement.DefaultValue)); }
            set
            {
                if (value) 
                    return;

                _multiOptionElement.DefaultValue = null;
                RaisePropertyChanged(() => IsDefaultUsed);
            }
        }


        public string SelectedOption
        {
            get { return _multiOptionElement.SelectedOption; }
            set
            {
                // Comparing before writing stops repeated equal assignments, such as the
                // constructor's, from recomputing status.
                if (SelectedOption == value)
                    return;
                _multiOptionElement.SelectedOption = value;
                ViewerViewModel.ChecklistViewModel.UpdateStatus();
                ViewerViewModel.ChecklistViewModel.UpdateVisbility(BaseElement);
                RaisePropertyChanged(() => SelectedOptionLabel);
            }
        }

        public OptionLabel SelectedOptionLabel
        {
            // Returns null when no label carries the stored name, including when nothing is
            // selected.
            get { return Options.FirstOrDefault(c=>c.DisplayName == SelectedOption); }
            set
            {
                // While BuildLabels refills the labels, a list showing them reports its lost
                // selection as null; that changes no answer.
                if (value == null && Options.Count == 0)
                    return;
                // A null label clears the stored selection.
                SelectedOption = (value != null) ? value.DisplayName : null;
                RaisePropertyChanged(()=>SelectedOptionLabel);
            }
        }

        void AddOption(object c)
        {
            try
            {
                string optionName;
                int i = 1;

                // Appends a counter starting at 1 to the localized name until the name is not yet
                // taken: with the first two names taken, the third try uses 3.
                do
                {
                    optionName = LocalizationHelper.GetLocalizedString("LorraVo", "NewOptionName") + (i++);
                }
                while (_multiOptionElement.Options.Contains(optionName));

                _multiOptionElement.Options.Add(optionName);
                // Rebuilding makes the new option appear as a label.
                BuildLabels();

            }
            catch (Exception ex)
            {
                Log.Error(LocalizationHelper.GetLocalizedString("LorraVo", "ErrorOnAddingNewOption"), ex);
                DialogHelper.ShowError(ViewerViewModel.RayScreen.RayApplication.MessageBoxService, LocalizationHelper.GetLocalizedString("LorraVo", "Error"), LocalizationHelper.GetLocalizedString("LorraVo", "ErrorOnAddingNewOption") + " ");
            }
        }

        void RemoveOption(object c)
        {
            try
            {
                // A parameter that is not an OptionLabel makes this cast throw, and the catch
                // block below shows the message.
                var option = (OptionLabel) c;
                _multiOptionElement.Options.Remove(option.DisplayName);
                // A removed selection is cleared (this also recomputes the status).
                if (SelectedOption == option.DisplayName)
                    SelectedOption = null;
                // If the default named the removed option, it is dropped so it cannot point at a
                // missing choice.
                if (!_multiOptionElement.Options.Contains(_multiOptionElement.DefaultValue))
                    IsDefaultUsed = false;
                BuildLabels();
                ViewerViewModel.ChecklistViewModel.UpdateStatus();
            }
            catch (Exception ex)
            {
                MessageBoxTextData messageBoxTextData = new MessageBoxTextData(ex.Message, MessageBoxImage.Hand, MessageBoxButton.OK);
                ViewerViewModel.RayScreen.RayApplication.MessageBoxService.Show(messageBoxTextData);
            }
        }

        /// <summary>
        /// With three labels removal is enabled; after one is removed two remain and the command is
        /// disabled, so removal never leaves fewer than two choices.
        /// </summary>
        private bool RemoveOptionRestriction(object c)
        {
            return Options.Count>2;
        }
    }
}
