/*
 * Shows an InteractionBase in a modal Prism dialog registered as "DialogueDefaultView" and ignores
 * the dialog's result.
 */
using Prism.Regions;
using Prism.Services.Dialogs;
using Ralvirix.Models;

namespace Ralvirix.Services
{
  public interface IPushyInteractionsService
  {
    void RunInteraction(InteractionBase p);
  }

  public class PushyInteractionsService : IPushyInteractionsService
  {
    #region Fields

    protected IDialogService _DialogService;

    #endregion  //Fields

    #region Constructor

    public PushyInteractionsService(IDialogService dialogService)
    {
      _DialogService = dialogService;
    }

    #endregion //Constructor


    public void RunInteraction(InteractionBase p)
    {
      DialogParameters parameters = new DialogParameters();
      // The dialog's view model has to read the interaction back under this same key "i".
      parameters.Add("i", p);

      _DialogService.ShowDialog("DialogueDefaultView", parameters, pResult => { });
    }
  }
}
