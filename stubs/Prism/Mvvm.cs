// Stand-in for Prism: the view-model locator, by convention or by registered mapping.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Prism.Mvvm;

public static class ViewModelLocationProvider
{
    static readonly Dictionary<string, Type> _mappings = new();

    public static void Register<TView, TViewModel>() => Register(typeof(TView).ToString(), typeof(TViewModel));

    public static void Register(string viewTypeName, Type viewModelType)
    {
        lock (_mappings) _mappings[viewTypeName] = viewModelType;
    }

    public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContextCallback)
    {
        Type type;
        lock (_mappings) _mappings.TryGetValue(view.GetType().ToString(), out type);
        type ??= ByConvention(view.GetType());
        if (type == null)
            return;
        var container = PrismApplicationBase.SharedContainer;
        setDataContextCallback(view, container != null ? container.Resolve(type) : Activator.CreateInstance(type));
    }

    // X.Views.NameView -> X.ViewModels.NameViewModel; a name without the View suffix gets ViewModel appended.
    static Type ByConvention(Type viewType)
    {
        var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
        name += name.EndsWith("View") ? "Model" : "ViewModel";
        // If the view's own assembly has no match, every loaded assembly is searched; Prism's
        // default convention only looks in the view's assembly.
        return viewType.Assembly.GetType(name)
            ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
    }
}

public static class ViewModelLocator
{
    public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
        "AutoWireViewModel", typeof(bool?), typeof(ViewModelLocator), new PropertyMetadata(null, OnAutoWireViewModelChanged));

    public static bool? GetAutoWireViewModel(DependencyObject obj) => (bool?)obj.GetValue(AutoWireViewModelProperty);
    public static void SetAutoWireViewModel(DependencyObject obj, bool? value) => obj.SetValue(AutoWireViewModelProperty, value);

    static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if ((bool?)e.NewValue == true)
            ViewModelLocationProvider.AutoWireViewModelChanged(d, (view, viewModel) => ((FrameworkElement)view).DataContext = viewModel);
    }
}
