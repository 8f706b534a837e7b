using System.Data.Common;

namespace ServerContext.ServerObjects
{
    /// <summary>
    /// Not derived from FAServerBase, so the class name is set by hand and must match the type
    /// name.
    /// </summary>
    public class FAUserAssign
    {
        // All the members are named starting with a lower case letter
        // because their Serializbale name must match the C++ name and
        // also be usable as Swift names using @objc(name).

        public string objectClassName { get; set; }

        public string objectGID
        {
            get { return gid; }
            set { this.gid = value; }
        }

        public string gid { get; set; }
        public string id { get; set; }
        public string customerID { get; set; }
        public string userID { get; set; }
        public string rowVersion { get; set; }
        public string lastModified { get; set; }

        public FAUserAssign()
        {
            objectClassName = "FAUserAssign";
            gid = string.Empty;
            id = string.Empty;
            customerID = string.Empty;
            userID = string.Empty;
            rowVersion = string.Empty;
            lastModified = string.Empty;
        }
    }
}
