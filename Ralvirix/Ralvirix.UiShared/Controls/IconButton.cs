using System.Windows.Controls;

namespace Ralvirix.UiShared.Controls
{
  /// <summary>
  /// A button whose content is an icon; the toolbar buttons derive from it.
  /// </summary>
  public class IconButton : Button
  {
  }
}
