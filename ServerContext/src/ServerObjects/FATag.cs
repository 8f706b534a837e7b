using System.Data.Common;
using Eldalor.Orm;

namespace ServerContext.ServerObjects
{
    public class FATag : FAServerBase
    {
        public string created { get; set; }
        public string stringValue { get; set; }

        public FATag()
        {
            // All the members are named starting with a lower case letter
            // because their Serializbale name must match the C++ name and
            // also be usable as Swift names using @objc(name).
            stringValue = string.Empty;
            created = string.Empty;
        }

        /// <summary>
        /// Tags are sent with their name as stringValue and their creation time as text.
        /// </summary>
        public FATag(FaTag tag) : this()
        {
            stringValue = tag.Name;
            created = IDDDate.StringFromDate(tag.Created);
            gid = tag.Gid;
            id = tag.ServerId.ToString();
        }

    }

}
