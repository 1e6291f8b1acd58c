/*
 * Drives a Prism splash dialog that shows a fixed image and closes itself about two seconds after
 * opening.
 */
using at2.DotNet;
using at2.DotNetExtensions.Windows.Mvvm;
using at2.DotNetExtensions.Windows.Prism;
using at2.DotNetExtensions.Wpf;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Threading.Tasks;


namespace Ralvirix.ViewModels
{
    public class SplashViewModel : Ralvirix.Environment.Mvvm.ViewModelBase, IDialogAware
    {
        public string ImageSource => "/Assets/SplashUpload.png";

        public string Title => "";

        public event Action<IDialogResult> RequestClose;

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {

        }

        /// <summary>
        /// async void, so the dialog service's call returns at once; after the delay RequestClose
        /// is raised with a null result, and nothing happens if no handler is attached.
        /// </summary>
        public async void OnDialogOpened(IDialogParameters parameters)
        {
            await Task.Delay(2000);
            RequestClose?.Invoke(null);
        }
    }
}
