/*
 * Prism pub-sub event that carries an eShortcut value to its subscribers.
 */
using Prism.Events;



namespace Ralvirix.UiShared
{
  public class ShortcutEvent : PubSubEvent<eShortcut>
  {
  }
}
