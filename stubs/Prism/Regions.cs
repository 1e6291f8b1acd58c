// Stand-in for Prism: regions, the region manager and navigation between views.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Prism.Common;
using Prism.Ioc;

namespace Prism.Regions;

public class NavigationParameters : ParametersBase { }

public class NavigationContext
{
    public NavigationContext(NavigationParameters parameters) { Parameters = parameters; }
    public NavigationParameters Parameters { get; }
}

public class NavigationResult
{
    public NavigationResult(NavigationContext context, bool? result, Exception error = null)
    {
        Context = context;
        Result = result;
        Error = error;
    }

    public NavigationContext Context { get; }
    public bool? Result { get; }
    public Exception Error { get; }
}

public interface INavigationAware
{
    void OnNavigatedTo(NavigationContext navigationContext);
    bool IsNavigationTarget(NavigationContext navigationContext);
    void OnNavigatedFrom(NavigationContext navigationContext);
}

public interface IConfirmNavigationRequest : INavigationAware
{
    void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback);
}

public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
{
    bool Contains(object value);
}

internal sealed class ViewsCollection : ObservableCollection<object>, IViewsCollection { }

public interface IRegion
{
    string Name { get; set; }
    IViewsCollection Views { get; }
    IViewsCollection ActiveViews { get; }
    void Add(object view, string viewName = null);
    void Remove(object view);
    void Activate(object view);
    void Deactivate(object view);
}

public class Region : IRegion
{
    readonly ViewsCollection _views = new(), _activeViews = new();
    internal readonly Dictionary<object, string> ViewNames = new();

    public string Name { get; set; }
    public IViewsCollection Views => _views;
    public IViewsCollection ActiveViews => _activeViews;

    /// <summary>
    /// A view or name added twice is accepted here, and the view then appears twice in Views;
    /// Prism's Region throws InvalidOperationException for a view or view name that is already in
    /// the region.
    /// </summary>
    public virtual void Add(object view, string viewName = null)
    {
        if (viewName != null)
            ViewNames[view] = viewName;
        _views.Add(view);
    }

    /// <summary>
    /// A view that is not in the region is ignored here; Prism's Region throws ArgumentException
    /// for it.
    /// </summary>
    public virtual void Remove(object view)
    {
        Deactivate(view);
        ViewNames.Remove(view);
        _views.Remove(view);
    }

    /// <summary>
    /// A view that was never added still becomes active here; Prism's Region throws
    /// ArgumentException when asked to activate a view it does not contain.
    /// </summary>
    public virtual void Activate(object view)
    {
        if (!_activeViews.Contains(view))
            _activeViews.Add(view);
    }

    public virtual void Deactivate(object view) => _activeViews.Remove(view);
}

// Every view of the region stays active.
public class AllActiveRegion : Region
{
    /// <summary>
    /// Deactivate is not overridden, so views can be deactivated here; Prism's AllActiveRegion
    /// throws InvalidOperationException on Deactivate.
    /// </summary>
    public override void Add(object view, string viewName = null)
    {
        base.Add(view, viewName);
        Activate(view);
    }
}

// Only the view activated last stays active.
public class SingleActiveRegion : Region
{
    public override void Activate(object view)
    {
        foreach (var v in ActiveViews.Where(v => v != view).ToList())
            Deactivate(v);
        base.Activate(view);
    }
}

public interface IRegionManager
{
    IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
    void RequestNavigate(string regionName, string source);
    void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters);
    void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback);
    void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
}

public class RegionManager : IRegionManager
{
    public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
        "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

    public static string GetRegionName(DependencyObject regionTarget) => (string)regionTarget.GetValue(RegionNameProperty);
    public static void SetRegionName(DependencyObject regionTarget, string regionName) => regionTarget.SetValue(RegionNameProperty, regionName);

    // A region is made as soon as XAML names it, by the adapter mapped to the control's type; a later region of the same name replaces it.
    static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var container = PrismApplicationBase.SharedContainer;
        if (container == null || e.NewValue is not string name)
            return;
        var region = container.Resolve<RegionAdapterMappings>().GetMapping(d.GetType()).Initialize(d, name);
        ((RegionManager)container.Resolve<IRegionManager>()).AddRegion(region);
    }

    readonly IContainerProvider _container;
    readonly Dictionary<string, IRegion> _regions = new();
    readonly List<(string Region, Type View)> _registeredViews = new();

    public RegionManager(IContainerProvider container) { _container = container; }

    void AddRegion(IRegion region)
    {
        // Prism's region collection throws when a region of that name is already registered.
        _regions[region.Name] = region;
        foreach (var r in _registeredViews.Where(r => r.Region == region.Name).ToList())
            AddView(region, r.View);
    }

    void AddView(IRegion region, Type viewType)
    {
        var view = _container.Resolve(viewType);
        MvvmHelpers.AutowireViewModel(view);
        region.Add(view);
    }

    // The view is added now if the region exists, else when it appears.
    public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
    {
        _registeredViews.Add((regionName, viewType));
        if (_regions.TryGetValue(regionName, out var region))
            AddView(region, viewType);
        return this;
    }

    public void RequestNavigate(string regionName, string source) => RequestNavigate(regionName, source, _ => { }, null);
    public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters) => RequestNavigate(regionName, source, _ => { }, navigationParameters);
    public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback) => RequestNavigate(regionName, source, navigationCallback, null);

    public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
    {
        var context = new NavigationContext(navigationParameters ?? new NavigationParameters());
        if (!_regions.TryGetValue(regionName, out var region))
        {
            navigationCallback(new NavigationResult(context, false));
            return;
        }
        var confirmations = new Queue<IConfirmNavigationRequest>(region.ActiveViews.SelectMany(MvvmHelpers.ViewAndViewModel<IConfirmNavigationRequest>));
        Confirm(confirmations, context, confirmed =>
        {
            NavigationResult result;
            try
            {
                if (confirmed)
                    Navigate(region, source, context);
                result = new NavigationResult(context, confirmed);
            }
            catch (Exception ex)
            {
                result = new NavigationResult(context, false, ex);
            }
            navigationCallback(result);
        });
    }

    static void Confirm(Queue<IConfirmNavigationRequest> pending, NavigationContext context, Action<bool> done)
    {
        if (pending.Count == 0)
            done(true);
        else
            pending.Dequeue().ConfirmNavigationRequest(context, ok => { if (ok) Confirm(pending, context, done); else done(false); });
    }

    // An existing view of that name is reused when it agrees to be the target; the views that were active hear OnNavigatedFrom, also when the same one is reused.
    void Navigate(IRegion region, string source, NavigationContext context)
    {
        var previous = region.ActiveViews.ToList();
        var names = (region as Region)?.ViewNames;
        var view = region.Views.FirstOrDefault(v =>
            ((names != null && names.TryGetValue(v, out var n) && n == source) || v.GetType().Name == source || v.GetType().FullName == source)
            && MvvmHelpers.ViewAndViewModel<INavigationAware>(v).FirstOrDefault()?.IsNavigationTarget(context) != false);
        if (view == null)
        {
            view = _container.Resolve(typeof(object), source);
            MvvmHelpers.AutowireViewModel(view);
            region.Add(view, source);
        }
        foreach (var p in previous)
            MvvmHelpers.ViewAndViewModelAction<INavigationAware>(p, a => a.OnNavigatedFrom(context));
        region.Activate(view);
        MvvmHelpers.ViewAndViewModelAction<INavigationAware>(view, a => a.OnNavigatedTo(context));
    }
}
