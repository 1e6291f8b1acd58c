/*
 * Dialog view model that shows an interaction passed in through the dialog parameters and closes
 * with OK once the user picks a command. OnDialogOpened reads the interaction under key "i".
 * CmdChosen stores the chosen string on it when it is a Choose, then raises RequestClose. Errors
 * in either step go to the shared message handler and are not rethrown.
 */
using System;
using System.Windows.Input;
using at2.DotNet;
using Prism.Commands;
using Prism.Regions;
using Prism.Services.Dialogs;
using Ralvirix.Environment.Mvvm;
using Ralvirix.Models;



namespace Ralvirix.UiShared.ViewModels
{
  public class DialogueDefaultViewModel : ViewModelBase, IDialogAware
  {
    public const string PARAMETER_INTERACTION = "i";

    InteractionBase    _Interaction;
    DelegateCommand<string> _CmdChosen;


    public InteractionBase Interaction
    {
      get => _Interaction;
      protected set => SetProperty ( ref _Interaction, value );
    }

    public string Title
      => Interaction?.WindowTitle;

    public DelegateCommand<string> CmdChosen
      => _CmdChosen
      ?? ( _CmdChosen = new DelegateCommand<string> ( ExecCmdChosen ) );

    void ExecCmdChosen ( string obj )
    {
      try
      {
        if ( Interaction is Choose choose )
          choose.Chosen = obj;

        RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
      }
      catch ( Exception e )
      {
        ExceptionErrorHandling.DealMessageError(e);
      }
    }


    public event Action<IDialogResult> RequestClose;

    public void OnDialogOpened ( IDialogParameters parameters )
    {
      // Clears any application-wide cursor override so the dialog shows the normal pointer.
      Mouse.OverrideCursor = null;

      try
      {
        Interaction = parameters.GetValue<InteractionBase>(PARAMETER_INTERACTION);
        
        ExceptionErrorHandling.Require(Interaction, nameof(Interaction));
      }
      catch ( Exception e )
      {
        ExceptionErrorHandling.DealMessageError(e);
      }
    }

    public bool CanCloseDialog()
    {
      // Closing is never vetoed.
      return true;
    }

    public void OnDialogClosed()
    {
    }
  }
}
