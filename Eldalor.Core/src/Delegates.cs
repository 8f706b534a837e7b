/*
 * Callback signatures marshalled as cdecl function pointers, so native code can call back with
 * progress counts and a completion flag.
 */
using System;
using System.Runtime.InteropServices;

namespace Eldalor.Core
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void Progress(int current, int total, IntPtr font);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void Complete(bool cancel);
}
