namespace Ralvirix.Models
{
    /// <summary>
    /// Represents an interaction that is displayed in a dialog box where the user must acknowledge the message with a click on OK.
    /// </summary>
    public class Info : InteractionBase
    {
        /// <summary>
        /// The only option is acknowledging with OK.
        /// </summary>
        public string[] Choices { get; } = { "OK" };
    }
}
