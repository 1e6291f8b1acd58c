// Stand-in for Prism: a small container with constructor injection, singletons and instances.
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace Prism.Ioc;

public interface IContainerProvider
{
    object Resolve(Type type);
    object Resolve(Type type, string name);
}

public interface IContainerRegistry
{
    IContainerRegistry RegisterInstance(Type type, object instance);
    IContainerRegistry RegisterSingleton(Type from, Type to);
    IContainerRegistry Register(Type from, Type to);
    IContainerRegistry Register(Type from, Type to, string name);
}

public static class IContainerProviderExtensions
{
    public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));
}

public static class IContainerRegistryExtensions
{
    public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry) => registry.RegisterSingleton(typeof(T), typeof(T));
    public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));
    public static IContainerRegistry Register<T>(this IContainerRegistry registry) => registry.Register(typeof(T), typeof(T));
    public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom => registry.Register(typeof(TFrom), typeof(TTo));

    // Views and dialogs are named object registrations, by default under the view's type name.
    public static void RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null) => registry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);

    public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry, string name = null)
    {
        ViewModelLocationProvider.Register<TView, TViewModel>();
        registry.RegisterForNavigation<TView>(name);
    }

    public static void RegisterDialog<TView>(this IContainerRegistry registry, string name = null) => registry.RegisterForNavigation<TView>(name);

    public static void RegisterDialog<TView, TViewModel>(this IContainerRegistry registry, string name = null) where TViewModel : IDialogAware
        => registry.RegisterForNavigation<TView, TViewModel>(name);
}

internal sealed class Container : IContainerProvider, IContainerRegistry
{
    readonly Dictionary<(Type, string), Func<object>> _map = new();

    IContainerRegistry Set(Type type, string name, Func<object> make)
    {
        lock (_map) _map[(type, name)] = make;
        return this;
    }

    public IContainerRegistry RegisterInstance(Type type, object instance) => Set(type, null, () => instance);
    public IContainerRegistry Register(Type from, Type to) => Register(from, to, null);
    public IContainerRegistry Register(Type from, Type to, string name) => Set(from, name, () => Build(to));

    public IContainerRegistry RegisterSingleton(Type from, Type to)
    {
        object instance = null;
        var gate = new object();
        return Set(from, null, () => { lock (gate) return instance ??= Build(to); });
    }

    public object Resolve(Type type) => Resolve(type, null);

    public object Resolve(Type type, string name)
    {
        Func<object> make;
        lock (_map) _map.TryGetValue((type, name), out make);
        if (make != null)
            return make();
        if (name != null || !CanBuild(type))
            throw new InvalidOperationException($"Nothing is registered for {type} {name}");
        return Build(type);
    }

    bool Known(Type type) { lock (_map) return _map.ContainsKey((type, null)); }

    static bool CanBuild(Type type) => type.IsClass && !type.IsAbstract && type != typeof(string) && !type.ContainsGenericParameters;

    // Unregistered concrete classes are built too, through the constructor with the most parameters that can be resolved.
    object Build(Type type)
    {
        var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length)
            .FirstOrDefault(c => c.GetParameters().All(p => Known(p.ParameterType) || CanBuild(p.ParameterType) || p.HasDefaultValue))
            ?? throw new InvalidOperationException($"{type} has no constructor the container can call");
        return ctor.Invoke(ctor.GetParameters()
            .Select(p => Known(p.ParameterType) || !p.HasDefaultValue ? Resolve(p.ParameterType) : p.DefaultValue).ToArray());
    }
}
