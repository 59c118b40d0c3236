/*
 * Describes one search hit, which is either a checklist element or a group. It supplies the hit's
 * indentation, an icon chosen by element type, the name of the element's plugin function, and a
 * one-line text form. Element takes precedence whenever it is set.
 */
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Data;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Element;
using LorraVo.Presentation.Checklist.ViewModel;
using LorraVo.Presentation.Checklist.ViewModel.Items;
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace LorraVo.Presentation.Screen.Editor.ViewModel
{
    public class SearchResult
    {
        private BaseElementViewModel _element;
        private GroupViewModel _group;

        public BaseElementViewModel Element
        {
            get { return _element; }
            set { _element = value; }
        }

        public GroupViewModel Group
        {
            get { return _group; }
            set { _group = value; }
        }

        public Thickness Margin
        {
            get
            {
                if (Element != null)
                {
                    // Elements are indented by 32 plus 10 per indentation level, so level 2 gives
                    // a left margin of 52. Groups sit flush left.
                    return new Thickness(32 + (Element.IndentionLevel * 10), 2, 0, 2);
                }
                else
                {
                    return new Thickness(0, 2, 0, 2);
                }
            }
        }

        public String PluginName
        {
            get
            {
                // Reads Element without a null check and returns the function's name only when the
                // element has a plugin attached.
                if (Element.BaseElement.HasPlugin)
                    return Element.BaseElement.Function.FunctionName;
                return "";
            }
        }

        public BitmapImage Image
        {
            get
            {
                // Element types with no mapping below, and all group hits, keep this empty name
                // and get no image.
                String resource = "";
                if (Element != null)
                {
                    if (Element.Type == ElementType.Checkpoint)
                        resource = "CheckpointElement.png";

                    if (Element.Type == ElementType.Information)
                        resource = "FileUploadElement.png";

                    if (Element.Type == ElementType.MultiOption)
                        resource = "MultiOptionElement.png";

                    if (Element.Type == ElementType.DataField)
                        resource = "TextInputElement.png";

                }

                if (!String.IsNullOrEmpty(resource))
                   return new BitmapImage(new Uri("/LorraVo;component/Resources/Images/" + resource, UriKind.Relative));
                else
                  return null;
            }
        }

        public override string ToString()
        {
            if(Element != null)
                return String.Format("{0} ({2}) [{1}]", Element.InternalText, PluginName, Element.ElementId);

            // For a group, the brackets hold the group's InternalText instead of a plugin name.
            return String.Format("{0} ({2}) [{1}]", Group.Title, Group.InternalText, Group.Group.GroupId);
        }
        
    }
}
