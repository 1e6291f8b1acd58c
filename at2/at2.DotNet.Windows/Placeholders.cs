// Namespaces of the maker's library that the program imports without using anything from them;
// each holds one empty type so that the imports bind.
namespace at2.DotNetExtensions.Windows
{
    public static class NamespaceMarker { }
}

namespace at2.DotNetExtensions.Windows.Mvvm
{
    public static class NamespaceMarker { }
}

namespace at2.DotNetExtensions.Windows.Prism
{
    public static class NamespaceMarker { }
}

namespace at2.DotNetExtensions.Wpf
{
    public static class NamespaceMarker { }
}
