/*
 * Win32 entry points from user32 that find a top-level window by class or title and bring it to
 * the foreground.
 */
using System;
using System.Runtime.InteropServices;

namespace Eldalor.Core
{
    public static class SystemUtilities
    {
        /// <summary>
        /// The Unicode charset binds FindWindowW; it returns IntPtr.Zero when no window matches.
        /// </summary>
        [DllImport("USER32.DLL", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("USER32.DLL")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
