namespace Ralvirix.UiShared
{
  /// <summary>
  /// The keyboard shortcuts the main window publishes as a ShortcutEvent.
  /// </summary>
  public enum eShortcut
  {
    RESET_VIEW
  }
}
