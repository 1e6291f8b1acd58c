namespace Ralvirix.EasyModel.Clients.Services
{
    /// <summary>
    /// Asks the user to log in.
    /// </summary>
    public interface IUserUiService
    {
        void StartLogin();
    }
}
