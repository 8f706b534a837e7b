/*
 * Maps one stored font file; FontId links it to its FaFont, which combines FileName with the fonts
 * folder or uses it directly.
 */
using System;

namespace Eldalor.Orm
{
    #region FaFontFile

    public class FaFontFile
    {
        public long FontFileId { get; set; }
        public long FontId { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public string Md5 { get; set; }
        public DateTime? ModificationDate { get; set; }
        public long ServerFontId { get; set; }
        public long ServerId { get; set; }

        public virtual FaFont FaFont { get; set; }
    }

    #endregion
}
