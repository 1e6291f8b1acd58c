/*
 * Places an element on a Canvas so its centre lands on a projected 2D position plus an optional
 * offset. For example, an element 40 wide placed at x 100 gets left 80. Elements that are not
 * FrameworkElements count as size zero.
 */
using System.Windows;
using System.Windows.Controls;
using at2.DotNet.Windows;
using SharpDX;

namespace Ralvirix.Environment.HelixExtensions;

public static class UIElementExtensions
{
    public static void SetProjectedPosition(this UIElement pOf, Vector2 pPosition, Vector2 pOffset = default)
    {
        var fe = pOf as FrameworkElement;
        Canvas.SetLeft(pOf, pPosition.X - ((fe?.ActualWidth) ?? 0) * 0.5 + pOffset.X);
        Canvas.SetTop(pOf, pPosition.Y - ((fe?.ActualHeight) ?? 0) * 0.5 + pOffset.Y);
    }
}
