// Stand-in for the vendor's Calsafen.RaySuite.Common library: the message box service contract.
using System;
using System.Windows;
using Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation.MessageBox;

namespace Calsafen.RaySuite.Common.Core.Services
{
    /// <summary>
    /// Shows message boxes and returns the button the user chose.
    /// </summary>
    public interface IMessageBoxService
    {
        MessageBoxResult Show(BaseMessageBoxData data);

        MessageBoxResult Show(string text, string title, string details, MessageBoxButton buttons, MessageBoxImage image);

        void ShowErrorMessage(Exception exception);

        void ShowErrorMessage(string message);
    }
}
