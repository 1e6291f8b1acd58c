/*
 * Opens the login dialog through Prism's dialog service and turns a cancelled login into an
 * UnauthorizedAccess publication, with OnDialogueResult as the callback for the closed dialog.
 */
using System;

using at2.DotNet;

using Prism.Events;
using Prism.Services.Dialogs;

using Ralvirix.Environment.Events;
using Ralvirix.EasyModel.Services;

namespace Ralvirix.EasyModel.Clients.Services
{
    /// <summary>
    /// Shows the login dialog. Cancelling it is announced as an UnauthorizedAccess event, and any
    /// other result publishes nothing.
    /// </summary>
    public class UserUiService
        :
        IUserUiService
    {
        private IDialogService _dialogService;
        private IUserService _userService;
        private UnauthorizedAccess _unauthorizedAccessEvent;

        public UserUiService(
            IDialogService dialogService,
            IUserService userService,
            IEventAggregator eventAggregator)
        {
            _dialogService = dialogService;
            _userService = userService;
            // The event is looked up once here and reused for every publish.
            _unauthorizedAccessEvent = eventAggregator.GetEvent<Ralvirix.Environment.Events.UnauthorizedAccess>();
        }

        public void StartLogin()
        {
            // The dialog is found by its registered name, and no parameters are passed to it.
            _dialogService.ShowDialog("LoginDialogueView", null, OnDialogueResult);
        }

        private void OnDialogueResult(IDialogResult result)
        {
            if (result.Result == ButtonResult.Cancel)
            {
                // Publish carries no payload, so subscribers learn only that the login was
                // cancelled.
                _unauthorizedAccessEvent.Publish();
            }
            else if (result.Result == ButtonResult.OK)
            {

            }
        }
    }
}
