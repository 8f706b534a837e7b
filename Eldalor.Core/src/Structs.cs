/*
 * Value types laid out for interop with native code, each string held inline in a fixed
 * 256-character buffer.
 */
using System.Runtime.InteropServices;

namespace Eldalor.Core
{
    public struct Diagnostic
    {
        public int severity;
        public int code;

        /// <summary>
        /// ByValTStr embeds the text in the struct itself; longer strings are truncated when
        /// marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string description;
    }

    public struct Attribute
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string key;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string value;
    }
}
