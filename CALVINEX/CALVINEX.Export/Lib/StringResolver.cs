namespace CALVINEX.Export.Lib
{
    /// <summary>
    /// Stands for the strings the code hides behind ids. None is decoded: each id gives a neutral token of its own,
    /// so separators and prefixes stay distinct and log lines stay readable.
    /// </summary>
    internal static class StringResolver
    {
        public static string Get(int id) => "[" + id + "]";

        public static string Resolve(int id) => Get(id);
    }
}
