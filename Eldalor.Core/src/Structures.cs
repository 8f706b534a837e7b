namespace Eldalor.Core
{
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;

    /*
     * Structures and delegates that don't make sense to be in a class by themselves.
     */

    public struct Attribute
    {
        /// <summary>
        /// Each string is marshalled as an inline buffer of 256 characters including the
        /// terminator, so at most 255 characters survive.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string key;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string value;
    }

    /// <summary>
    /// Native code calls this delegate with cdecl. The managed delegate must stay referenced for as
    /// long as native code holds it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void Complete(bool cancel);

    public struct Diagnostic
    {
        public int severity;
        public int code;
        /// <summary>
        /// Like Attribute, the description is cut to 255 characters when marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string description;
    }

    public static class Enums
    {
        public enum PaneType : uint
        {
            /// <summary>
            /// Numbering starts at 1, so zero names no pane.
            /// </summary>
            FontList = 1,
            FontTable = 2,
            FontTile = 3,
            FontPlayer = 4,
            FontCompare = 5,
            FontGlyph = 6,
            FontProperties = 7,
            SetProperties = 8,
            FontTags = 9,
        }
    }

    public interface IFontImporterService
    {
        /// <summary>
        /// Import a font given the file path locations
        /// </summary>
        /// <param name="paths">The file paths to the given location</param>
        /// <returns>A list of font objects that correspond to the file paths</returns>
        Task<List<Eldalor.Orm.FaFont>> ImportFonts(List<string> paths, CancellationTokenSource tokenSource);
    }

    public interface IShell
    {
        void InitializeComponent();
        void TogglePropertiesVisibility();
        void ToggleSetsVisibility();
        void TogglePlayerVisibility();
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void Progress(int current, int total, System.IntPtr font);

    public static class SystemUtilities
    {
        [DllImport("USER32.DLL", CharSet = CharSet.Unicode)]
        public static extern System.IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("USER32.DLL")]
        public static extern bool SetForegroundWindow(System.IntPtr hWnd);
    }
}
