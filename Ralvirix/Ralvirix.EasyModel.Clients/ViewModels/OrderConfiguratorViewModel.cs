/*
 * Edits an OrderConfigurable on its own page. It navigates the file list into a child region and
 * turns the edit process's previewed file into an asynchronously loaded mesh. It also mirrors the
 * four quadrant switches into an array, cycles tooth spot modifiers, and manages two additional
 * file slots and the attachments. Subscriptions to the edit process and to each quadrant are added
 * after the base's navigation handling and removed before it. The preview's cancellation source
 * lives until Destroy.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;

using Ralvirix.EasyModel.Models;
using Ralvirix.EasyModel.Services;
using Ralvirix.Models;
using Ralvirix.Models.Operations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;

using at2.DotNet;
using at2.DotNet.Windows;
using HelixToolkit.SharpDX.Core;
using Ralvirix.Services;
using Ralvirix.EasyModel.Localization;
using Ralvirix.UiShared;

namespace Ralvirix.EasyModel.Clients.ViewModels
{
	/// <summary>
	/// Interaction logic for OrderConfiguratorView.xaml
	/// </summary>
	public class OrderConfiguratorViewModel
: OrderSenderViewModelBase<OrderConfigurable>
	{
		#region Dependencies

		protected IFileInteractionService _FileService;
		private readonly Prism.Regions.IRegionManager _RegionManager;

		#endregion
		#region Lifecycle

		public OrderConfiguratorViewModel(
			IDialogService dialogService
			, IFileInteractionService fileService
			, IOutboxService outboxService
			, IEventAggregator eventAggregator
			, IPushyInteractionsService pushyInteractionsService
			, Prism.Regions.IRegionManager regionManager
		) : base(
			dialogService, outboxService, eventAggregator, pushyInteractionsService )
		{
			_FileService = fileService;
			_RegionManager = regionManager;
		}

		protected override void OnNavigatedToSafe( NavigationContext navigationContext )
		{
			base.OnNavigatedToSafe( navigationContext );
			// These parameters already carry Order and EditProcess, which FilesViewModel's base
			// reads, so both views edit the same order and process.
			navigationContext.Parameters.Add( "Options",
				Catalogue.ScanTypes );
			_RegionManager.RequestNavigate( "FilesConfiguratorRegion", "FilesView",
				navigationContext.Parameters );

			// The current previewed file is loaded once before listening, because later loads
			// start only from PreviewedFile change notifications.
			UpdatePreview( EditProcess!.PreviewedFile );
			EditProcess.PropertyChanged += OnEditProcessPropertyChanged;
			foreach (var quadrant in ConfiguredOrder!.EditJaw!.Quadrants)
				quadrant.PropertyChanged += OnQuadrantPropertyChanged;

			ChangedExtensions.Init( OnQuadrantPropertyChanged, null );
		}

		protected override void OnNavigatedFromSafe( NavigationContext navigationContext )
		{
			// Unsubscribed in the reverse order of OnNavigatedToSafe, before the base removes its
			// own order subscription.
			foreach (var quadrant in ConfiguredOrder!.EditJaw!.Quadrants)
				quadrant.PropertyChanged -= OnQuadrantPropertyChanged;
			EditProcess!.PropertyChanged -= OnEditProcessPropertyChanged;
			base.OnNavigatedFromSafe( navigationContext );
		}

		public override void Destroy()
		{
			// The preview source is disposed only here, not on navigating away, because
			// UpdatePreview keeps using it after a later navigation back.
			_PreviewCancellation.Dispose();
			base.Destroy();
		}

		#endregion
		#region Commands
		#region CmdAddAdditionalFile

		private DelegateCommand<int?> _CmdAddAdditionalFile;

		public DelegateCommand<int?> CmdAddAdditionalFile =>
			_CmdAddAdditionalFile ?? (_CmdAddAdditionalFile =
									  new DelegateCommand<int?>( ExecCmdAddAdditionalFile,
										  CanExecCmdAdditionalFile ) );

		#endregion
		#region CmdRemoveAdditionalFile

		private DelegateCommand<int?> _CmdRemoveAdditionalFile;

		public DelegateCommand<int?> CmdRemoveAdditionalFile =>
			_CmdRemoveAdditionalFile ?? (_CmdRemoveAdditionalFile =
										 new DelegateCommand<int?>( ExecCmdRemoveAdditionalFile,
											 CanExecCmdAdditionalFile ) );

		#endregion
		#region CmdContentSizeChanged

		private bool _IsPortrait = false;

		private DelegateCommand<double?> _CmdContentSizeChanged;

		/// <summary>
		/// A null width compares as false and so yields landscape. For example, a width of 1199.5
		/// gives portrait and 1200 gives landscape.
		/// </summary>
		public DelegateCommand<double?> CmdContentSizeChanged =>
			_CmdContentSizeChanged ?? (_CmdContentSizeChanged =
										   new DelegateCommand<double?>( pWidth =>
																			 IsPortrait =
																				 pWidth < 1200 ) ) ;

		public bool IsPortrait
		{
			get => _IsPortrait;
			protected set => SetProperty( ref _IsPortrait, value );
		}
		#endregion
		#region CmdToothSpot

		private DelegateCommand<ToothSpot> _CmdToothSpot;

		public DelegateCommand<ToothSpot> CmdToothSpot =>
			_CmdToothSpot ?? (_CmdToothSpot =
								  new DelegateCommand<ToothSpot>( ExecCmdToothSpot ) );

		/// <summary>
		/// Steps the spot's modifier from none to stump, neighbouring, implant and back to none. The implant is
		/// placed once its dialog confirms it.
		/// </summary>
		private void ExecCmdToothSpot( ToothSpot pSpot )
		{
			var jaw = ConfiguredOrder!.EditJaw!;
			var old = pSpot.Modifier;
			// The old modifier is removed first. Cancelling the implant dialog therefore leaves
			// the spot with no modifier, and any modifier other than none, Stump or Neighbouring
			// adds nothing.
			jaw.RemoveToothSpotModifier( old, pSpot );
			if (old == null)
				jaw.AddToothSpotModifier( new Stump(), pSpot );
			else if (old is Stump)
				jaw.AddToothSpotModifier( new Neighbouring(), pSpot );
			else if (old is Neighbouring)
				_DialogService.ShowDialog( "ImplantConfiguratorView", new DialogParameters
				{
					{ ImplantConfiguratorViewModel.PARAMETER_TOOTH_SPOT, pSpot },
					{ ImplantConfiguratorViewModel.PARAMETER_IMPLANT, new Implant() }
				}, r =>
				{
					// The dialog returns the same Implant it was given, read back under the shared
					// key, and that implant is placed only on OK.
					if (r.Result == ButtonResult.OK)
						jaw.AddToothSpotModifier( r.Parameters.GetValue<Implant>( ImplantConfiguratorViewModel.PARAMETER_IMPLANT ), pSpot );
				} );
		}
		#endregion
		#region CmdAddAttachment, CmdRemoveAttachment

		private DelegateCommand<AttachmentTypeBase> _CmdAddAttachment;

		/// <summary>
		/// Both attachment commands cast the order to OrderPrintCreatable, so a non-null order of
		/// any other type throws InvalidCastException. Each added attachment is a fresh instance
		/// from pType.Instantiate.
		/// </summary>
		public DelegateCommand<AttachmentTypeBase> CmdAddAttachment =>
			_CmdAddAttachment ?? (_CmdAddAttachment =
								  new DelegateCommand<AttachmentTypeBase>( pType =>
									  ((OrderPrintCreatable)ConfiguredOrder!).Attachments.Add( pType.Instantiate() ) ) );

		private DelegateCommand<AttachmentBase> _CmdRemoveAttachment;

		public DelegateCommand<AttachmentBase> CmdRemoveAttachment =>
			_CmdRemoveAttachment ?? (_CmdRemoveAttachment =
									 new DelegateCommand<AttachmentBase>( pAttachment =>
										 ((OrderPrintCreatable)ConfiguredOrder!).Attachments.Remove( pAttachment ) ) );

		#endregion

		#endregion
		#region IsForDesign

		private bool _IsForDesign;

		public bool IsForDesign
		{
			get => _IsForDesign;
			protected set => SetProperty( ref _IsForDesign, value );
		}
		#endregion
		#region IsPreviewLoading

		private bool _IsPreviewLoading;

		public bool IsPreviewLoading
		{
			get => _IsPreviewLoading;
			protected set => SetProperty( ref _IsPreviewLoading, value );
		}
		#endregion
		#region PreviewedMesh

		private MeshGeometry3D _PreviewedMesh;

		public MeshGeometry3D PreviewedMesh
		{
			get => _PreviewedMesh;
			protected set => SetProperty( ref _PreviewedMesh, value );
		}
		#endregion
		#region VariantFullVisibility

		public Visibility VariantFullVisibility => Visibility.Hidden;

		#endregion
		#region DentalQuadrantEnabled

		private bool[] _DentalQuadrantEnabled;

		/// <summary>
		/// Holds four flags in this order: bone 0 quadrants 0 and 1, then bone 1 quadrants 0 and 1.
		/// </summary>
		public bool[] DentalQuadrantEnabled
		{
			get => _DentalQuadrantEnabled;
			protected set => SetProperty( ref _DentalQuadrantEnabled, value );
		}
		#endregion

		#region Helpers

		/// <summary>
		/// Cancelling the file picker (a null result) keeps the slot's current file. Otherwise the
		/// old file in the slot is removed and the new scan takes the slot's scan type, with
		/// Overrides set; for example, slot 1 gets Catalogue.ScanTypes[1].
		/// </summary>
		private void ExecCmdAddAdditionalFile( int? pSlot )
		{
			var result = _FileService.SelectFileSynchronous<Scan>();
			if(result == null)
				return;
			TryRemoveAdditionalFile( pSlot!.Value );
			result.Type = Catalogue.ScanTypes[pSlot.Value];
			result.Overrides = true;

			ConfiguredOrder.Files.Add( result );
		}

		private void ExecCmdRemoveAdditionalFile( int? pSlot )
		{
			TryRemoveAdditionalFile( pSlot!.Value );
		}

		protected void TryRemoveAdditionalFile( int pSlot )
		{
			// AdditionalFilesAsList is indexed by slot, and a null entry removes nothing.
			var currentFile = ConfiguredOrder.AdditionalFilesAsList[pSlot];
			if (currentFile != null)
				ConfiguredOrder!.Files.Remove( currentFile );
		}
		private bool CanExecCmdAdditionalFile( int? pSlot )
		{
			if (!pSlot.HasValue)
				return false;
			// Only slots 0 and 1 are accepted, matching the indices used into Catalogue.ScanTypes
			// and AdditionalFilesAsList.
			if (pSlot.Value < 0 || pSlot.Value > 1)
				return false;
			if (ConfiguredOrder == null)
				return false;
			return true;
		}

		private void OnEditProcessPropertyChanged( object? sender,
			PropertyChangedEventArgs e )
		{
			if (e.PropertyName == nameof( OrderEditProcess.PreviewedFile ))
				UpdatePreview( EditProcess!.PreviewedFile );
		}

		protected override void OnConfiguredOrderChanged()
		{
			base.OnConfiguredOrderChanged();
			// CanExecCmdAdditionalFile depends on ConfiguredOrder being set, so both commands are
			// re-queried whenever the order changes.
			CmdAddAdditionalFile.RaiseCanExecuteChanged();
			CmdRemoveAdditionalFile.RaiseCanExecuteChanged();
		}

		private void OnQuadrantPropertyChanged( object? sender,
			PropertyChangedEventArgs e )
		{
			// A new array is built on every quadrant change. SetProperty compares arrays by
			// reference, so it raises the notification each time.
			DentalQuadrantEnabled = new bool[]
			{
				ConfiguredOrder!.EditJaw!.Bones[0].Quadrants[0].IsEnabled,
				ConfiguredOrder!.EditJaw!.Bones[0].Quadrants[1].IsEnabled,
				ConfiguredOrder!.EditJaw!.Bones[1].Quadrants[0].IsEnabled,
				ConfiguredOrder!.EditJaw!.Bones[1].Quadrants[1].IsEnabled
			};
		}

		protected override void OnOrderPropertyChanged( object? sender,
			PropertyChangedEventArgs e )
		{
			base.OnOrderPropertyChanged( sender, e );
			// IsForDesign follows the order type only on Type notifications: it is true for every
			// type except Designed.
			if (e.From( nameof( ConfiguredOrder.Type ) ))
				IsForDesign = ConfiguredOrder.Type != OrderTypes.Designed;
		}

		/// <summary>
		/// Shared by successive UpdatePreview calls so that each call can cancel the import started
		/// by the one before.
		/// </summary>
		protected CancellationTokenSource _PreviewCancellation = new CancellationTokenSource();

		protected async void UpdatePreview( FileMeta? pTo )
		{
			// Any earlier import is cancelled through the shared source before the mesh is
			// cleared. A file that is not a Scan, including null, leaves no mesh and no loading
			// state.
			CancellationTokenSourceExtensions.CancelReuse( ref _PreviewCancellation );
			PreviewedMesh = null;
			if (!(pTo is Scan scan))
			{
				IsPreviewLoading = false;
				return;
			}

			try
			{
				IsPreviewLoading = true;
				PreviewedMesh = await PolyhedronExchange.ImportAsync( scan,
					_PreviewCancellation.Token );
				// Reached only when the import completes without being cancelled.
				IsPreviewLoading = false;
			}
			catch (OperationCanceledException)
			{
				// superseded by a newer preview, which shows its own loading state
			}
			catch (Exception e)
			{
				IsPreviewLoading = false;
				ExceptionErrorHandling.DealMessageError( e );
			}
		}

		#endregion
	}
}
