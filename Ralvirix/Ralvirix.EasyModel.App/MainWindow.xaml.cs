/*
 * Sets up the main window: the constructor decodes every PNG entry of an embedded zip into a frame
 * list, and a tick callback cycles those frames into BlockingAnimationImage while it is visible.
 * The tick callback is registered on Loaded and removed on Unloaded. Closing is forwarded to the
 * view model, and an UnauthorizedAccess event shuts the application down.
 */
using at2.DotNet;
using at2.DotNet.Windows;
using Prism.Events;
using Prism.Modularity;
using Prism.Regions;
using Ralvirix.Environment.Events;
using Ralvirix.Environment.WpfExtensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ralvirix.EasyModel.App
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		protected IRegionManager _regionManager;
		protected IModuleManager _moduleManager;
		/// <summary>
		/// Frames in zip entry order; stays empty, or partly filled, if loading throws.
		/// </summary>
		protected List<ImageSource> _BlockingAnimation = new List<ImageSource>();
		protected int _BlockingAnimationFrame;

		public MainWindow(IRegionManager regionManager, IModuleManager moduleManager, IEventAggregator eventAggregator)
		{
			_moduleManager = moduleManager;
			_regionManager = regionManager;

			try
			{
				using(var zip = new ZipArchive(Application.GetResourceStream(ResourceAccess.PackUri("Assets/OperationIndicator.zip")).Stream))
				{
					foreach(var entry in zip.Entries)
					{
						if(entry.FullName.EndsWith(".png"))
						{
							using(var zipstream = entry.Open())
							using(var result = new MemoryStream())
							{
								zipstream.CopyTo(result);
								// CopyTo leaves the position at the end, so rewinding is needed
								// for the decoder to read anything.
								result.Position = 0;
								var bitmap = new BitmapImage();
								bitmap.BeginInit();
								// OnLoad decodes at EndInit, so the bitmap no longer needs the
								// MemoryStream that the using disposes next.
								bitmap.CacheOption = BitmapCacheOption.OnLoad;
								bitmap.StreamSource = result;
								bitmap.EndInit();
								_BlockingAnimation.Add(bitmap);
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				e.DealMessageError();
			}

			Loaded += AtLoaded;
			Unloaded += AtUnloaded;

			InitializeComponent();
			// Does nothing when DataContext is not a MainWindowViewModel.
			Closing += (s, e) => (DataContext as MainWindowViewModel)?.OnClosing(s, e);
			eventAggregator.GetEvent<UnauthorizedAccess>().Subscribe(OnUnauthorizedAccess);

			// A class handler, so it applies to every ComboBox in the application, not just this
			// window.
			EventManager.RegisterClassHandler(typeof(ComboBox), KeyDownEvent, new KeyEventHandler((s, e) =>
			{
				if(s is ComboBox b)
				{
					if(e.Key == Key.Enter || e.Key == Key.Space)
					{
						// An already open drop-down keeps its default Enter and Space handling.
						if(b.IsDropDownOpen == false)
						{
							b.IsDropDownOpen = true;
							e.Handled = true;
						}
					}
				}
			}));
		}



		
		protected virtual void OnUnauthorizedAccess()
		{
			Application.Current.Shutdown();
		}



		#region animation
		private void AtLoaded(object sender, RoutedEventArgs e)
		{
			WindowState = System.Windows.WindowState.Maximized;
			TickProvider.Instance.Add(OnTick, TickProvider.INTERVAL_40_MS);
		}

		private void AtUnloaded(object sender, RoutedEventArgs e)
		{
			TickProvider.Instance.Remove(OnTick, TickProvider.INTERVAL_40_MS);
		}

		private void OnTick(object sender, EventArgs e)
		{
			NextAnimationFrame();
		}
		private void NextAnimationFrame()
		{
			// While hidden, the index is not advanced, so playback resumes at the same frame.
			if(!BlockingAnimationImage.IsVisible)
				return;
			if(_BlockingAnimation.Count <= 0)
				return;
			BlockingAnimationImage.Source = _BlockingAnimation[_BlockingAnimationFrame];
			// Wraps around: with three frames the index runs 0, 1, 2, 0.
			_BlockingAnimationFrame = (_BlockingAnimationFrame + 1) % _BlockingAnimation.Count;
		}
		#endregion
	}
}
