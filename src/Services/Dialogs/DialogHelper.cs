using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Windows;
using Calsafen.RaySuite.Common.Core.Services;
using Calsafen.RaySuite.Common.Localization.Localization;
using Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation.MessageBox;
using Calsafen.RaySuite.Common.RayFlow.Exceptions;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Data;
using LorraVo.Data.Definition;

namespace LorraVo.Services.Dialogs
{
    /// <summary>
    /// Helper class for MessageBoxService
    /// </summary>
    public static class DialogHelper
    {
        #region Helper classes for MessageBox data

        /// <summary>
        /// Input dialog to get a string input from the user
        /// </summary>
        public class TextInput : BaseMessageBoxData
        {
            #region Privates

            private string _input;

            #endregion

            #region Constructor

            /// <summary>
            /// Creates an instance of a TextInput for the message box service.
            /// </summary>
            /// <param name="message">message of the input dialog</param>
            /// <param name="input">inital text input</param>
            public TextInput(string message, string input)
                : base(message, MessageBoxImage.Question, MessageBoxButton.OKCancel)
            {
                Input = input;
            }

            #endregion

            #region Public

            /// <summary>
            /// Template for the message box (input)
            /// </summary>
            public override DataTemplate MessageContentTemplate
            {
                // Application.Current must exist. The "as" cast yields null if the resource is not
                // a DataTemplate, and a missing key does the same.
                get { return Application.Current.Resources["MessageBoxTextInputTemplate"] as DataTemplate; }
            }

            /// <summary>
            /// Input from the user
            /// </summary>
            public string Input
            {
                get { return _input; }
                set { _input = value; }
            }

            #endregion
        }

        /// <summary>
        /// Secure password input dialog
        /// </summary>
        public class PasswordInput : BaseMessageBoxData
        {
            #region Privates

            private SecureString _password;

            #endregion

            #region Constructor

            /// <summary>
            /// Creates an instance of a PasswordInput for the message box service
            /// </summary>
            /// <param name="message">Message of the input dialog</param>
            public PasswordInput(string message)
                : base(message, MessageBoxImage.Question, MessageBoxButton.OKCancel)
            {
            }

            #endregion

            #region Public

            /// <summary>
            /// Template for the message box (input)
            /// </summary>
            public override DataTemplate MessageContentTemplate
            {
                // The same rules as the text template apply: Application.Current must exist, and a
                // resource that is not a DataTemplate yields null.
                get { return Application.Current.Resources["MessageBoxPasswordInputTemplate"] as DataTemplate; }
            }

            /// <summary>
            /// secure password of the user
            /// </summary>
            public SecureString Password
            {
                get { return _password; }
                set
                {
                    _password = value;
                    // Raises change notification so that anything bound to Password sees the new
                    // value. Input in TextInput raises none.
                    RaisePropertyChanged("Password");
                }
            }

            #endregion
        }

        #endregion

        #region Public

        /// <summary>
        /// Creates a message box for a exception
        /// </summary>
        /// <param name="messageBoxService">The message box service</param>
        /// <param name="exception">The exception to show</param>
        /// <param name="showExceptionDetails">Force full exception string if no details available</param>
        public static void ShowError(IMessageBoxService messageBoxService, Exception exception, bool showExceptionDetails = false)
        {
            // This is the default title, kept when the exception is none of the specific types
            // below.
            string title = LocalizationHelper.GetLocalizedString(LocalizationResources.Language,
                                                                 LanguageKeys.ErrorTitle);

            // These are separate checks rather than an else-if chain. If an exception matches more
            // than one of the types, the last matching check decides the title. When none match,
            // the generic error title set above is kept.
            if (exception is ChecklistLoadException)
            {
                title = LocalizationHelper.GetLocalizedString(LocalizationResources.Language,
                                                              LanguageKeys.ErrorTitleChecklistLoad);
            }

            if (exception is ChecklistSaveException)
            {
                title = LocalizationHelper.GetLocalizedString(LocalizationResources.Language,
                                                              LanguageKeys.ErrorTitleChecklistSave);
            }

            if (exception is RayFlowConnectionException)
            {
                title = LocalizationHelper.GetLocalizedString(LocalizationResources.Language,
                                                              LanguageKeys.ErrorTitleRayFlowServiceConnect);
            }

            // Null means the box shows no details section.
            string details = null;
            var exceptionWithDetails = exception as ExceptionWithDetails;

            if (exceptionWithDetails != null)
            {
                // An ExceptionWithDetails never gets the forced detail string, even when
                // showExceptionDetails is true. If its Details are null or empty, the box shows no details
                // at all.
                details = !exceptionWithDetails.Details.IsNullOrEmpty()
                    ? exceptionWithDetails.Details
                    : null;
            }
            else
            {
                if (showExceptionDetails)
                {
                    // The full string is built only for exceptions without their own Details and
                    // only when the caller asks for it.
                    details = ExceptionToStringConverter.ToDetailedString(exception, false);
                }
            }

            // The object initializer runs after the constructor, so Buttons and Type here replace
            // the Asterisk/OK values passed in. A null exception throws at exception.Message
            // before anything is shown.
            var messageBoxData = new MessageBoxTextData(exception.Message,
                                                        MessageBoxImage.Asterisk, MessageBoxButton.OK)
            {
                Buttons = MessageBoxButton.OK,
                Title = title,
                Type = MessageBoxImage.Error,
                More = details
            };

            // The result is ignored because the box only has an OK button.
            messageBoxService.Show(messageBoxData);
        }

