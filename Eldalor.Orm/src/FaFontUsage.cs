using System;

namespace Eldalor.Orm
{
    #region FaFontUsage

    /// <summary>
    /// One recorded use of a shared font, kept until it is reported to the server.
    /// </summary>
    public class FaFontUsage
    {
        public long Id { get; set; }
        public long ServerFontId { get; set; }
        public DateTime? CreatedOn { get; set; }
        public long UsageType { get; set; }
    }

    #endregion
}
