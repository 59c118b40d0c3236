/*
 * Wraps an information element for the checklist view; it holds only the cast element and has
 * nothing of its own to reset.
 */
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Element;
using LorraVo.Presentation.Screen.Viewer.ViewModel;

namespace LorraVo.Presentation.Checklist.ViewModel.Items
{
    public class InformationViewModel : BaseElementViewModel
    {
        readonly InformationElement _informationElement;

        public InformationViewModel(BaseElement baseElement, ViewerViewModel main) : base(baseElement, main)
        {
            _informationElement = (InformationElement) baseElement;
        }

        /// <summary>
        /// The empty body means that resetting this element triggers no status or visibility
        /// update.
        /// </summary>
        public override void ElementReset(bool updateStatus = true)
        {
        }
    }
}
