/*
 * Formats an exception as multi-line text for display. The message, help link, source and failing
 * method come from the innermost exception in the chain. The stack trace, when requested, comes
 * from the exception that was passed in. Each label is a localized resource string.
 */
using System;
using System.Text;
using LocalizationHelper = Calsafen.RaySuite.Common.Localization.Localization.LocalizationHelper;

namespace LorraVo.Services.Dialogs
{
    public static class ExceptionToStringConverter
    {
        internal static string ToDetailedString(this Exception exception, bool showStackTrack = true)
        {
            var builder = new StringBuilder();
            string messageString = null;

            // Walks the InnerException chain and stops on the last link, so currentException ends
            // as the innermost exception. For A wrapping B wrapping C, the message line is C's.
            Exception currentException = exception;
            while (currentException != null)
            {
                messageString = currentException.Message;
                if (currentException.InnerException == null)
                    break;
                currentException = currentException.InnerException;
            }

            builder.AppendLine(messageString);

            if (currentException != null && currentException.HelpLink != null)
            {
                builder.AppendLine(LocalizationHelper.GetResource("LID_Text_Help") + currentException.HelpLink);
            }

            if (currentException != null && currentException.Source != null)
            {
                builder.AppendLine();
                builder.AppendLine(LocalizationHelper.GetResource("LID_Text_Source") + currentException.Source);
            }

            if (currentException != null && currentException.TargetSite != null)
            {
                builder.AppendLine();
                builder.AppendLine(LocalizationHelper.GetResource("LID_Text_CausedBy") + currentException.TargetSite.Name);
            }

            // The stack trace comes from the outer exception, not the innermost one. For A
            // wrapping C, it shows where A was thrown, after the details taken from C.
            if (showStackTrack && exception.StackTrace != null)
            {
                builder.AppendLine("");
                builder.AppendLine(LocalizationHelper.GetResource("LID_Text_ErrorTechnicalDescription"));
                builder.AppendLine(exception.StackTrace);
            }

            return builder.ToString();
        }
    }
}
