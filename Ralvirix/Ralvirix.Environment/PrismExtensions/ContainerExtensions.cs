/*
 * Exposes the running Prism application's container, or null when the current WPF application is
 * absent or isn't a PrismApplicationBase.
 */
using System.Windows;

using Prism.Ioc;
using Prism;

namespace Ralvirix.Environment.PrismExtensions
{
    public static class ContainerExtensions
    {
        public static IContainerProvider Current
        {
            get
            {
                return (System.Windows.Application.Current as PrismApplicationBase)?.Container;
            }
        }
    }
}
