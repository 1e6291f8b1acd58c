using System;

namespace at2.DotNet
{
    /// <summary>
    /// Reports errors and infos as text lines to whoever listens (the program routes them to its log), and checks
    /// requirements.
    /// </summary>
    public static class ExceptionErrorHandling
    {
        public static event Action<string> InfoLine;
        public static event Action<string> ErrorLine;

        public static void MessageInfo(string pText)
        {
            Emit(InfoLine, pText);
        }

        public static void MessageError(string pText)
        {
            Emit(ErrorLine, pText);
        }

        /// <summary>
        /// Reports the exception with its stack; never throws.
        /// </summary>
        public static void DealMessageError(Exception pException)
        {
            MessageError(pException?.ToString());
        }

        public static void DealMessageInfo(Exception pException)
        {
            MessageInfo(pException?.Message);
        }

        /// <summary>
        /// Throws, naming what is required, unless the condition holds.
        /// </summary>
        public static void Require(bool pCondition, string pWhat)
        {
            if (!pCondition)
                throw new InvalidOperationException("Requirement failed: " + pWhat);
        }

        /// <summary>
        /// Throws, naming what is required, when the value is null (or a boxed false).
        /// </summary>
        public static void Require(object pValue, string pWhat)
        {
            Require(pValue != null && !(pValue is false), pWhat);
        }

        static void Emit(Action<string> pLine, string pText)
        {
            try { pLine?.Invoke(pText); }
            catch { }
        }
    }

    public static class ExceptionExtensions
    {
        public static void DealMessageError(this Exception pException)
        {
            ExceptionErrorHandling.DealMessageError(pException);
        }

        public static void DealMessageInfo(this Exception pException)
        {
            ExceptionErrorHandling.DealMessageInfo(pException);
        }

        public static void Require<T>(this T pValue, string pWhat)
        {
            ExceptionErrorHandling.Require(pValue, pWhat);
        }
    }
}
