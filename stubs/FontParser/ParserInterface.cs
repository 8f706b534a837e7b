// Stand-in for the native font parser library that SetModule's FontImporterService calls through
// ParserInterface; written from that caller. It reads TrueType/OpenType fonts and collections
// (FontFile.cs), copies each readable font into the fonts folder and answers through the caller's
// Progress/Complete callbacks and its Attribute/Diagnostic records.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Eldalor.Core
{
    public static class ParserInterface
    {
        /// <summary>
        /// Returns the importer handle, or IntPtr.Zero when there is nothing to import into.
        /// </summary>
        public static IntPtr ParserInterface_CreateImporter(string[] paths, int count, string fontsFolder, string foundryListPath, string foundryCodeListPath)
        {
            if (paths == null || string.IsNullOrEmpty(fontsFolder))
            {
                return IntPtr.Zero;
            }

            var importer = new Importer(paths.Take(count).ToList(), fontsFolder, foundryListPath, foundryCodeListPath);
            return GCHandle.ToIntPtr(GCHandle.Alloc(importer));
        }

        public static void ParserInterface_AddImporterProgressNotifier(IntPtr importer, Progress progress)
        {
            Target<Importer>(importer).Progress = progress;
        }

        public static void ParserInterface_AddImporterCompleteNotifier(IntPtr importer, Complete complete)
        {
            Target<Importer>(importer).Complete = complete;
        }

        /// <summary>
        /// Runs the import on the calling thread; the handle is released when it ends.
        /// </summary>
        public static void ParserInterface_Import(IntPtr importer)
        {
            var handle = GCHandle.FromIntPtr(importer);
            try
            {
                ((Importer)handle.Target).Import();
            }
            finally
            {
                handle.Free();
            }
        }

        public static void ParserInterface_Cancel(IntPtr importer)
        {
            Target<Importer>(importer).Cancelled = true;
        }

        public static int ParserInterface_GetAttributeCount(IntPtr font)
        {
            return Target<ParsedFont>(font).Attributes.Count;
        }

        /// <summary>
        /// Fills the caller's buffer with the records back to back.
        /// </summary>
        public static void ParserInterface_GetAttributes(IntPtr font, IntPtr buffer)
        {
            var size = Marshal.SizeOf(typeof(Attribute));
            var attributes = Target<ParsedFont>(font).Attributes;
            for (int i = 0; i < attributes.Count; i++)
            {
                Marshal.StructureToPtr(attributes[i], IntPtr.Add(buffer, i * size), false);
            }
        }

        public static int ParserInterface_GetDiagnosticCount(IntPtr font)
        {
            return Target<ParsedFont>(font).Diagnostics.Count;
        }

        public static void ParserInterface_GetDiagnostics(IntPtr font, IntPtr buffer)
        {
            var size = Marshal.SizeOf(typeof(Diagnostic));
            var diagnostics = Target<ParsedFont>(font).Diagnostics;
            for (int i = 0; i < diagnostics.Count; i++)
            {
                Marshal.StructureToPtr(diagnostics[i], IntPtr.Add(buffer, i * size), false);
            }
        }

        private static T Target<T>(IntPtr handle)
        {
            return (T)GCHandle.FromIntPtr(handle).Target;
        }

        private class ParsedFont
        {
            public readonly List<Attribute> Attributes = new List<Attribute>();
            public readonly List<Diagnostic> Diagnostics = new List<Diagnostic>();

            public void Add(string key, string value)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    Attributes.Add(new Attribute { key = key, value = value });
                }
            }
        }

        private class Importer
        {
            /// <summary>Severity the caller reads as "Error".</summary>
            private const int Error = 1;
            /// <summary>Any file that is not a readable font.</summary>
            private const int NotReadable = 1;
            /// <summary>A font the caller lists as made for another platform.</summary>
            private const int OtherPlatform = 10000;

            private readonly List<string> paths;
            private readonly string fontsFolder;
            private readonly List<string> foundries;
            private readonly Dictionary<string, string> foundryCodes = new Dictionary<string, string>();

            public Progress Progress;
            public Complete Complete;
            public volatile bool Cancelled;

            /// <summary>
            /// FoundryList.txt holds one foundry name a line; FoundryCodeList.txt holds a vendor
            /// code, a tab and the foundry name a line. A missing file counts as empty.
            /// </summary>
            public Importer(List<string> paths, string fontsFolder, string foundryListPath, string foundryCodeListPath)
            {
                this.paths = paths;
                this.fontsFolder = fontsFolder;
                foundries = ReadLines(foundryListPath).Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
                foreach (var line in ReadLines(foundryCodeListPath))
                {
                    var split = line.Split('\t');
                    if (split.Length == 2 && split[0].Trim().Length > 0)
                    {
                        foundryCodes[split[0].Trim()] = split[1].Trim();
                    }
                }
            }

            /// <summary>
            /// Reports every font of every file in turn (current counts files), then completion.
            /// </summary>
            public void Import()
            {
                for (int i = 0; i < paths.Count && !Cancelled; i++)
                {
                    foreach (var font in Parse(paths[i]))
                    {
                        if (Cancelled)
                        {
                            break;
                        }

                        var handle = GCHandle.Alloc(font);
                        try
                        {
                            Progress?.Invoke(i + 1, paths.Count, GCHandle.ToIntPtr(handle));
                        }
                        finally
                        {
                            handle.Free();
                        }
                    }
                }

                Complete?.Invoke(Cancelled);
            }

            private List<ParsedFont> Parse(string path)
            {
                byte[] data;
                List<FontFile.Face> faces;
                try
                {
                    data = File.ReadAllBytes(path);
                    faces = FontFile.ReadFaces(data);
                }
                catch (Exception e)
                {
                    return new List<ParsedFont> { Failed(path, null, NotReadable, e.Message) };
                }

                var fileHash = FontFile.Md5(data, -1);
                var cleanFileName = new string(Path.GetFileName(path).Where(c => !Path.GetInvalidFileNameChars().Contains(c)).ToArray());
                var fonts = new List<ParsedFont>();
                foreach (var face in faces)
                {
                    if (face.Platform != null)
                    {
                        fonts.Add(Failed(path, face, OtherPlatform, face.Platform));
                        continue;
                    }

                    try
                    {
                        var folder = Path.Combine(fontsFolder, fileHash);
                        var target = Path.Combine(folder, cleanFileName);
                        if (!File.Exists(target))
                        {
                            Directory.CreateDirectory(folder);
                            File.WriteAllBytes(target, data);
                        }
                    }
                    catch (Exception e)
                    {
                        fonts.Add(Failed(path, face, NotReadable, e.Message));
                        continue;
                    }

                    var font = new ParsedFont();
                    font.Add("FingerPrint", faces.Count > 1 ? FontFile.Md5(data, face.Index) : fileHash);
                    font.Add("FontFilePath", fileHash);
                    font.Add("CleanFileName", cleanFileName);
                    font.Add("FileName", Path.GetFileName(path));
                    AddNames(font, face);
                    fonts.Add(font);
                }
                return fonts;
            }

            /// <summary>
            /// A file that is not imported is named by its own folder and file name, with the
            /// names that could be read and an error.
            /// </summary>
            private ParsedFont Failed(string path, FontFile.Face face, int code, string description)
            {
                var font = new ParsedFont();
                font.Add("FontFilePath", Path.GetDirectoryName(Path.GetFullPath(path)));
                font.Add("FileName", Path.GetFileName(path));
                if (face != null)
                {
                    AddNames(font, face);
                }
                font.Diagnostics.Add(new Diagnostic { severity = Error, code = code, description = description });
                return font;
            }

            private void AddNames(ParsedFont font, FontFile.Face face)
            {
                var family = face.Name(16) ?? face.Name(1);
                var subFamily = face.Name(17) ?? face.Name(2);
                font.Add("Fullname", face.Name(4));
                font.Add("Familyname", family);
                font.Add("SubFamilyname", subFamily);
                font.Add("Displayname", (family + " " + subFamily).Trim());
                font.Add("Postscriptname", face.Name(6));
                font.Add("Version", face.Name(5));
                font.Add("Copyright", face.Name(0));
                font.Add("Trademark", face.Name(7));
                font.Add("Foundry", Foundry(face));
                font.Add("Type", face.Type);
            }

            /// <summary>
            /// The vendor code from the OS/2 table when the code list knows it, else the first
            /// listed foundry named in the manufacturer, copyright or trademark, else the
            /// manufacturer.
            /// </summary>
            private string Foundry(FontFile.Face face)
            {
                string foundry;
                if (face.VendorId != null && foundryCodes.TryGetValue(face.VendorId, out foundry))
                {
                    return foundry;
                }

                foreach (var text in new[] { face.Name(8), face.Name(0), face.Name(7) }.Where(t => t != null))
                {
                    foundry = foundries.FirstOrDefault(f => text.IndexOf(f, StringComparison.OrdinalIgnoreCase) >= 0);
                    if (foundry != null)
                    {
                        return foundry;
                    }
                }
                return face.Name(8);
            }

            private static IEnumerable<string> ReadLines(string path)
            {
                return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
            }
        }
    }
}
