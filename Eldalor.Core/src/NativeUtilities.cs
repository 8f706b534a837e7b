/*
 * Declares P/Invoke bindings to gdi32 and user32 for adding and removing font resources,
 * broadcasting a font change, and enumerating GDI fonts. IsFontActive runs two enumeration passes
 * on a screen device context: the first collects family names, and the second looks at the faces
 * of each matching family.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Eldalor.Core
{
    /// <summary>
    /// The Windows font API: adding and removing font resources for the session, and asking GDI
    /// which fonts are available.
    /// </summary>
    public static class NativeUtilities
    {
        private const byte DefaultCharset = 1;
        private static readonly IntPtr HwndBroadcast = new IntPtr(0xffff);
        private const uint WmFontChange = 0x001D;

        /// <summary>
        /// The field order and types must match the native LOGFONT exactly. Unicode charset
        /// marshals the face name as wide characters in a fixed 32-character buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct LOGFONT
        {
            public int lfHeight;
            public int lfWidth;
            public int lfEscapement;
            public int lfOrientation;
            public int lfWeight;
            public byte lfItalic;
            public byte lfUnderline;
            public byte lfStrikeOut;
            public byte lfCharSet;
            public byte lfOutPrecision;
            public byte lfClipPrecision;
            public byte lfQuality;
            public byte lfPitchAndFamily;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string lfFaceName;
        }

        /// <summary>
        /// Starts with a LOGFONT and then adds the full name, style and script as fixed-size
        /// buffers of 64, 32 and 32 characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct ENUMLOGFONTEX
        {
            public LOGFONT elfLogFont;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string elfFullName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string elfStyle;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string elfScript;
        }

        /// <summary>
        /// A callback that returns nonzero continues the enumeration, and one that returns zero
        /// stops it.
        /// </summary>
        private delegate int EnumFontExProc(ref ENUMLOGFONTEX font, IntPtr metrics, uint fontType, IntPtr lParam);

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        internal static extern int AddFontResource(string fileName);

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        internal static extern bool RemoveFontResource(string fileName);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hdc);

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        private static extern int EnumFontFamiliesEx(IntPtr hdc, ref LOGFONT logFont, EnumFontExProc proc, IntPtr lParam, uint flags);

        /// <summary>
        /// Tells the running applications that the set of available fonts has changed.
        /// </summary>
        internal static void NotifyFontChange()
        {
            // PostMessage queues the message and returns without waiting for the receiving
            // windows.
            PostMessage(HwndBroadcast, WmFontChange, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// True when GDI knows a font whose full name, or family and style, is fontName (for
        /// example "Arial Bold").
        /// </summary>
        public static bool IsFontActive(string fontName)
        {
            var families = new List<string>();
            var found = false;
            // Gets the screen device context, which the finally block releases even if enumeration
            // throws.
            var hdc = GetDC(IntPtr.Zero);
            try
            {
                // An empty face name enumerates one entry per family and charset, so a family can
                // repeat. This is why Distinct is applied below.
                var all = new LOGFONT { lfCharSet = DefaultCharset, lfFaceName = string.Empty };
                EnumFontFamiliesEx(hdc, ref all, (ref ENUMLOGFONTEX font, IntPtr metrics, uint type, IntPtr lParam) =>
                {
                    families.Add(font.elfLogFont.lfFaceName);
                    return 1;
                }, IntPtr.Zero, 0);

                // A family qualifies if it equals fontName or is followed by a space in it. For
                // example, "Arial Black Italic" matches both "Arial" and "Arial Black".
                foreach (var family in families.Distinct().Where(f => fontName == f || fontName.StartsWith(f + " ")))
                {
                    var faces = new LOGFONT { lfCharSet = DefaultCharset, lfFaceName = family };
                    EnumFontFamiliesEx(hdc, ref faces, (ref ENUMLOGFONTEX font, IntPtr metrics, uint type, IntPtr lParam) =>
                    {
                        // Each callback overwrites found, and returning 0 stops the enumeration on
                        // a match so that true is kept. For example, family "Arial" with style
                        // "Bold" matches "Arial Bold".
                        found = font.elfFullName == fontName || family + " " + font.elfStyle == fontName;
                        return found ? 0 : 1;
                    }, IntPtr.Zero, 0);

                    // Stopping here keeps the next family's callback from resetting found to
                    // false.
                    if (found)
                    {
                        break;
                    }
                }
            }
            finally
            {
                ReleaseDC(IntPtr.Zero, hdc);
            }

            return found;
        }
    }
}
