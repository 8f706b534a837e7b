/*
 * Models a colon-separated reference of the form "class:column:ids" to server objects. The code
 * parses such a reference, builds one from a list of objects, expands it into one reference per id
 * and writes it back as a string.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ServerContext.ServerObjects
{
    public class IDDUrl
    {
        protected static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public List<string> ObjectIds { get; set; }
        public string ClassName { get; set; }
        public string ColumnName { get; set; }
        public string ObjectId { get; set; }

        public IDDUrl()
        {

        }

        /// <summary>
        /// Needs at least three colon parts, or every property stays null; "FAFont:gid:1,2" gives
        /// ObjectId "1,2" and ObjectIds ["1","2"], and any parts after the third are ignored.
        /// </summary>
        public IDDUrl(string value)
        {
            var urlArray = value.Split(':');
            if (urlArray.Length >= 3)
            {
                ClassName = urlArray[0];
                ColumnName = urlArray[1];
                ObjectId = urlArray[2];
                ObjectIds = new List<string>(urlArray[2].Split(','));
            }
        }

        public IDDUrl(List<FAServerBase> objects, string columnName)
        {
            // The class name comes from the last object, so an empty list throws
            // InvalidOperationException; ObjectId stays null here.
            ClassName = objects.Last().objectClassName;
            ColumnName = columnName;
            ObjectIds = objects.Select(o => o.id).ToList();
        }

        public List<IDDUrl> ToIddUrls()
        {
            var returnIddUrls = new List<IDDUrl>();

            foreach (var id in ObjectIds)
            {
                // Each copy carries a single ObjectId and leaves ObjectIds null.
                var iddUrl = new IDDUrl()
                {
                    ClassName = ClassName,
                    ColumnName = ColumnName,
                    ObjectId = id,
                };
                returnIddUrls.Add(iddUrl);
            }
            return returnIddUrls;

        }
        public string ToJsonString()
        {
            var objectIds = string.Join(",", ObjectIds.Select(n => n.ToString()).ToArray());

            return string.Format("{0}:{1}:{2}", ClassName, ColumnName, objectIds);
        }
    }


}
