using System;

namespace Eldalor.Orm
{
    #region FaUserAssign

    /// <summary>
    /// The server's assignment of a user to a customer.
    /// </summary>
    public class FaUserAssign
    {
        public long Id { get; set; }
        public long CustomerId { get; set; }
        public long UserId { get; set; }
        public long ServerId { get; set; }
        public DateTime? LastModified { get; set; }
        public long RowVersion { get; set; }
    }

    #endregion
}
