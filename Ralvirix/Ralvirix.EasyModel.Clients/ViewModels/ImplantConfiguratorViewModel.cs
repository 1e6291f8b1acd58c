/*
 * Backs a modal dialog that edits one implant for one tooth spot. The opener supplies the spot and
 * the implant under the two parameter keys. The dialog shows the spot's name and watches the
 * implant's Manufacturer to switch between the two detail modes. On confirm it validates the
 * implant and hands the same object back under the implant key with an OK result.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using Ralvirix.EasyModel.Models;
using Ralvirix.EasyModel.Localization;
using System;
using System.ComponentModel;

using at2.DotNet;
using Ralvirix.Environment.Mvvm;

namespace Ralvirix.EasyModel.Clients.ViewModels
{
	/// <summary>
	/// Interaction logic for ImplantConfiguratorView.xaml
	/// </summary>
	public class ImplantConfiguratorViewModel : ViewModelBase,
		IDialogAware
	{
		public const string PARAMETER_TOOTH_SPOT = "spot";
		public const string PARAMETER_IMPLANT = "implant";
		/// <summary>
		/// Mode takes one of these two values and starts at known details.
		/// </summary>
		public static int MODE_KNOWN_DETAILS = 0;
		public static int MODE_UNKNOWN_DETAILS = 1;

		private Implant? _ConfiguredImplant;

		public Implant? ConfiguredImplant
		{
			get => _ConfiguredImplant;
			set => SetProperty( ref _ConfiguredImplant, value );
		}

		private string? _ToothSpotName;

		public string? ToothSpotName
		{
			get => _ToothSpotName;
			set => SetProperty( ref _ToothSpotName, value );
		}

		private int _Mode =
			MODE_KNOWN_DETAILS;

		public int Mode
		{
			get => _Mode;
			protected set => SetProperty( ref _Mode, value );
		}

		private DelegateCommand _CmdConfirm;

		public DelegateCommand CmdConfirm =>
			_CmdConfirm ?? (_CmdConfirm =
								new DelegateCommand( ExecCmdConfirm ) );

		private void ExecCmdConfirm()
		{
			// Validation is switched on before Error is read. If there are errors, the dialog
			// stays open with validation still on; only an implant without errors stops validation
			// and closes the dialog.
			ConfiguredImplant!.StartValidation();
			if (!string.IsNullOrEmpty( ConfiguredImplant.Error ))
				return;

			ConfiguredImplant.StopValidation();

			var result = new DialogResult( ButtonResult.OK );
			// The caller reads the confirmed implant back from the result under this key.
			result.Parameters.Add( PARAMETER_IMPLANT, ConfiguredImplant );
			RequestClose?.Invoke( result );
		}


		public string Title => Strings.OrderConfigurator_ImplantDialogue_Header;

		public event System.Action<IDialogResult>? RequestClose;

		public bool CanCloseDialog() => true;

		public void OnDialogClosed()
		{
			ConfiguredImplant?.Unsubscribe( OnImplantPropertyChanged );
		}

		public void OnDialogOpened( IDialogParameters parameters )
		{
			try
			{
				ToothSpot? spot = null;
				Implant? implant = null;
				// Each key is checked through Require with a description. Anything thrown in this
				// block is reported, and the dialog then closes with a null result instead of a
				// DialogResult.
				ExceptionErrorHandling.Require( parameters
				   .TryGetValue( PARAMETER_TOOTH_SPOT, out spot ), "get PARAMETER_TOOTH_SPOT successful" );
				ExceptionErrorHandling.Require( parameters
				   .TryGetValue( PARAMETER_IMPLANT, out implant ), "get PARAMETER_IMPLANT successful" );
				ConfiguredImplant = implant!;
				ToothSpotName = spot!.Name;
				// Paired with Unsubscribe in OnDialogClosed, which skips a ConfiguredImplant that
				// was never set.
				ConfiguredImplant!.Subscribe( OnImplantPropertyChanged, true );
			}
			catch (Exception e)
			{
				ExceptionErrorHandling.DealMessageError( e );
				RequestClose?.Invoke( null! );
			}
		}

		private void OnImplantPropertyChanged( object? sender, PropertyChangedEventArgs e )
		{
			// Only Manufacturer changes matter: AnyOtherManufacturer selects MODE_UNKNOWN_DETAILS
			// (1), and any other manufacturer selects MODE_KNOWN_DETAILS (0).
			if (ChangedExtensions.From( e, "Manufacturer" ))
				Mode = ConfiguredImplant!.Manufacturer is AnyOtherManufacturer
					? MODE_UNKNOWN_DETAILS
					: MODE_KNOWN_DETAILS;
		}
	}
}
