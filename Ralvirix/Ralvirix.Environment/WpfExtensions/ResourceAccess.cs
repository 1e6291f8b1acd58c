using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Resources;
using System.Text;

using at2.DotNet;

namespace Ralvirix.Environment.WpfExtensions
{
    /// <summary>
    /// Convenient wrapper to simplify accessing resources located in other assemblies.
    /// <para>One of many ways to decrease coupling of VMs and Views.</para>
    /// </summary>
    public static class ResourceAccess
    {
        /// <summary>
        /// Creates a Uri that utilizes WPF's pack Uri scheme. In particular the target resource will be one that is known as a 'resource' to WPF
        /// </summary>
        /// <param name="assemblyName">The assembly of the resource, eg: 'Sample.Infrastructure.Users'</param>
        /// <param name="pathToFile">The relative path to the file within the assembly, eg: 'Views/CreateOrEditUserDialog.xaml'</param>
        /// <returns></returns>
        public static Uri PackUri(string assemblyName, string pathToFile)
        {
            return new Uri("pack://application:,,,/" + assemblyName + ";component/" + pathToFile, UriKind.Absolute);
        }

        /// <summary>
        /// Convenience overload that assumes the resource is in the calling assembly.
        /// </summary>
        public static Uri PackUri(string pathToFile)
        {
            // GetCallingAssembly resolves to the assembly that called this overload, which is why
            // the lookup must stay here rather than move into a helper.
            return PackUri(Assembly.GetCallingAssembly().GetName().Name, pathToFile);
        }

        /// <summary>
        /// Load and return contents of resource
        /// </summary>
        public static byte[] ReadAllBytes(Uri fromResourcePackUri)
        {
            // GetResourceStream returns null for a missing resource; the null-conditional passes
            // that null on so Require can report it instead of a NullReferenceException.
            using (var vStream = Application.GetResourceStream(fromResourcePackUri)?.Stream)
            {
                ExceptionErrorHandling.Require(vStream, "tStream");
                return vStream.ReadAllBytes();
            }
        }

        /// <summary>
        /// Convenience to load file contents as string
        /// </summary>
        public static string ReadString(Uri fromResourcePackUri, Encoding encoding = null)
        {
            // A null encoding falls back to UTF-8.
            if (encoding == null) encoding = Encoding.UTF8;
            return encoding.GetString(ReadAllBytes(fromResourcePackUri));
        }
    }
}
