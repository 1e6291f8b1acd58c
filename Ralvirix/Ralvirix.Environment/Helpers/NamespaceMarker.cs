// The program imports this namespace without using anything from it; one empty type lets the import bind.
namespace Ralvirix.Environment.Helpers
{
    public static class NamespaceMarker { }
}
