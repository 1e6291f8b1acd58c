using System;
using System.Windows.Input;

namespace at2.DotNet.Windows
{
    /// <summary>
    /// Shows the wait cursor while the UI thread is blocked: Do() before the blocking work, Alive() from a
    /// timer tick, which runs only once the dispatcher is free again, clears it. Both are reported as a start and an end.
    /// </summary>
    public static class BlockingOperationIndication
    {
        static bool _Shown;

        public static event Action<ProgressUpdateValueBase> Reported;

        public static void Do()
        {
            _Shown = true;
            Mouse.OverrideCursor = Cursors.Wait;
            Reported?.Invoke(new ProgressStart());
        }

        public static void Alive()
        {
            if (!_Shown)
                return;
            _Shown = false;
            Mouse.OverrideCursor = null;
            Reported?.Invoke(new ProgressEnd());
        }
    }
}
