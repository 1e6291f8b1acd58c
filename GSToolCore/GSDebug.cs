/*
 * Sends text to an attached debugger's output window through the Win32 OutputDebugStringW call,
 * with the managed string marshalled as UTF-16.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;

namespace GSToolCore
{
    internal partial class InternalUtils 
    {
        [LibraryImport("kernel32.dll", EntryPoint = "OutputDebugStringW", StringMarshalling = StringMarshalling.Utf16)]
        internal static partial void OutputDebugString(string message);        
    }

    public static class GSDebug
    {
        public static void PrintDebugString(string message)
        {
            InternalUtils.OutputDebugString(message);
        }
    }

}
