namespace Ralvirix.Models
{
    /// <summary>
    /// The mesh library could not create a part; shown to the user as an info.
    /// </summary>
    public class ExternalCreateFailedException : InfoExceptionBase
    {
        public ExternalCreateFailedException()
            : base("Erstellung fehlgeschlagen", "Das Teil konnte aus der Präparationsgrenze nicht erstellt werden. Bitte die Grenze prüfen.")
        {
        }
    }
}
