/*
 * Shows the files attached to the order being edited and lets the user add or remove them. It also
 * exposes the scan types that the navigating page passes in. The order and edit process come from
 * the base class during navigation. PreviewedFile forwards the list's selection to the edit
 * process, and OrderConfiguratorViewModel watches that to load a mesh preview. A 100 ms tick,
 * registered in the constructor and removed in Destroy, polls the order to show or hide the merge
 * notification.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using Ralvirix.Models;
using Ralvirix.EasyModel.Models;
using Ralvirix.EasyModel.Localization;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

using at2.DotNet;
using at2.DotNet.Windows;
using HelixToolkit.SharpDX.Core;
using Ralvirix.EasyModel.Services;
using Ralvirix.Models.Operations;
using Ralvirix.Services;
using Ralvirix.UiShared;

namespace Ralvirix.EasyModel.Clients.ViewModels
{
	/// <summary>
	/// Interaction logic for FilesView.xaml
	/// </summary>
	public class FilesViewModel
		: OrderEditorViewModelBase<OrderMinimum>
	{
		protected IFileInteractionService _FileService;

		public FilesViewModel(
			IFileInteractionService fileService
			, IEventAggregator eventAggregator
		) : base( eventAggregator )
		{
			_FileService = fileService;
			// Destroy must remove this handler with the same interval. Until the first tick that
			// finds an order, the notification keeps its initial Visible state.
			SingletonBase<TickProvider>.Instance
				.Add( OnTick, TickProvider.INTERVAL_100_MS );
		}

		private DelegateCommand _CmdAddFiles;

		public DelegateCommand CmdAddFiles =>
			_CmdAddFiles ?? (_CmdAddFiles = new DelegateCommand(
									 ExecCmdAddFiles ) );

		private IEnumerable<ScanType> _SupportedScanTypes;
		public IEnumerable<ScanType> SupportedScanTypes
		{
			get => _SupportedScanTypes;
			set => SetProperty( ref _SupportedScanTypes, value );
		}

		private DelegateCommand<FileMeta?> _CmdRemoveFile;

		public DelegateCommand<FileMeta?> CmdRemoveFile =>
			_CmdRemoveFile ?? (_CmdRemoveFile =
								   new DelegateCommand<FileMeta?>( ExecCmdRemoveFile ) );

		private Visibility _FileMergeNotificationVisibility = Visibility.Visible;

		public Visibility FileMergeNotificationVisibility
		{
			get => _FileMergeNotificationVisibility;
			protected set => SetProperty( ref _FileMergeNotificationVisibility, value );
		}

		// The file chosen in the list is the one the edit process previews.
		public FileMeta? PreviewedFile
		{
			get => EditProcess?.PreviewedFile;
			// Needs EditProcess, which is assigned only in PrepareNavigatingTo; before that the
			// getter returns null.
			set => EditProcess!.PreviewedFile = value;
		}

		private void ExecCmdRemoveFile( FileMeta? obj )
		{
			ConfiguredOrder!.Files.Remove( obj );
		}

		private void ExecCmdAddFiles()
		{
			// The selection dialog finishes before the blocking indication is raised, and the
			// chosen files are appended in one AddRange call.
			var newFiles = _FileService.SelectFilesSynchronous<Scan>();
			BlockingOperationIndication.Do();
			ConfiguredOrder!.Files.AddRange( newFiles );
		}

		protected override void PrepareNavigatingTo(
			NavigationContext navigationContext )
		{
			base.PrepareNavigatingTo( navigationContext );
			// OrderConfiguratorViewModel adds Options to the navigation parameters, passing
			// Catalogue.ScanTypes when it navigates this view into its files region.
			SupportedScanTypes = navigationContext.Parameters
				.GetValue<IEnumerable<ScanType>>( "Options" );
			ExceptionErrorHandling.Require( SupportedScanTypes, nameof( SupportedScanTypes ) );
		}

		public override void Destroy()
		{
			SingletonBase<TickProvider>.Instance
				.Remove( OnTick, TickProvider.INTERVAL_100_MS );
			base.Destroy();
		}

		protected virtual void OnTick(
			object? sender
			, System.EventArgs e
		)
		{
			if (ConfiguredOrder == null) return;
			// ?? binds tighter than ?:. An order that is not an OrderConfigurable therefore yields
			// null, then false, then Hidden; only HasTooManyJaws being true gives Visible.
			FileMergeNotificationVisibility = (ConfiguredOrder as OrderConfigurable)
				?.HasTooManyJaws ?? false
				? Visibility.Visible
				: Visibility.Hidden;
		}
	}
}
