using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace at2.DotNet
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<TOut> Transform<TIn, TOut>(this IEnumerable<TIn> p, Func<TIn, TOut> pFunc)
        {
            return p.Select(pFunc);
        }

        /// <summary>
        /// The element with the smallest key (default when empty).
        /// </summary>
        public static T Lowest<T>(this IEnumerable<T> p, Func<T, double> pKey)
        {
            return p.MinBy(pKey);
        }

        public static void AddRange<T>(this ICollection<T> p, IEnumerable<T> pItems)
        {
            foreach (T lItem in pItems.ToList())
                p.Add(lItem);
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Characters that are easily taken for one another when read or typed (0/O, 1/I/L).
        /// </summary>
        public static readonly char[] UndistinguishablesDigital = { '0', 'O', '1', 'I', 'L' };

        const string XML_CHARACTERS = "<>&\"'";
        const string FILESYSTEM_INVALID = "<>:\"/\\|?*";

        /// <summary>
        /// Drops control characters other than white space, and formatting characters (zero width etc.).
        /// </summary>
        public static IEnumerable<char> RemoveInvisible(this IEnumerable<char> p)
        {
            return p.Where(c => (!char.IsControl(c) || char.IsWhiteSpace(c)) && char.GetUnicodeCategory(c) != UnicodeCategory.Format);
        }

        public static IEnumerable<char> RemoveXmlCharacters(this IEnumerable<char> p)
        {
            return p.Where(c => XML_CHARACTERS.IndexOf(c) < 0);
        }

        public static IEnumerable<char> RemoveSurrogatesAndPrivateUse(this IEnumerable<char> p)
        {
            return p.Where(c => !char.IsSurrogate(c) && char.GetUnicodeCategory(c) != UnicodeCategory.PrivateUse);
        }

        /// <summary>
        /// Replaces characters not allowed in file names by '_'.
        /// </summary>
        public static IEnumerable<char> ReplaceForFilesystem(this IEnumerable<char> p)
        {
            return p.Select(c => FILESYSTEM_INVALID.IndexOf(c) >= 0 || char.IsControl(c) ? '_' : c);
        }

        public static string BuildString(this IEnumerable<char> p)
        {
            return new string(p.ToArray());
        }
    }

    public static class MathExtensions
    {
        public static float TangentOfAngle(this double pDegrees)
        {
            return (float)Math.Tan(pDegrees * Math.PI / 180.0);
        }

        /// <summary>
        /// Wraps cyclically into [min, max], both included: 5.Wrap(0, 4) is 0, (-1).Wrap(0, 4) is 4.
        /// </summary>
        public static int Wrap(this int p, int pMin, int pMax)
        {
            int lRange = pMax - pMin + 1;
            return ((p - pMin) % lRange + lRange) % lRange + pMin;
        }

        /// <summary>
        /// Wraps cyclically into [min, max): 2.25f.Wrap(0, 1) is 0.25f.
        /// </summary>
        public static float Wrap(this float p, float pMin, float pMax)
        {
            float lRange = pMax - pMin;
            return p - lRange * MathF.Floor((p - pMin) / lRange);
        }

        public static double Lerp(this double p, double pTo, double pT)
        {
            return p + (pTo - p) * pT;
        }
    }

    public static class StreamExtensions
    {
        public static byte[] ReadAllBytes(this Stream p)
        {
            using (MemoryStream lMemory = new MemoryStream())
            {
                p.CopyTo(lMemory);
                return lMemory.ToArray();
            }
        }
    }

    public static class AssemblyExtensions
    {
        /// <summary>
        /// Version info (product name and version) of the program's entry assembly, or null.
        /// </summary>
        public static FileVersionInfo GetApplicationInfo()
        {
            string lLocation = Assembly.GetEntryAssembly()?.Location;
            return string.IsNullOrEmpty(lLocation) ? null : FileVersionInfo.GetVersionInfo(lLocation);
        }
    }

    public static class CancellationTokenSourceExtensions
    {
        /// <summary>
        /// Cancels the source (if any) and puts a fresh one in its place.
        /// </summary>
        public static void CancelReuse(ref CancellationTokenSource pSource)
        {
            pSource?.Cancel();
            pSource = new CancellationTokenSource();
        }
    }

    public static class FileExtensions
    {
        /// <summary>
        /// A writable per-user path for the file: local application data / program name / folder, created.
        /// </summary>
        public static string UsableFilePath(string pFolder, string pFile)
        {
            string lProgram = Assembly.GetEntryAssembly()?.GetName().Name ?? "at2";
            string lFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), lProgram, pFolder);
            Directory.CreateDirectory(lFolder);
            return Path.Combine(lFolder, pFile);
        }
    }
}
