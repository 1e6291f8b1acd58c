/*
 * Owns the list of GltfBuffer objects, each identified by a Uri, and exposes them as glTF schema
 * Buffer records. GetOrCreateBuffer reuses a buffer with a matching Uri or appends a new one, so
 * all views that name the same file share one buffer. SetIndex numbers buffers by their position
 * in the list, which is also the order GetBuffers uses. SaveFiles and EmbedFiles hand each buffer,
 * in turn, a request to write itself to a folder or to embed itself.
 */
using System.Collections.Generic;
using glTFLoader.Schema;
using System.Runtime.CompilerServices;

namespace CALVINEX.GltfExport
{
    // managing buffer construct, mesh, texture buffers
    public class GltfBuffers
    {
        private readonly List<GltfBuffer> m_buffers = new List<GltfBuffer>();

        public int Count
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_buffers.Count; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GltfBuffer CreateBuffer( string uri )
        {
            var newBuffer = new GltfBuffer( uri );
            m_buffers.Add( newBuffer );
            return newBuffer;
        }

        // writes buffers on disk in the given folder
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SaveFiles( string directoryPath )
        {
            foreach( var b in m_buffers )
                b.SaveFile( directoryPath );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EmbedFiles()
        {
            foreach ( var b in m_buffers )
                b.EmbedBuffer();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] GetBuffer()
        {
            // Only the first buffer is checked. If there are no buffers, or the first buffer has a
            // non-empty Uri, the result is null even when a later buffer has no Uri.
            if ( m_buffers.Count > 0 && string.IsNullOrEmpty( m_buffers[0].Uri ) )
                return m_buffers[0].GetData();
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Buffer[] GetBuffers()
        {
            var bufferList = new List<Buffer>( m_buffers.Count );
            foreach ( var b in m_buffers )
            {
                var schemaBuffer = new Buffer();
                // Uri and ByteLength are read when this is called, so data added afterwards does
                // not appear in the returned records.
                schemaBuffer.Uri = b.Uri;
                schemaBuffer.ByteLength = b.ByteLength;
                bufferList.Add( schemaBuffer );
            }
            return bufferList.ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GltfBuffer GetOrCreateBuffer( string fileName )
        {
            GltfBuffer res = null;
            foreach( var b in m_buffers )
            {
                // The comparison is exact and case-sensitive, and the first match wins; a null
                // fileName matches a buffer whose Uri is null.
                if( b.Uri == fileName )
                {
                    res = b;
                    break;
                }
            }
            // When nothing matches, a new buffer is appended, so the next call with the same name
            // returns it instead of creating another.
            return res ?? CreateBuffer( fileName );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetIndex()
        {
            int index = 0;
            foreach ( var b in m_buffers )
                b.SetIndex(index++);
        }
    }
}
