// Part of the stand-in for the native font parser (see ParserInterface.cs): reads the table
// directory, the name table and the OS/2 vendor code of TrueType/OpenType fonts and collections.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Eldalor.Core
{
    internal static class FontFile
    {
        internal class Face
        {
            public int Index;
            public string Type;
            /// <summary>Why the face is for another platform, or null.</summary>
            public string Platform;
            public string VendorId;
            public readonly Dictionary<int, string> Names = new Dictionary<int, string>();

            public string Name(int nameId)
            {
                string name;
                return Names.TryGetValue(nameId, out name) ? name : null;
            }
        }

        /// <summary>
        /// One face for a single font, one per member of a collection. Throws InvalidDataException
        /// when the data is not a font or its tables are damaged.
        /// </summary>
        public static List<Face> ReadFaces(byte[] data)
        {
            var faces = new List<Face>();
            if (Tag(data, 0) == "ttcf")
            {
                var count = (int)U32(data, 8);
                for (int i = 0; i < count; i++)
                {
                    faces.Add(ReadFace(data, (int)U32(data, 12 + i * 4), i, "TTC"));
                }
            }
            else
            {
                faces.Add(ReadFace(data, 0, 0, null));
            }
            return faces;
        }

        /// <summary>
        /// The digest written as an upper-case GUID, the form the program gives every Gid and the
        /// form in which auto-activation compares a requested font's MD5 with FaFont.Gid.
        /// </summary>
        public static string Md5(byte[] data, int faceIndex)
        {
            using (var md5 = MD5.Create())
            {
                var bytes = faceIndex < 0 ? data : data.Concat(BitConverter.GetBytes(faceIndex).Reverse()).ToArray();
                return new Guid(BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", string.Empty)).ToString().ToUpper();
            }
        }

        private static Face ReadFace(byte[] data, int offset, int index, string type)
        {
            var face = new Face { Index = index, Type = type };
            var version = Tag(data, offset);
            if (version == "\0\u0001\0\0")
            {
                face.Type = face.Type ?? "TTF";
            }
            else if (version == "OTTO")
            {
                face.Type = face.Type ?? "OTPS";
            }
            else if (version == "true")
            {
                face.Type = face.Type ?? "TT";
                face.Platform = "TrueType font for Mac OS only";
            }
            else
            {
                throw new InvalidDataException("Not a TrueType or OpenType font");
            }

            var tables = new Dictionary<string, int[]>();
            var numTables = U16(data, offset + 4);
            for (int i = 0; i < numTables; i++)
            {
                var record = offset + 12 + i * 16;
                var tableOffset = U32(data, record + 8);
                var tableLength = U32(data, record + 12);
                if (tableOffset + tableLength > data.Length)
                {
                    throw new InvalidDataException("Damaged font: table " + Tag(data, record).Trim() + " lies outside the file");
                }
                tables[Tag(data, record)] = new[] { (int)tableOffset, (int)tableLength };
            }

            if (!tables.ContainsKey("name"))
            {
                throw new InvalidDataException("Damaged font: no name table");
            }
            ReadNames(data, tables["name"][0], face);

            int[] os2;
            if (tables.TryGetValue("OS/2", out os2) && os2[1] >= 62)
            {
                var vendor = Encoding.ASCII.GetString(data, os2[0] + 58, 4).Trim(' ', '\0');
                face.VendorId = vendor.Length > 0 ? vendor : null;
            }
            return face;
        }

        /// <summary>
        /// For each name id keeps the best record: Windows Unicode in US English, then Windows
        /// Unicode in any language, then Unicode, then Macintosh Roman.
        /// </summary>
        private static void ReadNames(byte[] data, int table, Face face)
        {
            var count = U16(data, table + 2);
            var strings = table + U16(data, table + 4);
            var best = new Dictionary<int, int>();
            for (int i = 0; i < count; i++)
            {
                var record = table + 6 + i * 12;
                int platform = U16(data, record), encoding = U16(data, record + 2), language = U16(data, record + 4);
                int nameId = U16(data, record + 6), length = U16(data, record + 8), start = strings + U16(data, record + 10);

                var rank = 0;
                if (platform == 3 && (encoding == 0 || encoding == 1 || encoding == 10)) rank = language == 0x409 ? 4 : 3;
                else if (platform == 0) rank = 2;
                else if (platform == 1 && encoding == 0) rank = 1;

                int current;
                if (rank == 0 || start + length > data.Length || (best.TryGetValue(nameId, out current) && current >= rank))
                {
                    continue;
                }

                var text = (platform == 1 ? MacRoman() : Encoding.BigEndianUnicode).GetString(data, start, length).Trim('\0', ' ');
                if (text.Length > 0)
                {
                    face.Names[nameId] = text;
                    best[nameId] = rank;
                }
            }
        }

        private static Encoding MacRoman()
        {
            try
            {
                return Encoding.GetEncoding(10000);
            }
            catch (Exception)
            {
                return Encoding.GetEncoding(28591);
            }
        }

        private static string Tag(byte[] data, int offset)
        {
            return Encoding.ASCII.GetString(data, offset, 4);
        }

        private static int U16(byte[] data, int offset)
        {
            return (data[offset] << 8) | data[offset + 1];
        }

        private static long U32(byte[] data, int offset)
        {
            return ((long)data[offset] << 24) | ((long)data[offset + 1] << 16) | ((long)data[offset + 2] << 8) | data[offset + 3];
        }
    }
}
