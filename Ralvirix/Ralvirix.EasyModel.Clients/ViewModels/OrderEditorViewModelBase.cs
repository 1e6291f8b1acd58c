/*
 * Base for region pages that edit an order of a required type together with its OrderEditProcess.
 * Before navigation it reads both from the Order and EditProcess parameters and passes each one to
 * Require. While the page is navigated to, it forwards the order's property changes to
 * OnOrderPropertyChanged. Saving asks the edit process to stop.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using Ralvirix.EasyModel.Models;
using Ralvirix.Environment.Mvvm;
using at2.DotNet;

namespace Ralvirix.EasyModel.Clients.ViewModels
{
	public class OrderEditorViewModelBase<RequiredOrderType>
		: RegionViewModelBase
	where RequiredOrderType : OrderBase
	{
		private RequiredOrderType _Order;

		public RequiredOrderType ConfiguredOrder
		{
			get => _Order;
			// Only PrepareNavigatingTo uses this private setter. SetProperty calls
			// OnConfiguredOrderChanged after a changed value is stored, which lets subclasses
			// re-query their commands.
			private set => SetProperty( ref _Order, value, OnConfiguredOrderChanged );
		}

		protected OrderEditProcess? EditProcess { get; private set; }

		private DelegateCommand _CmdSave;

		public DelegateCommand CmdSave =>
			_CmdSave ?? ( _CmdSave = new DelegateCommand( ExecCmdSave ) );

		protected IEventAggregator _EventAggregator;

		protected virtual void ExecCmdSave()
		{
			EditProcess!.RequestStop();
		}

		#region Lifecycle

		public OrderEditorViewModelBase( IEventAggregator eventAggregator )
		{
			_EventAggregator = eventAggregator;
		}

		protected override void PrepareNavigatingTo( NavigationContext navigationContext )
		{
			base.PrepareNavigatingTo( navigationContext );
			ConfiguredOrder = navigationContext.Parameters.GetValue<RequiredOrderType>( "Order" );
			ExceptionErrorHandling.Require( ConfiguredOrder, nameof(ConfiguredOrder) );
			EditProcess = navigationContext.Parameters.GetValue<OrderEditProcess>( "EditProcess" );
			ExceptionErrorHandling.Require( EditProcess, nameof( EditProcess ) );
		}

		protected override void OnNavigatedToSafe( NavigationContext navigationContext )
		{
			base.OnNavigatedToSafe( navigationContext);
			// Subscribed after the base's navigation handling and removed before it in
			// OnNavigatedFromSafe; subclasses follow the same order around their own
			// subscriptions.
			ConfiguredOrder.Subscribe( OnOrderPropertyChanged, true );
		}

		protected override void OnNavigatedFromSafe(NavigationContext navigationContext)
		{
			ConfiguredOrder.Unsubscribe(OnOrderPropertyChanged);
			base.OnNavigatedFromSafe(navigationContext);
		}

		#endregion

		#region Event handlers

		protected virtual void OnOrderPropertyChanged( object? sender, System.ComponentModel.PropertyChangedEventArgs e )
		{
		}

		protected virtual void OnConfiguredOrderChanged()
		{
		}

		#endregion
	}
}
