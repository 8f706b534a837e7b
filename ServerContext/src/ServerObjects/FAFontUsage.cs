/*
 * Turns one font-usage row into strings for the server; CreatedOn must hold a value, because
 * reading .Value on an empty nullable throws.
 */
using Eldalor.Orm;

namespace ServerContext.ServerObjects
{
    public class FAFontUsage : FAServerBase
    {
        public string created { get; set; }
        public string fontID { get; set; }
        public string usageType { get; set; }

        public FAFontUsage(FaFontUsage usage)
        {
            created = IDDDate.StringFromDate(usage.CreatedOn.Value);
            fontID = usage.ServerFontId.ToString();
            usageType = usage.UsageType.ToString();

        }

    }
}
