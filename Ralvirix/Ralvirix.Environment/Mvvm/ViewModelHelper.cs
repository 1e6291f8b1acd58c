/*
 * Gets a view's view model from its DataContext and pushes a dependency property's new value into
 * that view model's Model property.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Ralvirix.Environment.Mvvm
{
    public static class ViewModelHelper
    {
        public static ViewModelT ViewModel<ViewModelT>(FrameworkElement pOfView)
            where ViewModelT
            : class
        {
            return pOfView?.DataContext as ViewModelT;
        }

        public static void OnModelChanged<ModelT>(DependencyObject d, DependencyPropertyChangedEventArgs e)
            where ModelT
            : class
        {
            var vm = ViewModel<IExposesModel<ModelT>>(d as FrameworkElement);
            // Elements that are not FrameworkElements, or whose DataContext lacks
            // IExposesModel<ModelT>, are skipped silently.
            if (vm == null) return;
            // A new value of another type is set as null.
            vm.Model = e.NewValue as ModelT;
        }
    }
}