        /// <summary>
        /// Creates a message box with ok button
        /// </summary>
        /// <param name="messageBoxService">The message box service</param>
        /// <param name="title">Title of the message box</param>
        /// <param name="message">Message of the message box</param>
        public static void ShowError(IMessageBoxService messageBoxService, string title, string message)
        {
            var messageBoxData = new MessageBoxTextData(message,
                                                        MessageBoxImage.Asterisk, MessageBoxButton.OK)
            {
                Buttons = MessageBoxButton.OK,
                Title = title,
                Type = MessageBoxImage.Error,
                More = null
            };

            messageBoxService.Show(messageBoxData);
        }

        /// <summary>
        /// Creates a message box with ok button
        /// </summary>
        /// <param name="messageBoxService">The message box service</param>
        /// <param name="title">Title of the message box</param>
        /// <param name="message">Message of the message box</param>
        public static void ShowWarning(IMessageBoxService messageBoxService, string title, string message)
        {
            var messageBoxData = new MessageBoxTextData(message,
                                                        MessageBoxImage.Asterisk, MessageBoxButton.OK)
            {
                Buttons = MessageBoxButton.OK,
                Title = title,
                Type = MessageBoxImage.Warning,
                More = null
            };

            messageBoxService.Show(messageBoxData);
        }

        /// <summary>
        /// Creates a message box with ok button
        /// </summary>
        /// <param name="messageBoxService">The message box service</param>
        /// <param name="title">Title of the message box</param>
        /// <param name="message">Message of the message box</param>
        public static void ShowInformation(IMessageBoxService messageBoxService, string title, string message)
        {
            var messageBoxData = new MessageBoxTextData(message,
                                                        MessageBoxImage.Asterisk, MessageBoxButton.OK)
            {
                Buttons = MessageBoxButton.OK,
                Title = title,
                Type = MessageBoxImage.Information,
                More = null
            };

            messageBoxService.Show(messageBoxData);
        }

        /// <summary>
        /// Creates a message box with yes and no button
        /// </summary>
        /// <param name="messageBoxService">The message box service</param>
        /// <param name="title">Title of the message box</param>
        /// <param name="message">Message of the message box</param>
        /// <returns>Yes or No result</returns>
        public static MessageBoxResult ShowConfirmation(IMessageBoxService messageBoxService, string title, string message)
        {
            // YesNo replaces the OK passed to the constructor, so the result is Yes or No unless
            // the service reports otherwise.
            var messageBoxData = new MessageBoxTextData(message,
                                                        MessageBoxImage.Asterisk, MessageBoxButton.OK)
            {
                Buttons = MessageBoxButton.YesNo,
                Title = title,
                Type = MessageBoxImage.Information,
                More = null
            };

            return messageBoxService.Show(messageBoxData);
        }

        /// <summary>
        /// Creates a message box with yes and no button which shows a list of validation messages.
        /// </summary>
        /// <param name="messageBoxService">The message box service.</param>
        /// <param name="title">Title of the message box.</param>
        /// <param name="message">Message of the message box.</param>
        /// <param name="validationMessages">List of validation messages.</param>
        /// <returns>Yes or No result.</returns>
        public static MessageBoxResult ShowConfirmationWithValidation(IMessageBoxService messageBoxService, string title, string message, IEnumerable<string> validationMessages)
        {
            // Fails fast before validationMessages is enumerated or any box is built.
            if (messageBoxService == null)
            {
                throw new ArgumentNullException("messageBoxService");
            }

            // Unlike the confirmation above, this one uses the Question image.
            var messageBoxData = new MessageBoxTextData(message,
                                                        MessageBoxImage.Asterisk, MessageBoxButton.OK)
                                 {
                                     Buttons = MessageBoxButton.YesNo,
                                     Title = title,
                                     Type = MessageBoxImage.Question,
                                     More = validationMessages.Aggregate(string.Empty, (current, s) => current + (s + Environment.NewLine + Environment.NewLine))
                                 };

            return messageBoxService.Show(messageBoxData);
        }

