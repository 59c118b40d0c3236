/*
 * Value converter that builds an icon bitmap for an element. The converter parameter picks one of
 * two base paths, and the element's plugin type picks the file name appended to it. ConvertBack
 * returns null.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Plugin;
namespace LorraVo.Presentation.Screen.Editor.View.Converters
{
	using System.Globalization;
	using System.Resources;
	public class PluginToImageSourceConverter:IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
        string s=parameter as string;
        // Only a string parameter equal to the one string-table entry selects the first path;
        // null, non-string or any other value gets the second.
        string path=s!=null&&s.Equals(Resources2.StringTable.Nx1nXtn1ZX(23632))?Resources2.StringTable.Nx1nXtn1ZX(23834):Resources2.StringTable.Nx1nXtn1ZX(23640);
        BaseElement element=value as BaseElement;
        // Null values, non-elements and elements without a plugin fall through to the default
        // image, as do plugin types other than Controller and Workflow.
        if (element!=null&&element.HasPlugin) {
          FunctionCommunicationInfo f=element.Function;
          if (f.PluginType==PluginType.Controller) {
            return new BitmapImage(new Uri(path+Resources2.StringTable.Nx1nXtn1ZX(23994)));
          }
          if (f.PluginType==PluginType.Workflow) {
            return new BitmapImage(new Uri(path+Resources2.StringTable.Nx1nXtn1ZX(24026)));
          }
        }
        return new BitmapImage(new Uri(path+Resources2.StringTable.Nx1nXtn1ZX(24044)));
      }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        return null;
      }
  }
}
