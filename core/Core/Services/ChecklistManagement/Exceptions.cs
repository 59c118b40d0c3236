using System;
using System.Collections.Generic;

namespace LorraVo.Core.Services.ChecklistManagement
{
    /// <summary>
    /// An error whose message box shows <see cref="Details"/> under the message.
    /// </summary>
    public class ExceptionWithDetails : Exception
    {
        public ExceptionWithDetails(string message, Exception innerException = null) : base(message, innerException)
        {
        }

        public string Details { get; private set; }

        /// <summary>
        /// Sets the details, one line per entry.
        /// </summary>
        public void SetDetails(List<string> details)
        {
            this.Details = details == null ? null : string.Join(Environment.NewLine, details);
        }
    }

    /// <summary>
    /// A checklist file could not be opened.
    /// </summary>
    public class ChecklistLoadException : ExceptionWithDetails
    {
        public ChecklistLoadException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A checklist file could not be written.
    /// </summary>
    public class ChecklistSaveException : ExceptionWithDetails
    {
        public ChecklistSaveException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
