/*
 * Builds a serializable, all-string copy of an FaFont row for exchange with the server. The FaFont
 * constructor first runs the parameterless constructor, which sets the inherited objectClassName,
 * gid and id and sets the own string members to empty. It then overwrites the fields it can map
 * from the row. On the way it turns nulls into empty strings or fixed defaults, dates into IDDDate
 * strings and the stored format code into a numeric code through FontTypes. Members the row does
 * not supply keep the empty values set by the chained constructor.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Eldalor.Core;
using Eldalor.Orm;

namespace ServerContext.ServerObjects
{
    public class FAFont : FAServerBase
    {

        /// <summary>
        /// Maps the short format code stored on FaFont to the numeric code sent to the server, e.g.
        /// "TTF" becomes "5"; the lookup in the FaFont constructor throws KeyNotFoundException for
        /// any code missing from this table.
        /// </summary>
        public static Dictionary<string, string> FontTypes = new Dictionary<string, string>()
        {
            {"T1", "0"},
            {"TT", "1"},
            {"Bi", "2"},
            {"T3", "3"},
            {"DF", "4"},
            {"TTF", "5"},
            {"TTC", "6"},
            {"OTPS", "7"},
            {"OTTT", "8" },
            {"PFB", "9"},
            {"T1Outline", "10"},
            {"T3Outline", "11"},
            {"notSure","20"}
        };

        // All the members are named starting with a lower case letter
        // because their Serializbale name must match the C++ name and
        // also be usable as Swift names using @objc(name).
        public string activationCount { set; get; }
        public string comments { set; get; }
        public string copyright { set; get; }
        public string created { get; set; }
        public string customerID { get; set; }
        public string familyName { set; get; }
        public string fileSize { get; set; }
        public string fontFormat { set; get; }
        public string fontName { set; get; }
        public string fontFile { get; set; }
        public string fontFiles { get; set; }
        public string foundryName { set; get; }
        public string fullName { set; get; }
        public string importSetGID { get; set; }
        public string lastModified { get; set; }
        public string licenseName { set; get; }
        public string licenseURLName { set; get; }
        public string manufacturerName { set; get; }
        public string postscriptName { set; get; }
        public string rating { set; get; }
        public string rowVersion { get; set; }

        public string slantTrait { get; set; }
        public string styleName { set; get; }
        public string subFamilyName { set; get; }
        public string trademarkName { set; get; }
        public string vendorURLName { set; get; }
        public string version { set; get; }
        public string weightTrait { get; set; }
        public string widthTrait { get; set; }

        /// <summary>
        /// Every own string except created starts empty; the FAServerBase constructor has already
        /// filled objectClassName and emptied gid and id.
        /// </summary>
        public FAFont()
        {
            activationCount = string.Empty;
            comments = string.Empty;
            copyright = string.Empty;
            customerID = string.Empty;
            familyName = string.Empty;
            fileSize = string.Empty;
             fontFormat = string.Empty;
            fontName = string.Empty;
            fontFile = string.Empty;
            fontFiles = string.Empty;
            foundryName = string.Empty;
            fullName = string.Empty;
            importSetGID = string.Empty;
            lastModified = string.Empty;
            licenseName = string.Empty;
            licenseURLName = string.Empty;
            manufacturerName = string.Empty;
            postscriptName = string.Empty;
            rating = string.Empty;
            rowVersion = string.Empty;
            slantTrait = string.Empty;
            styleName = string.Empty;
            subFamilyName = string.Empty;
            trademarkName = string.Empty;
            vendorURLName = string.Empty;
            version = string.Empty;
            weightTrait = string.Empty;
            widthTrait = string.Empty;
        }

        /// <summary>
        /// Because this chains to the parameterless constructor, customerID, importSetGID,
        /// licenseURLName, vendorURLName and the slant, weight and width traits stay empty strings,
        /// and each guarded text field maps null to empty rather than passing null through.
        /// </summary>
        public FAFont(FaFont font) : this()
        {
            // The Active flag is sent as "1" or "0", not as a count.
            activationCount = font.Active ? "1" : "0";
            comments = font.Comments == null ? string.Empty : font.Comments;
            copyright = font.Copyright == null ? string.Empty : font.Copyright;
            created = IDDDate.StringFromDate(font.Created);
            familyName = font.FamilyName == null ? string.Empty : font.FamilyName;
            fileSize = font.FileSize.ToString();
            fontFile = font.FontFile;
            fontFiles = font.FontFiles;
            fontFormat = FontTypes[font.FontFormat];
            fontName = font.FontName == null ? string.Empty : font.FontName;
            foundryName = font.FoundryName == null ? string.Empty : font.FoundryName;
            fullName = font.FullName == null ? string.Empty : font.FullName;
            // A missing modification date is replaced by the current local time, so a timestamp is
            // sent even when the row has none.
            lastModified = font.LastModified == null ? IDDDate.StringFromDate(DateTime.Now) : IDDDate.StringFromDate((DateTime)font.LastModified);
            licenseName = font.LicenseName == null ? string.Empty : font.LicenseName;
            manufacturerName = font.ManufacturerName == null ? string.Empty : font.ManufacturerName;
            postscriptName = font.PostscriptName == null ? string.Empty : font.PostscriptName;
            // A null rating is sent as "0" rather than as an empty string.
            rating = font.Rating == null ? "0" : font.Rating.ToString();
            styleName = font.StyleName == null ? string.Empty : font.StyleName;
            subFamilyName = font.SubFamilyName == null ? string.Empty : font.SubFamilyName;
            trademarkName = font.Trademark == null ? string.Empty : font.Trademark;
            // Null and empty versions both become empty; any other version passes through Truncate
            // with a limit of 128.
            version = string.IsNullOrEmpty(font.Version) ? string.Empty : font.Version.Truncate(128);
            // gid and id are the FAServerBase identifiers; id carries the row's server-side id as
            // text.
            gid = font.Gid;
            id = font.ServerId.ToString();
            rowVersion = font.RowVersion.ToString();
        }

    }

}
