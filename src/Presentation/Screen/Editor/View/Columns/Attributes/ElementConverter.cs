/*
 * One-way binding converter that looks up an element id in the active checklist and returns that
 * element's internal text or its index, chosen by the Required property set on the converter
 * instance.
 */
using System;
using System.Linq;
using System.Windows.Data;
using LorraVo.Core.Services.ChecklistManagement;
using LorraVo.Data.Definition;

namespace LorraVo.Presentation.Screen.Editor.View.Columns.Attributes
{
   public class ElementConverter : IValueConverter
    {
       public RequiredInformation Required { get; set; }


       public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
       {
           // Without an active checklist nothing can be looked up, so the binding gets null.
           if(!ChecklistService.Instance.HasActiveChecklist)
           {
               return null;
           }

           string elementId = (string)value;

           var element = ChecklistService.Instance.CurrentChecklist.AllElements.FirstOrDefault(x => x.ElementId == elementId);

           if (element == null)
           {
               return null;
           }

           // Any Required value other than these two cases falls through to null.
           switch (Required)
           {
               case RequiredInformation.ElementName:
                   return element.InternalText;
               case RequiredInformation.ElementIndex:
                   return element.Index;
           }

           return null;
       }

       public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
       {
           throw new NotSupportedException();
       }
    }

}
