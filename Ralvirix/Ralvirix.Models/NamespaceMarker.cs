// The program imports this namespace without using anything from it; one empty type lets the import bind.
namespace Ralvirix.Models.Annotations
{
    public static class NamespaceMarker { }
}
