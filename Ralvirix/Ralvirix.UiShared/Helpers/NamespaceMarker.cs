// A namespace the program imports without using anything from it; one empty type lets the import bind.
namespace Ralvirix.UiShared.Helpers
{
  public static class NamespaceMarker { }
}
