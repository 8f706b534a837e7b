namespace Eldalor.Core
{
    public static class Enums
    {
        /// <summary>
        /// Values start at 1 and are sequential, not single-bit flags, so they cannot be combined
        /// with bitwise OR.
        /// </summary>
        public enum PaneType : uint
        {
            FontList = 0x00000001,
            FontTable = 0x00000002,
            FontTile = 0x00000003,
            FontPlayer = 0x00000004,
            FontCompare = 0x00000005,
            FontGlyph = 0x00000006,
            FontProperties = 0x00000007,
            SetProperties = 0x00000008,
            FontTags = 0x00000009,

            // The pane type a list left unset has (the tag manager, the import list).
            Manage = 0x00000000
        }
    }
}