        /// <summary>
        /// Creates a warning message box with ok button which shows a list of validation messages.
        /// </summary>
        /// <param name="messageBoxService">The message box service.</param>
        /// <param name="message">Message of the message box.</param>
        /// <param name="validationMessages">List of validation messages.</param>
        public static void ShowValidationWarnings(IMessageBoxService messageBoxService, string message, IEnumerable<string> validationMessages)
        {
            // Fails fast before validationMessages is enumerated.
            if (messageBoxService == null)
            {
                throw new ArgumentNullException("messageBoxService");
            }

            // Only the constructor sets the image and buttons here, and no Title is assigned.
            var messageBoxData = new MessageBoxTextData(message, MessageBoxImage.Warning, MessageBoxButton.OK)
                                 {
                                     More =
                                         validationMessages.Aggregate(string.Empty,
                                                                      (current, s) => current + (s + Environment.NewLine + Environment.NewLine))
                                 };

            messageBoxService.Show(messageBoxData);
        }

        /// <summary>
        /// Creates a message box with yes, no and cancel button for saving the current opened checklist
        /// </summary>
        /// <param name="messageBoxService">The message box service</param>
        /// <param name="message">Message of the message box which is the the check name</param>
        /// <returns>Yes, No or Cancel result</returns>
        public static MessageBoxResult GetSaveType(IMessageBoxService messageBoxService, string message)
        {
            // Yes is captioned as overwrite and No as save as new check. Callers must map Yes and
            // No to those meanings, and Cancel to aborting. Cancel keeps its default caption.
            var messageBoxData = new MessageBoxTextData(message,
                                                        MessageBoxImage.Asterisk, MessageBoxButton.OK)
            {
                Buttons = MessageBoxButton.YesNoCancel,
                Title = LocalizationHelper.GetLocalizedString(LocalizationResources.Language,
                                                               LanguageKeys.CheckinDialogTitle),
                Type = MessageBoxImage.Asterisk,
                YesCaption = LocalizationHelper.GetLocalizedString(LocalizationResources.Language,
                                                                    LanguageKeys.CheckinDialogOverwriteButtonCaption),
                NoCaption = LocalizationHelper.GetLocalizedString(LocalizationResources.Language,
                                                                   LanguageKeys.CheckinDialogSaveAsNewCheckButtonCaption),
                More = null
            };

            // The result is Yes, No or Cancel, as chosen by the user.
            return messageBoxService.Show(messageBoxData);
        }

        /// <summary>
        /// Creates a message box with a text input dialog
        /// </summary>
        /// <param name="messageBoxService">The message box service</param>
        /// <param name="title">Title of the message box</param>
        /// <param name="message">Message of the message box</param>
        /// <param name="input">start input of the dialog</param>
        /// <param name="buttonPredicate">Predicate which is called to determine whether the ok button is enabled or not</param>
        /// <returns>Text input or null</returns>
        public static string GetTextInput(IMessageBoxService messageBoxService, string title, string message, string input, Func<MessageBoxResult, string, bool> buttonPredicate = null)
        {

            var messageBoxData = new TextInput(message, input) { Title = title };
            Predicate<MessageBoxResult> predicate = null;

            if (buttonPredicate != null)
            {
                // The closure captures messageBoxData, not the initial string. The caller's
                // predicate therefore receives whatever Input holds when the button state is
                // evaluated, together with the button being evaluated.
                predicate = boxResult => buttonPredicate(boxResult, messageBoxData.Input);
            }

            // Without a caller predicate, ButtonStatePredicate keeps the value set by the base
            // data class.
            if (predicate != null)
            {
                messageBoxData.ButtonStatePredicate = predicate;
            }

            // Any result other than OK returns null, whether the user cancelled or closed the box.
            // Callers should treat null as "no input". After OK, Input is returned as it stands,
            // which may be empty.
            if (messageBoxService.Show(messageBoxData) != MessageBoxResult.OK)
            {
                return null;
            }

            return messageBoxData.Input;
        }

        /// <summary>
        /// Creates a message box with a password input dialog
        /// </summary>
        /// <param name="messageBoxService">The message box service</param>
        /// <param name="title">Title of the message box</param>
        /// <param name="message">Message of the message box</param>
        /// <returns>Password value</returns>
        public static SecureString GetPasswordInput(IMessageBoxService messageBoxService, string title, string message)
        {
            var messageBoxData = new PasswordInput(message) { Title = title };

            // && binds tighter than ||, so every button other than OK is always enabled. OK is
            // enabled only while a non-null password with at least one character is present. The
            // lambda reads messageBoxData.Password each time it runs, so it reflects the current
            // entry rather than the state at creation.
            messageBoxData.ButtonStatePredicate = button => button != MessageBoxResult.OK || messageBoxData.Password != null && messageBoxData.Password.Length > 0;

            // Only OK yields a password; every other result returns null.
            if (messageBoxService.Show(messageBoxData) != MessageBoxResult.OK)
            {
                return null;
            }

            // The SecureString instance held by the dialog data is returned as is, without being
            // disposed here. The caller receives the live instance.
            return messageBoxData.Password;
        }

        #endregion
    }
}
