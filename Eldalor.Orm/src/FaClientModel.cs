using System;

namespace Eldalor.Orm
{
    #region FaClientModel

    /// <summary>
    /// One client class known to the server, with its class id and version. The rows are seeded
    /// when the database is created.
    /// </summary>
    public class FaClientModel
    {
        public long ClientModelId { get; set; }
        public string Gid { get; set; }
        public string ClassName { get; set; }
        public long ClassId { get; set; }
        public long ClassVersion { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? LastModified { get; set; }
    }

    #endregion
}
