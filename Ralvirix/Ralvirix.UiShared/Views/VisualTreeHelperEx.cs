/*
 * Depth-first, pre-order search of the visual tree for the first FrameworkElement whose Tag equals
 * the given string. The start element is checked first, and null is returned when nothing matches.
 */
using System.Windows;
using System.Windows.Media;

namespace Ralvirix.UiShared.Views
{
  public class VisualTreeHelperEx
  {
    public static DependencyObject
    FindChildWithTag ( DependencyObject depObj
                     , string           pTag )
    {
      // A null Tag yields null here, which is not true, so the element is skipped instead of
      // throwing.
      if ( depObj is FrameworkElement fe && fe.Tag?.Equals(pTag) == true)
      {
        return depObj;
      }

      for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
      {
        var child = VisualTreeHelper.GetChild(depObj, i);

        var result = FindChildWithTag(child, pTag);

        if(result != null)
          return result;
      }

      return null;
    }
  }
}
