/*
 * Base for glTF items that carry a position index; the index starts at -1 until SetIndex assigns
 * one.
 */
namespace CALVINEX.GltfExport
{
    public class GltfBaseItem
    {
        private int index;

        public GltfBaseItem()
        {
            index = -1;
        }

        public int Index
        {
            get => index;
            private set => index = value;
        }

        public void SetIndex(int index)
        {
            this.Index = index;
        }
    }
}
