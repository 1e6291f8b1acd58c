// Stand-in for Prism: region adapters, their mappings and region behaviors.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;
using Prism.Ioc;

namespace Prism.Regions;

public interface IRegionBehavior
{
    IRegion Region { get; set; }
    void Attach();
}

public abstract class RegionBehavior : IRegionBehavior
{
    public IRegion Region { get; set; }
    public void Attach() => OnAttach();
    protected abstract void OnAttach();
}

public interface IRegionBehaviorFactory
{
    void AddIfMissing(string behaviorKey, Type behaviorType);
}

// Every region an adapter makes gets one new instance of each behavior added here.
internal sealed class RegionBehaviorFactory : IRegionBehaviorFactory
{
    readonly Dictionary<string, Type> _types = new();
    readonly IContainerProvider _container;

    public RegionBehaviorFactory(IContainerProvider container) { _container = container; }

    public void AddIfMissing(string behaviorKey, Type behaviorType) => _types.TryAdd(behaviorKey, behaviorType);

    internal void AttachTo(IRegion region)
    {
        foreach (var type in _types.Values)
        {
            var behavior = (IRegionBehavior)_container.Resolve(type);
            behavior.Region = region;
            behavior.Attach();
        }
    }
}

public interface IRegionAdapter
{
    IRegion Initialize(object regionTarget, string regionName);
}

public abstract class RegionAdapterBase<T> : IRegionAdapter where T : class
{
    protected RegionAdapterBase(IRegionBehaviorFactory regionBehaviorFactory) { RegionBehaviorFactory = regionBehaviorFactory; }

    public IRegionBehaviorFactory RegionBehaviorFactory { get; set; }

    public IRegion Initialize(T regionTarget, string regionName)
    {
        var region = CreateRegion();
        region.Name = regionName;
        (RegionBehaviorFactory as RegionBehaviorFactory)?.AttachTo(region);
        Adapt(region, regionTarget);
        return region;
    }

    IRegion IRegionAdapter.Initialize(object regionTarget, string regionName) => Initialize((T)regionTarget, regionName);

    protected abstract void Adapt(IRegion region, T regionTarget);
    protected abstract IRegion CreateRegion();

    // The first view added to a region with no active view becomes active.
    internal static void ActivateFirst(IRegion region) => region.Views.CollectionChanged += (s, e) =>
    {
        if (e.Action == NotifyCollectionChangedAction.Add && !region.ActiveViews.Any())
            region.Activate(e.NewItems[0]);
    };
}

public class RegionAdapterMappings
{
    readonly Dictionary<Type, IRegionAdapter> _mappings = new();

    public void RegisterMapping(Type controlType, IRegionAdapter adapter) => _mappings[controlType] = adapter;

    // The adapter of the nearest mapped base type.
    public IRegionAdapter GetMapping(Type controlType)
    {
        for (var t = controlType; t != null; t = t.BaseType)
            if (_mappings.TryGetValue(t, out var adapter))
                return adapter;
        throw new KeyNotFoundException($"No region adapter is mapped for {controlType}");
    }
}

// Shows the active view as the content.
public class ContentControlRegionAdapter : RegionAdapterBase<ContentControl>
{
    public ContentControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory) { }

    /// <summary>
    /// Content already set on the control is overwritten here without a check; Prism's
    /// ContentControl adapter throws InvalidOperationException when Content is not empty or is
    /// bound.
    /// </summary>
    protected override void Adapt(IRegion region, ContentControl regionTarget)
    {
        region.ActiveViews.CollectionChanged += (s, e) => regionTarget.Content = region.ActiveViews.FirstOrDefault();
        ActivateFirst(region);
    }

    protected override IRegion CreateRegion() => new SingleActiveRegion();
}
