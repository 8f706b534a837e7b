/*
 * Tag entity that FontAgentProEntities maps to the FaTags table and joins many-to-many to fonts.
 */
using System;
using System.Collections.Generic;

namespace Eldalor.Orm
{
    #region FaTag

    /// <summary>
    /// A named tag that fonts are linked to through FaFontTags.
    /// </summary>
    public class FaTag
    {
        public FaTag()
        {
            // FaFonts starts as an empty set, so a new tag can be given fonts or enumerated before
            // Entity Framework fills the collection.
            FaFonts = new HashSet<FaFont>();
        }

        public long TagId { get; set; }
        public string Gid { get; set; }
        public string ParentGuid { get; set; }
        public long ServerId { get; set; }
        public string Name { get; set; }
        public DateTime Created { get; set; }
        public bool Creator { get; set; }
        public bool Shared { get; set; }

        public virtual ICollection<FaFont> FaFonts { get; set; }
    }

    #endregion
}
