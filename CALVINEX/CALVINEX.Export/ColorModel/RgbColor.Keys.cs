namespace ColorModel
{
    internal partial class RgbColor
    {
        /// <param name="textureRoot">Folder onto which texture paths under the library prefix are rebased.</param>
        public RgbColor(string textureRoot)
        {
            this.textureRoot = textureRoot;
        }

        /// <summary>
        /// A component's own appearance (CreateFromComponent) wins over the bodies and faces below it.
        /// </summary>
        public bool HasOwnerData => IsLocked;

        public bool OverridesFaces => IsLocked;

        /// <summary>
        /// Only a document's material (CreateFromModelDoc) is visible as such.
        /// </summary>
        public bool IsSuppressed => !IsVisible;

        /// <summary>
        /// Equal colours share one Index, so faces are grouped and sorted by it.
        /// </summary>
        public int GroupKey => Index;

        public int SortKey => Index;
    }
}
