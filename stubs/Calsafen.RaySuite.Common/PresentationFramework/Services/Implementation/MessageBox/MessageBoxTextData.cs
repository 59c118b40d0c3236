// Stand-in for the vendor's Calsafen.RaySuite.Common library: a text message box.
using System.Windows;

namespace Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation.MessageBox
{
    /// <summary>
    /// A text message box with optional details (More) and button captions.
    /// </summary>
    public class MessageBoxTextData : BaseMessageBoxData
    {
        public MessageBoxTextData(string text, MessageBoxImage image, MessageBoxButton buttons)
            : base(text, image, buttons)
        {
        }

        /// <summary>
        /// Details shown in a box that the user can open.
        /// </summary>
        public string More { get; set; }

        /// <summary>
        /// The details box is open when the message box shows.
        /// </summary>
        public bool IsMoreExpandedByDefault { get; set; }

        public string OkCaption { get; set; }

        public string YesCaption { get; set; }

        public string NoCaption { get; set; }

        public string CancelCaption { get; set; }
    }
}
