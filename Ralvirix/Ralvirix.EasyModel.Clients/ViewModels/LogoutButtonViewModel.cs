/*
 * Drives the logout button and keeps a login prompt coming back. Logging out goes through the user
 * service. The user UI service's login flow starts again whenever the button's view loads, or when
 * the authentication info reports IsAuthenticated changing to false.
 */
using Prism.Commands;
using Prism.Events;
using System.ComponentModel;
using Ralvirix.EasyModel.Services;

using at2.DotNet;
using Ralvirix.Environment.Mvvm;

namespace Ralvirix.EasyModel.Clients.ViewModels
{
	/// <summary>
	/// Interaction logic for LogoutButton.xaml
	/// </summary>
	public class LogoutButtonViewModel : ViewModelBase
	{
		protected IUserService _userService;
		protected IEventAggregator _EventAggregator;
		protected Services.IUserUiService _userUiService;

		public LogoutButtonViewModel(
			IUserService userService
			, Services.IUserUiService userUiService
			, IEventAggregator eventAggregator
		)
		{
			_userService = userService;
			_EventAggregator = eventAggregator;
			_userUiService = userUiService;
			_userService.AuthenticationInfo.PropertyChanged +=
				OnAuthPropertyChanged;
		}

		private DelegateCommand logoutCommand;

		public DelegateCommand LogoutCommand =>
			logoutCommand ?? (logoutCommand =
								  new DelegateCommand( ExecLogoutCommand,
											  CanExecLogoutCommand ) );

		protected virtual void ExecLogoutCommand()
		{
			_userService.Logout();
		}

		protected virtual bool CanExecLogoutCommand()
		{
			// Re-evaluated only when IsAuthenticated changes, through RaiseCanExecuteChanged in
			// OnAuthPropertyChanged.
			return _userService.AuthenticationInfo.IsAuthenticated;
		}

		private DelegateCommand _CmdLoaded;
		public DelegateCommand CmdLoaded => _CmdLoaded ?? (_CmdLoaded =
															   new DelegateCommand( ExecCmdLoaded ) );

		private void ExecCmdLoaded()
		{
			// Starts the login flow each time the bound view raises its loaded event, whatever the
			// current authentication state is.
			_userUiService.StartLogin();
		}

		#region Lifecycle

		public override void Destroy()
		{
			_userService.AuthenticationInfo.PropertyChanged -=
				OnAuthPropertyChanged;
			base.Destroy();
		}

		#endregion
		#region Event handlers

		private void OnAuthPropertyChanged( object? sender,
			PropertyChangedEventArgs e )
		{
			// The property name is matched as a literal string, so only IsAuthenticated changes
			// refresh the command or restart login.
			if (e.PropertyName == "IsAuthenticated")
			{
				LogoutCommand.RaiseCanExecuteChanged();
				if (!_userService.AuthenticationInfo.IsAuthenticated)
				{
					_userUiService.StartLogin();
				}
			}
		}

		#endregion
	}
}
