/*
 * Accumulates the bytes of one glTF buffer. It then either writes them to a file named by the URI,
 * or replaces the URI with a base64 data URI. ByteLength is updated to the total byte count after
 * each AddData call.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CALVINEX.GltfExport
{
    public class GltfBuffer: GltfBaseItem
    {
        readonly List<byte> data;
        private int byteLength;
        private string uri;

        public GltfBuffer(string uri)
        {
            this.Uri = uri;
            this.ByteLength = 0;

            data = new List<byte>();
        }

        public int ByteLength
        {
            get => byteLength;
            private set => byteLength = value;
        }
        public string Uri
        {
            get => uri;
            private set => uri = value;
        }
        public bool AddData(IList<byte> data)
        {
            this.data.AddRange(data);
            this.ByteLength = this.data.Count;
            
            return true;
        }
        public void EmbedBuffer()
        {
            if (string.IsNullOrEmpty(this.Uri))
                return;

            // Encodes every byte accumulated so far, so call this after the last AddData. A buffer
            // with a null or empty URI is not embedded, and once this runs the URI no longer names
            // a file.
            this.Uri = "data:application/octet-stream;base64," + Convert.ToBase64String(this.data.ToArray(), 0, this.data.Count);
        }

        public byte[] GetData()
        {
            return this.data.ToArray();
        }

        public void SaveFile(string directoryPath)
        {
            if (string.IsNullOrEmpty(this.Uri))
                return;

            if (string.IsNullOrEmpty(directoryPath))
                return;

            // The URI is used as a file name relative to the given directory, and FileMode.Create
            // overwrites any existing file.
            var path = Path.Combine(new DirectoryInfo(directoryPath).FullName, this.Uri);
            using (var file = new FileStream(path, FileMode.Create)) 
            {
                using (var writer = new BinaryWriter(file))
                {
                    writer.Write(this.data.ToArray(), 0, this.data.Count);
                }
            }
        }
    }
}
