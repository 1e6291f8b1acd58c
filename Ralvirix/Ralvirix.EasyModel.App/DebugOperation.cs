using Prism;
using Ralvirix.Environment.Events;
using Ralvirix.Models;
using Ralvirix.Services;


namespace Ralvirix.EasyModel.App
{
    //*******************************
    public static class DebugOperation
    //*******************************
    {
        //*******************************
        public static void Exec(PrismApplicationBase context)
        //*******************************
        {
        }
    }
}
