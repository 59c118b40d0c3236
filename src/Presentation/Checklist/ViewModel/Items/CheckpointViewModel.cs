/*
 * Exposes one checkpoint element's fields as bindable properties for a checklist view. Each setter
 * writes through to the element, returns early when the value is unchanged, and asks the checklist
 * view model to recompute its status; setting the selection or the switch also calls
 * UpdateVisbility. DontEvaluate and AllowException exclude each other: setting either to true
 * clears the other, and clearing AllowException also clears IsException. The guards on equal
 * values keep these cross-calls from looping.
 */
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Element;
using LorraVo.Presentation.Screen.Viewer.ViewModel;

namespace LorraVo.Presentation.Checklist.ViewModel.Items
{
    public class CheckpointViewModel : BaseElementViewModel
    {
        readonly CheckpointElement _checkpointElement;
        public CheckpointViewModel(BaseElement baseElement, ViewerViewModel viewerViewModel)
            : base(baseElement, viewerViewModel)
        {
            // A base element of any other type makes this cast throw, so each instance always
            // works on a CheckpointElement.
            _checkpointElement = (CheckpointElement)baseElement;
        }

        /// <summary>
        /// Read-only here; only the setters and the reset raise its change notification.
        /// </summary>
        public CheckpointState CheckpointState {
            get { return _checkpointElement.Status; }
        }

        /// <summary>
        /// Nullable, so the selection has a third, unset state; the equality check also treats null
        /// as a value.
        /// </summary>
        public bool? SelectedProperty
        {
            get
            {
                return _checkpointElement.Selection;
            }
            set
            {
                if (_checkpointElement.Selection == value)
                    return;

                _checkpointElement.Selection = value;
                // The status is recomputed before visibility and notifications, so views
                // re-reading the dependent properties see the updated element.
                ViewerViewModel.ChecklistViewModel.UpdateStatus();
                ViewerViewModel.ChecklistViewModel.UpdateVisbility(BaseElement);
                // The dependent properties are notified so bound views re-read them from the
                // element after the update.
                RaisePropertyChanged(() => SelectedProperty);
                RaisePropertyChanged(() => ExceptReason);
                RaisePropertyChanged(() => IsException);
                RaisePropertyChanged(() => FailureComment);
                RaisePropertyChanged(() => CheckpointState);
            }
        }

        public string ExceptReason
        {
            get { return _checkpointElement.ExceptionReason; }
            set
            {
                if (value == _checkpointElement.ExceptionReason)
                    return;
                _checkpointElement.ExceptionReason = value;
                ViewerViewModel.ChecklistViewModel.UpdateStatus();
                RaisePropertyChanged(() => ExceptReason);
            }
        }

        public string FailureComment
        {
            get { return _checkpointElement.FailureComment; }
            set
            {
                if (value == _checkpointElement.FailureComment)
                    return;
                _checkpointElement.FailureComment = value;
                ViewerViewModel.ChecklistViewModel.UpdateStatus();
                RaisePropertyChanged(() => FailureComment);
            }
        }

        /// <summary>
        /// With updateStatus false the status recomputation is left to the caller, but visibility
        /// is still updated and the bound properties are re-notified.
        /// </summary>
        public override void ElementReset(bool updateStatus = true)
        {
            _checkpointElement.Reset();
            if (updateStatus)
                ViewerViewModel.ChecklistViewModel.UpdateStatus();
            ViewerViewModel.ChecklistViewModel.UpdateVisbility(BaseElement);
            RaisePropertyChanged(() => SelectedProperty);
            RaisePropertyChanged(() => IsException);
            RaisePropertyChanged(() => ExceptReason);
            RaisePropertyChanged(() => FailureComment);
            RaisePropertyChanged(() => CheckpointState);
        }

        public bool DontEvaluate
        {
            get { return _checkpointElement.DontEvaluate; }
            set
            {
                if (_checkpointElement.DontEvaluate == value)
                    return;

                // Trace with AllowException true: setting this true first runs AllowException =
                // false, which also clears IsException, and only then stores DontEvaluate.
                if (value)
                    AllowException = false;

                _checkpointElement.DontEvaluate = value;
                ViewerViewModel.ChecklistViewModel.UpdateStatus();
                RaisePropertyChanged(() => DontEvaluate);
            }

        }

        public bool AllowException
        {
            get 
            { 
                return _checkpointElement.AllowException;
            }
            set
            {
                if (_checkpointElement.AllowException == value)
                    return;

                // Passing false to DontEvaluate cannot call back into this setter, because
                // DontEvaluate only sets AllowException when it receives true.
                if (value)
                    DontEvaluate = false;

                _checkpointElement.AllowException = value;

                // Without allowed exceptions a checkpoint cannot stay marked as an exception;
                // IsException's setter then recomputes the status.
                if (!value)
                    IsException = false;

                // This setter calls UpdateStatus only indirectly, through the DontEvaluate or
                // IsException setters when those values change.
                RaisePropertyChanged(() => AllowException);
            }
        }

        public bool SwitchValue
        {
            get
            {
                return _checkpointElement.SwitchValue;
            }
            set
            {
                if (_checkpointElement.SwitchValue == value)
                    return;

                _checkpointElement.SwitchValue = value;
                // Unlike the other setters, its own notification is raised before the status and
                // visibility updates.
                RaisePropertyChanged(()=>SwitchValue);
                ViewerViewModel.ChecklistViewModel.UpdateStatus();
                ViewerViewModel.ChecklistViewModel.UpdateVisbility(BaseElement);
                RaisePropertyChanged(() => ExceptReason);
                RaisePropertyChanged(() => IsException);
                RaisePropertyChanged(() => FailureComment);
                RaisePropertyChanged(() => CheckpointState);
            }
        }

        public bool IsException
        {
            get
            { 
                return _checkpointElement.IsException;
            }
            set
            {
                if(_checkpointElement.IsException==value)
                    return;

                _checkpointElement.IsException = value;
                ViewerViewModel.ChecklistViewModel.UpdateStatus();
                RaisePropertyChanged(() => IsException);
                // CheckpointState is notified too, since it is read straight from the element's
                // status.
                RaisePropertyChanged(() => CheckpointState);
            }
        }
    }
}
