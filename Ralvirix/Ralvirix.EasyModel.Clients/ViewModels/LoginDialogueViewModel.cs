using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using System.ComponentModel;
using Ralvirix.EasyModel.Services;
using Ralvirix.Models;

using at2.DotNet;
using at2.DotNet.Windows;
using Ralvirix.Environment.Mvvm;

namespace Ralvirix.EasyModel.Clients.ViewModels
{
	/// <summary>
	/// Interaction logic for LoginDialogueView.xaml
	/// </summary>
	public class LoginDialogueViewModel : ViewModelBase,
		IDialogAware
	{
		protected enum eState
		{
			ENTERING_DATA
			, LOGGING_IN
		}

		protected eState _State = eState.ENTERING_DATA;
		protected ButtonResult _ButtonResult = ButtonResult.None;
		protected IUserService _UserService;
		public Authentication Auth { get; }

		public LoginDialogueViewModel(
			IUserService userService
		)
		{
			_UserService = userService;
			Auth = userService.AuthenticationInfo;
			// Auth belongs to the user service and outlives this dialog. Destroy removes this
			// handler again.
			Auth.PropertyChanged += OnAuthChanged;
		}

		#region Commands

		private DelegateCommand _CmdLogin;

		public DelegateCommand CmdLogin =>
			_CmdLogin ?? (_CmdLogin =
							 new DelegateCommand( ExecCmdLogin, CanExecCmdLogin ) );

		protected virtual void ExecCmdLogin()
		{
			StartLogin();
		}

		private bool CanExecCmdLogin() => _State != eState.LOGGING_IN;

		protected async void StartLogin()
		{
			// Stops a second login from starting while one is running. CanExecCmdLogin also
			// disables the button during the same state.
			if (_State != eState.ENTERING_DATA)
				return;

			_State = eState.LOGGING_IN;
			CmdLogin.RaiseCanExecuteChanged();
			BlockingOperationIndication.Do();
			await _UserService.LoginAsync();
			// After LoginAsync, validation runs once. A non-empty Error, or a login that left the user
			// signed out, returns to data entry and re-enables the button so the user can retry.
			Auth.ValidateOnce();
			if (!string.IsNullOrEmpty( Auth.Error ) || !Auth.IsAuthenticated)
			{
				_State = eState.ENTERING_DATA;
				CmdLogin.RaiseCanExecuteChanged();
				return;
			}

			// The dialog closes with OK only after a login without errors.
			_ButtonResult = ButtonResult.OK;
			RequestClose?.Invoke( new DialogResult( _ButtonResult ) );
		}

		private DelegateCommand _CmdCancel;

		// Closing with Cancel is the user's refusal to log in: UserUiService announces UnauthorizedAccess, and the main window shuts the program down.
		public DelegateCommand CmdCancel =>
			_CmdCancel ?? (_CmdCancel =
							  new DelegateCommand( () => RequestClose?.Invoke( new DialogResult( _ButtonResult = ButtonResult.Cancel ) ) ) );

		#endregion
		#region IDialogAware

		public event System.Action<IDialogResult> RequestClose;

		public string Title => "Login";

		public bool CanCloseDialog() => true;

		public void OnDialogClosed()
		{
		}

		public void OnDialogOpened( IDialogParameters parameters )
		{
		}

		#endregion
		#region Lifecycle

		public override void Destroy()
		{
			Auth.PropertyChanged -= OnAuthChanged;
			base.Destroy();
		}

		#endregion
		#region Event handlers

		private void OnAuthChanged( object? sender, PropertyChangedEventArgs e )
		{
		}

		#endregion
	}
}
