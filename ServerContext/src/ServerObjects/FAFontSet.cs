using System;
using System.Data.Common;
using Eldalor.Orm;

namespace ServerContext.ServerObjects
{
    public class FAFontSet : FAServerBase
    {
        // All the members are named starting with a lower case letter
        // because their Serializbale name must match the C++ name and
        // also be usable as Swift names using @objc(name).

        public string comments { set; get; }
        public string created { get; set; }

        public string fileSize { set; get; }
        public string fonts { set; get; }
        public string lastModified { get; set; }

        public string parentSetGID { get; set; }
        public string rowVersion { get; set; }
        public string setName { set; get; }

        public FAFontSet()
        {

            comments = string.Empty;
            fileSize = string.Empty;
            lastModified = string.Empty;
            parentSetGID = string.Empty;
            rowVersion = string.Empty;
            setName = string.Empty;
            created = string.Empty;
        }

        /// <summary>
        /// The set's font count goes in "fonts"; comments and rowVersion keep their empty defaults.
        /// </summary>
        public FAFontSet(FaFontSet set) : this()
        {
            gid = set.Gid;
            // A missing modification date falls back to the current local time.
            lastModified = set.LastModified == null ? IDDDate.StringFromDate(DateTime.Now) : IDDDate.StringFromDate((DateTime)set.LastModified);
            parentSetGID = set.ParentGuid;
            setName = set.SetName;
            fileSize = set.FileSize.ToString();
            fonts = set.Count.ToString();
            created = IDDDate.StringFromDate(set.Created);
        }
    }

}
