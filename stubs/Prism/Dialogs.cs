// Stand-in for Prism: the dialog service, showing a registered view in a window.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Prism.Common;
using Prism.Ioc;

namespace Prism.Services.Dialogs;

public enum ButtonResult { None = 0, OK = 1, Cancel = 2, Abort = 3, Retry = 4, Ignore = 5, Yes = 6, No = 7 }

public interface IDialogParameters
{
    void Add(string key, object value);
    T GetValue<T>(string key);
    bool TryGetValue<T>(string key, out T value);
}

public class DialogParameters : ParametersBase, IDialogParameters { }

public interface IDialogResult
{
    IDialogParameters Parameters { get; }
    ButtonResult Result { get; }
}

public class DialogResult : IDialogResult
{
    public DialogResult() { }
    public DialogResult(ButtonResult result) { Result = result; }

    public IDialogParameters Parameters { get; } = new DialogParameters();
    public ButtonResult Result { get; }
}

public interface IDialogAware
{
    bool CanCloseDialog();
    void OnDialogClosed();
    void OnDialogOpened(IDialogParameters parameters);
    string Title { get; }
    event Action<IDialogResult> RequestClose;
}

public interface IDialogService
{
    void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
}

internal sealed class DialogService : IDialogService
{
    readonly IContainerProvider _container;

    public DialogService(IContainerProvider container) { _container = container; }

    public void Show(string name, IDialogParameters parameters, Action<IDialogResult> callback) => Open(name, parameters, callback, false);

    // Blocks until the dialog is closed.
    public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback) => Open(name, parameters, callback, true);

    void Open(string name, IDialogParameters parameters, Action<IDialogResult> callback, bool modal)
    {
        var view = (FrameworkElement)_container.Resolve(typeof(object), name);
        MvvmHelpers.AutowireViewModel(view);
        var aware = view.DataContext as IDialogAware
            ?? throw new InvalidOperationException($"The view model of dialog {name} must implement IDialogAware");

        // The window's style and placement are fixed here; Prism's service also applies the view's
        // Dialog.WindowStyle and Dialog.WindowStartupLocation attached values, which this stub
        // does not read.
        var window = new Window
        {
            Content = view,
            DataContext = aware,
            SizeToContent = SizeToContent.WidthAndHeight,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false,
            Owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive),
        };
        window.WindowStartupLocation = window.Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
        window.SetBinding(Window.TitleProperty, new Binding(nameof(IDialogAware.Title)));

        IDialogResult result = null;
        // A close asked for before the window is shown waits until it has loaded.
        Action<IDialogResult> requestClose = r =>
        {
            result = r;
            if (window.IsLoaded)
                window.Close();
            else
                window.Loaded += (s, e) => window.Close();
        };
        aware.RequestClose += requestClose;
        window.Closing += (s, e) => e.Cancel = !aware.CanCloseDialog();
        // The callback always gets a result, also when the dialog closed without one.
        window.Closed += (s, e) =>
        {
            aware.RequestClose -= requestClose;
            aware.OnDialogClosed();
            window.Content = null;
            callback?.Invoke(result ?? new DialogResult());
        };

        aware.OnDialogOpened(parameters ?? new DialogParameters());
        if (modal)
            window.ShowDialog();
        else
            window.Show();
    }
}
