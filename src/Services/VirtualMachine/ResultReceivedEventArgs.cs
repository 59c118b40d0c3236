/*
 * Event data for a received result: a list of element results plus an optional error message.
 */
using System;
using System.Collections.Generic;
using LorraVo.Data.VirtualMachine;

namespace LorraVo.Services.VirtualMachine {
    public class ResultReceivedEventArgs : EventArgs {
        #region Fields (2) 

        private List<ElementResult> _checklistValues;
        private String _errorMessage;

        #endregion Fields 

        #region Properties (3) 

        public List<ElementResult> ChecklistValues {
            get { return _checklistValues; }
            set { _checklistValues = value; }
        }

        public String ErrorMessage {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        /// <summary>
        /// True only when ErrorMessage is neither null nor empty, so a null or empty message means
        /// no error whatever ChecklistValues holds.
        /// </summary>
        public Boolean HasErrors {
            get { return !String.IsNullOrEmpty(_errorMessage); }
        }

        #endregion Properties 
    }
}
