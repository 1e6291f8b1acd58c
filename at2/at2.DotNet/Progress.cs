using System;

namespace at2.DotNet
{
    /// <summary>
    /// A progress report: FractionDone from 0 to 1; 0 or less marks a start.
    /// </summary>
    public class ProgressUpdateValueBase
    {
        public double FractionDone { get; set; }

        public ProgressUpdateValueBase Copy()
        {
            return (ProgressUpdateValueBase)MemberwiseClone();
        }
    }

    public class ProgressUpdateValue_Text : ProgressUpdateValueBase
    {
        public ProgressUpdateValue_Text(string pStateDescription)
        {
            StateDescription = pStateDescription;
        }

        public string StateDescription { get; set; }
    }

    public class ProgressStart : ProgressUpdateValueBase
    {
    }

    public class ProgressUpdate : ProgressUpdateValueBase
    {
        public ProgressUpdate(long pDone, int pTotal)
        {
            FractionDone = pTotal > 0 ? (double)pDone / pTotal : 0;
        }
    }

    public class ProgressEnd : ProgressUpdateValueBase
    {
        public ProgressEnd()
        {
            FractionDone = 1;
        }
    }

    /// <summary>
    /// Progress&lt;ProgressUpdateValueBase&gt; under a short name: reports reach the handler on the creating context.
    /// </summary>
    public class Progress : Progress<ProgressUpdateValueBase>
    {
        public Progress(Action<ProgressUpdateValueBase> pHandler) : base(pHandler)
        {
        }
    }

    /// <summary>
    /// Reports an operation of Steps steps to a target (which may be null): the start when created, the fraction
    /// done after each StepDone, and the end when disposed. Each report is a copy of the given value, else of
    /// the template.
    /// </summary>
    public class ProgressReporter<T> : IDisposable where T : ProgressUpdateValueBase
    {
        readonly IProgress<T> _Target;
        readonly T _Template;
        int _Done;
        bool _Disposed;

        public ProgressReporter(IProgress<T> pTarget, T pTemplate)
        {
            _Target = pTarget;
            _Template = pTemplate;
            Report(null, 0);
        }

        public int Steps { get; set; } = 1;

        public void StepDone(T pValue)
        {
            _Done++;
            Report(pValue, Steps > 0 ? Math.Min(1.0, (double)_Done / Steps) : 1);
        }

        public void Dispose()
        {
            if (_Disposed)
                return;
            _Disposed = true;
            Report(null, 1);
        }

        void Report(T pValue, double pFraction)
        {
            T lValue = ((pValue ?? _Template)?.Copy() ?? new ProgressUpdateValueBase()) as T;
            if (_Target == null || lValue == null)
                return;
            lValue.FractionDone = pFraction;
            _Target.Report(lValue);
        }
    }
}
