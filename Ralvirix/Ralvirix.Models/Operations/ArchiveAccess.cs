/*
 * Reads the AES key and IV from two resource streams, then wraps the archive resource stream in a
 * decrypting CryptoStream that is opened as a read-only zip.
 */
using System.IO.Compression;
using System.IO;
using System.Security.Cryptography;
using at2.DotNet;
using static System.Windows.Application;

namespace Ralvirix.Models.Operations
{
    /// <summary>
    /// Opens an AES-encrypted zip archive from application resources, using key and IV stored as resources.
    /// </summary>
    public static class ArchiveAccess
    {
        public static ZipArchive Decrypted(System.Uri archive, System.Uri key, System.Uri iv)
        {
            Aes vAes = Aes.Create();
            using (Stream vKey = GetResourceStream(key).Stream)
                vAes.Key = vKey.ReadAllBytes();
            using (Stream vIv = GetResourceStream(iv).Stream)
                vAes.IV = vIv.ReadAllBytes();
            ICryptoTransform vDecryptor = vAes.CreateDecryptor();
            // Both wrappers close what they wrap, so disposing the returned archive also closes
            // the decrypting stream and the resource stream.
            return new ZipArchive(new CryptoStream(GetResourceStream(archive).Stream, vDecryptor, CryptoStreamMode.Read, leaveOpen: false), ZipArchiveMode.Read, leaveOpen: false);
        }
    }
}
