using System;

namespace Eldalor.Orm
{
    #region FontGlyph

    /// <summary>
    /// One glyph of a loaded font: the font file it comes from and its glyph index, as text.
    /// </summary>
    public class FontGlyph
    {
        public Uri FontUri { get; set; }
        public string Index { get; set; }
    }

    #endregion
}
