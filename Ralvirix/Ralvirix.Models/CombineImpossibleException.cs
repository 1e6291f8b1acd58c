namespace Ralvirix.Models
{
    /// <summary>
    /// A part could not be combined with the model; shown to the user as an info.
    /// </summary>
    public class CombineImpossibleException : InfoExceptionBase
    {
        public CombineImpossibleException()
            : base("Kombination nicht möglich", "Das Teil lässt sich so nicht mit dem Modell verbinden. Bitte Position oder Parameter ändern.")
        {
        }
    }
}
