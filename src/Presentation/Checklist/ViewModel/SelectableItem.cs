/*
 * Base for checklist entries that a view can select and briefly highlight. Subclasses supply the
 * title, and both flags raise change notifications through the inherited RaisePropertyChanged.
 */
using System.Collections;
using System.Collections.Generic;

namespace LorraVo.Presentation.Checklist.ViewModel
{
    public abstract class SelectableItem : Calsafen.RaySuite.Common.Practises.Mvvm.NotifyPropertyChangedImpl  
    {
        public abstract string Title { get; set; }
        /// <summary>
        /// Builds a new seven-string list on each read, so callers never share one stored
        /// collection.
        /// </summary>
        public IEnumerable DescriptionElements
        {
            get
            {
                return new List<string>() 
                { 
                    "MandatoryRule",
                    "IsFulfilled",
                    "BindedParameters",
                    "ValidValue",
                    "InvalidValue",
                    "FilteredVirtualMachines",
                    "UnreadableString"
                };
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                // Notifies on every assignment, even when the value is unchanged.
                RaisePropertyChanged("IsSelected");
            }
        }

        public void Highlight()
        {
            // Setting and then clearing the flag sends two notifications, true then false, and the
            // item ends unhighlighted.
            IsHighlighted = true;
            IsHighlighted = false;
        }

        public bool IsHighlighted
        {
            get
            {
                return _isHighlighted;
            }
            // Only this class and its subclasses can set it; other code calls Highlight.
            protected set
            {
                _isHighlighted = value;
                RaisePropertyChanged("IsHighlighted");
            }
        }


        public override string ToString()
        {
            return Title;
        }

        protected SelectableItem()
        {
        }

        private bool _isSelected = false;
        private bool _isHighlighted = false;
    }
}
