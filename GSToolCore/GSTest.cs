/*
 * Test entry points for native-to-managed calls, each logging through GSDebug: a plain function
 * taking a pointer and length, an UnmanagedCallersOnly function reading a float buffer, and a
 * callback round trip.
 */
using System;

using System.Runtime.InteropServices;

namespace GSToolCore
{
    public static class GSTest
    {
        public static Int32 TestFunction(IntPtr arg, Int32 argLength)
        {
            GSDebug.PrintDebugString("called GSToolCore.TestFunction() XZY\r\n");
            return 0;
        }


        /// <summary>
        /// UnmanagedCallersOnly means this method can only be reached through a native function
        /// pointer, not called from managed code.
        /// </summary>
        [UnmanagedCallersOnly]
        public static unsafe void FloatBufferTestF(void* floatArrayPtr, Int32 NumElements)
        {
            Span<float> floatValues = new Span<float>(floatArrayPtr, NumElements);

            float firstElem = floatValues[0];

            GSDebug.PrintDebugString($"FloatBufferTest V3 - got {NumElements}, FloatValues[0] is {firstElem}\r\n");
        }


        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Auto, SetLastError = true)]
        public delegate void MyCallbackFunc(Int32 val);

        public delegate void CallbackTestF_Delegate(MyCallbackFunc callback);

        public static void CallbackTestF(MyCallbackFunc callback)
        {
            GSDebug.PrintDebugString($"In CallbackTestF, calling callback");
            callback(32);
        }
    }
}
