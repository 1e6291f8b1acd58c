namespace Ralvirix.Models
{
    /// <summary>
    /// Represents an interaction that is displayed in a dialog box with OK and Cancel options.
    /// If a selectable choice is made, the string containing that choice is returned.
    /// </summary>
    public class Choose : InteractionBase
    {
        /// <summary>
        /// The selectable options offered in the dialog.
        /// </summary>
        public string[] Choices { get; set; }
        /// <summary>
        /// Holds the chosen option; it stays null when nothing was chosen.
        /// </summary>
        public string? Chosen { get; set; }
    }
}
