/*
 * Asks the user, through the given message box service, to confirm a deletion and reports whether
 * they chose Yes.
 */
using System.Windows;

using Calsafen.RaySuite.Common.Core.Services;
using Calsafen.RaySuite.Common.Localization.Localization;
using Calsafen.RaySuite.Common.PresentationFramework.Services.Implementation.MessageBox;

namespace LorraVo.Presentation.Screen.Editor.Helpers
{
  public class DeleteHelper
  {
    public static bool CanDelete(IMessageBoxService messenger, string question = null, string more = null)
    {
      // A null question falls back to the localized global delete warning.
      question = question ?? LocalizationHelper.GetLocalizedString("Global", "QuestionDelete.Warning");
      var mbContent = new MessageBoxTextData(question, MessageBoxImage.Question, MessageBoxButton.YesNoCancel)
      {
        More = more,
        YesCaption = LocalizationHelper.GetLocalizedString("Global", "Yes"),
        NoCaption = LocalizationHelper.GetLocalizedString("Global", "No")
      };
      // No, Cancel and any other result all count as not confirmed, so only Yes returns true.
      return messenger.Show(mbContent) == MessageBoxResult.Yes;
    }
  }
}
