using System;

namespace Eldalor.Orm
{
    #region FaError

    /// <summary>
    /// A problem the importer found in a font file. An ErrorType of "error" makes the font
    /// invalid; other types are warnings.
    /// </summary>
    public class FaError
    {
        public long ErrorId { get; set; }
        public long FontId { get; set; }
        public DateTime Created { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorDescription { get; set; }
        public string ErrorSubCode { get; set; }
        public string ErrorType { get; set; }

        public virtual FaFont FaFont { get; set; }
    }

    #endregion
}
