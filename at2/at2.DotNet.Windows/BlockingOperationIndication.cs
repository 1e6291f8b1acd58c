using System.Windows.Input;

namespace at2.DotNet.Windows
{
    /// <summary>
    /// Shows the wait cursor while the UI thread is blocked: Do() before the blocking work, Alive() from a
    /// timer tick, which runs only once the dispatcher is free again, clears it.
    /// </summary>
    public static class BlockingOperationIndication
    {
        static bool _Shown;

        public static void Do()
        {
            _Shown = true;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public static void Alive()
        {
            if (!_Shown)
                return;
            _Shown = false;
            Mouse.OverrideCursor = null;
        }
    }
}
