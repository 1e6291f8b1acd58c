using Prism.Ioc;
using Prism.Modularity;
using Ralvirix.UiShared.Views;



namespace Ralvirix.UiShared
{
  public class PushyInteractionsModule : IModule
  {
    /// <summary>
    /// There is nothing to set up once the container has been built.
    /// </summary>
    public void OnInitialized ( IContainerProvider containerProvider ) {}
  }
}
