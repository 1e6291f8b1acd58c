using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace CALVINEX.GltfExport
{
    /// contain a part of loaded buffer reserved for a single GltfArray
    public class GltfBufferView : GltfBaseItem
    {
        private readonly GltfBuffer            m_gltfBuffer;
        private          int                   m_byteLength;
        private          int                   m_byteOffset;


        [MethodImpl(MethodImplOptions.NoInlining)]
        public GltfBufferView( GltfBuffer buffer )
        {
            m_gltfBuffer = buffer;
        }

        public GltfBuffer Buffer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_gltfBuffer; }
        }
        // Indicates the length of the buffer view in bytes
        public int ByteLength
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_byteLength; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { m_byteLength = value; }
        }
        // Indicates the offset into the buffer in bytes that the buffer view starts at.
        public int ByteOffset
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_byteOffset; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { m_byteOffset = value; }
        }

        // Appends data to the buffer, starting on a 4-byte boundary
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetData( int itemSize, IList<byte> data, bool noBuffer = false )
        {
            // Pad the shared buffer up to the next multiple of 4 with zero bytes. For example, a
            // length of 10 gives 10 % 4 = 2, so 2 bytes are written and the data starts at 12. An
            // empty buffer gets no padding.
            var dataPadding = Buffer.ByteLength % 4;
            if ( dataPadding > 0 )
                Buffer.AddData( new byte[4 - dataPadding] );

            // The offset is taken after padding, so it points at the first data byte and the
            // padding belongs to no view.
            ByteOffset = Buffer.ByteLength;
            Buffer.AddData( data );

            // The length covers only the data bytes, not the padding before them.
            ByteLength = data.Count();
        }
    }
}
