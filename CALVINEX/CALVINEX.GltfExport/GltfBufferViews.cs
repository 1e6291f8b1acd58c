/*
 * Keeps an ordered list of buffer views, each tied to a GltfBuffer obtained through the shared
 * GltfBuffers, and converts them into glTF schema BufferView records. Callers get a buffer with
 * GetOrCreateBuffer, add a view with CreateBufferView and then fill it through the view's SetData.
 * SetIndex numbers the views by list position, and GetBufferViews copies each view's buffer index,
 * offset and length in that same order.
 */
using System.Collections.Generic;
using glTFLoader.Schema;
using System.Runtime.CompilerServices;

namespace CALVINEX.GltfExport
{
    // managing bufferViews for each array accessors
    public class GltfBufferViews
    {
        /// <summary>
        /// Shared buffer collection; this class only forwards buffer lookups to it.
        /// </summary>
        private readonly GltfBuffers           m_buffers;
        private readonly List<GltfBufferView>  m_bufferViews;

        public List<GltfBufferView> BufferViews
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_bufferViews; }
        }

        public int Count
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return BufferViews.Count; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GltfBufferViews( GltfBuffers buffers )
        {
            m_buffers     = buffers;
            m_bufferViews = new List<GltfBufferView>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GltfBufferView CreateBufferView( GltfBuffer buffer )
        {
            var newView = new GltfBufferView( buffer );
            BufferViews.Add( newView );
            return newView;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BufferView[] GetBufferViews()
        {
            // Output follows creation order, so array position i matches the value SetIndex passes
            // to view i.
            var viewList = new List<BufferView>( BufferViews.Count );
            foreach ( var view in BufferViews )
            {
                var schemaView = new BufferView();
                // The buffer's Index is copied as it is, not looked up from any list here.
                schemaView.Buffer     = view.Buffer.Index;
                schemaView.ByteOffset = view.ByteOffset;
                schemaView.ByteLength = view.ByteLength;
                viewList.Add( schemaView );
            }
            return viewList.ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GltfBuffer GetOrCreateBuffer( string fileName )
        {
            return m_buffers.GetOrCreateBuffer( fileName );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIndex()
        {
            // Views are numbered from zero in creation order; for example, three views get 0, 1
            // and 2.
            int index = 0;
            foreach ( var b in BufferViews )
                b.SetIndex(index++);
        }
    }
}
