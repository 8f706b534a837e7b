using System;
using System.Data.Common;
using System.IO;
using Eldalor.Orm;

namespace ServerContext.ServerObjects
{
    public class FAFontFile : FAServerBase
    {
        // All the members are named starting with a lower case letter
        // because their Serializbale name must match the C++ name and
        // also be usable as Swift names using @objc(name).

        public string assetClassID { set; get; }
        public string assetID { set; get; }
        public string fileSize { get; set; }
        public string customerID { set; get; }
        public string fileName { set; get; }
        public string md5 { set; get; }
        public string modificationDate { get; set; }


        public FAFontFile()
        {

            assetClassID = string.Empty;
            assetID = string.Empty;
            fileSize = string.Empty;
            customerID = string.Empty;
            fileName = string.Empty;
            md5 = string.Empty;
            modificationDate = string.Empty;
        }

        public FAFontFile(FaFontFile fontFile) : this()
        {
            // Every font file is sent with asset class "2001" and linked to its font through the
            // font's server id.
            assetClassID = "2001";
            assetID = fontFile.ServerFontId.ToString();
            fileSize = fontFile.FileSize.ToString();
            // Backslashes become forward slashes on Windows, so "a\\b.otf" is sent as "a/b.otf".
            fileName = fontFile.FileName.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            md5 = fontFile.Md5.ToString();
            // A missing modification date falls back to the current local time.
            modificationDate = fontFile.ModificationDate == null ? IDDDate.StringFromDate(DateTime.Now) : IDDDate.StringFromDate((DateTime)fontFile.ModificationDate);
        }

    }

}
