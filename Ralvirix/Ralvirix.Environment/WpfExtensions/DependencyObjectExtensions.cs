/*
 * Casts an element's DataContext to T. It throws InvalidCastException when the object isn't a
 * FrameworkElement or when the context is of another type.
 */
using System.Windows;

namespace Ralvirix.Environment.WpfExtensions
{
    public static class DependencyObjectExtensions
    {
        public static T ViewModel<T>(this DependencyObject pThis)
        {
            return (T)((FrameworkElement)pThis).DataContext;
        }
    }
}
