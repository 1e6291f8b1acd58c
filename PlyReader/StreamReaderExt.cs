/*
 * Adds the word reader behind every ASCII property value.
 */
using System.IO;

    internal static class StreamReaderExt
    {
        public static string readWord(this StreamReader reader)
        {
            string word = "";
            int on = reader.Read();
            // Skips leading whitespace, line breaks included, and collects characters up to the
            // next whitespace, consuming that delimiter. It returns "" at the end of the stream.
            while (on != -1 && char.IsWhiteSpace((char) on))
            {
                on = reader.Read();
            }
            while (on != -1 && !char.IsWhiteSpace((char) on))
            {
                word += ((char) on).ToString();
                on = reader.Read();
            }

            return word;
        }
    }
