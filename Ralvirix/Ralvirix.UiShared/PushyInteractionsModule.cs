/*
 * Prism module that registers the pushy-interactions service as one shared singleton and registers
 * DialogueDefaultView as a dialog. It does nothing once it is initialized.
 */
using Prism.Ioc;
using Prism.Modularity;
using Ralvirix.Services;
using Ralvirix.UiShared.Views;



namespace Ralvirix.UiShared
{
  public class PushyInteractionsModule : IModule
  {
    public void RegisterTypes ( IContainerRegistry containerRegistry )
    {
      containerRegistry.RegisterSingleton<IPushyInteractionsService, PushyInteractionsService>();
      containerRegistry.RegisterDialog<DialogueDefaultView>();
    }

    public void OnInitialized ( IContainerProvider containerProvider ) {}
  }
}
