// Stand-in for Prism: modules, their catalog and the manager that loads them.
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Ioc;

namespace Prism.Modularity;

public interface IModule
{
    /// <summary>
    /// RegisterTypes has an empty default body here, so a module may leave it out; Prism's IModule
    /// declares it without a body, and every module must implement it.
    /// </summary>
    void RegisterTypes(IContainerRegistry containerRegistry) { }
    void OnInitialized(IContainerProvider containerProvider);
}

public enum InitializationMode { WhenAvailable, OnDemand }

public class ModuleInfo
{
    public string ModuleName { get; set; }
    public Type ModuleType { get; set; }
    public InitializationMode InitializationMode { get; set; }
    internal bool Initialized;
}

public interface IModuleCatalog
{
    IEnumerable<ModuleInfo> Modules { get; }
    IModuleCatalog AddModule(ModuleInfo moduleInfo);
}

public static class IModuleCatalogExtensions
{
    // A module is named after its type, so LoadModule(nameof(T)) finds it.
    public static IModuleCatalog AddModule<T>(this IModuleCatalog catalog, InitializationMode mode = InitializationMode.WhenAvailable) where T : IModule
        => catalog.AddModule(new ModuleInfo { ModuleName = typeof(T).Name, ModuleType = typeof(T), InitializationMode = mode });
}

public interface IModuleManager
{
    void Run();
    void LoadModule(string moduleName);
}

internal sealed class ModuleCatalog : IModuleCatalog
{
    readonly List<ModuleInfo> _modules = new();
    public IEnumerable<ModuleInfo> Modules => _modules;

    public IModuleCatalog AddModule(ModuleInfo moduleInfo)
    {
        _modules.Add(moduleInfo);
        return this;
    }
}

internal sealed class ModuleManager : IModuleManager
{
    readonly IModuleCatalog _catalog;
    readonly IContainerProvider _container;

    public ModuleManager(IModuleCatalog catalog, IContainerProvider container)
    {
        _catalog = catalog;
        _container = container;
    }

    public void Run()
    {
        foreach (var m in _catalog.Modules.Where(m => m.InitializationMode == InitializationMode.WhenAvailable).ToList())
            Load(m);
    }

    /// <summary>
    /// An unknown name throws KeyNotFoundException here, whereas Prism's module manager throws
    /// ModuleNotFoundException.
    /// </summary>
    public void LoadModule(string moduleName) =>
        Load(_catalog.Modules.FirstOrDefault(m => m.ModuleName == moduleName) ?? throw new KeyNotFoundException($"Module {moduleName} is not in the catalog"));

    // Each module runs RegisterTypes, then OnInitialized, once.
    void Load(ModuleInfo info)
    {
        if (info.Initialized)
            return;
        info.Initialized = true;
        var module = (IModule)_container.Resolve(info.ModuleType);
        module.RegisterTypes(_container.Resolve<IContainerRegistry>());
        module.OnInitialized(_container);
    }
}
