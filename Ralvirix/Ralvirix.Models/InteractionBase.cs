namespace Ralvirix.Models
{
    /// <summary>
    /// Considered abstract, is subclassed for the display of an Info (OK), Confirm(OK | Cancel) and Choose (one of many) dialog.
    /// </summary>
    public class InteractionBase
    {
        public string? Headline { get; set; } = "";
        public string? Description { get; set; } = "";
        public bool LongDescription { get; set; }
        public double MaxWidth { get; set; } = 1280;

        private string? _WindowTitle;
        /// <summary>
        /// Falls back to the headline when no explicit title is set or the title is empty.
        /// </summary>
        public string? WindowTitle { get
            {
                if (string.IsNullOrEmpty(_WindowTitle))
                    return Headline;
                return _WindowTitle;
            }
            set { _WindowTitle = value; } }
    }
}
