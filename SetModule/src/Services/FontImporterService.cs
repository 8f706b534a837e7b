/*
 * Imports font files through a native parser reached via ParserInterface calls and turns each
 * parsed font into an FaFont. ImportFonts creates a native importer handle, registers the Progress
 * and Complete callbacks, and runs the import on a thread-pool task. For each font the native side
 * reports, ImportProgress copies its attributes and diagnostics out of unmanaged memory, builds
 * the font with CreateFont, adds it to importedFonts and publishes a percentage; ImportCompletion
 * then publishes the whole list on the UI thread. Cancellation is checked inside each progress
 * callback through the token source stored by ImportFonts.
 */
using Eldalor.Core;
using Eldalor.Core.Events;
using Eldalor.Orm;
using Eldalor.Properties;
using log4net;
using CommonServiceLocator;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace SetModule.Services
{
    public class FontImporterService : IFontImporterService
    {
        /// <summary>
        /// Held in static fields so the delegates handed to native code stay reachable, and so
        /// cannot be garbage collected, while the importer may still call them.
        /// </summary>
        public static Eldalor.Core.Progress progress;
        public static Eldalor.Core.Complete complete;
        private CancellationTokenSource tokenSource;
        private readonly IEventAggregator eventAggregator;
        protected virtual ILog Logger
        {
            get
            {
                return LogManager.GetLogger(this.GetType());
            }
        }


        /// <summary>
        /// One list reused across imports: ImportFonts clears it before each run and returns this
        /// same instance, which ImportCompletion also publishes.
        /// </summary>
        private readonly List<FaFont> importedFonts = new List<FaFont>();
        /// <summary>
        /// Native importer handle; zero means none was created or the import was cancelled.
        /// </summary>
        private IntPtr importer = new IntPtr(0);
        public FontImporterService(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
        }
        public async Task<List<FaFont>> ImportFonts(List<string> paths, CancellationTokenSource tokenSource)
        {
            // With no paths, or if the native importer cannot be created, nothing runs and the
            // list is returned as it already stands.
            if (paths.Any())
            {
                this.tokenSource = tokenSource;
                string fontsPath = ServiceLocator.Current.GetInstance<ISettingsService>().FontsFolder;

                string foundryListPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FoundryList.txt");
                string foundryCodeListPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FoundryCodeList.txt");
                // The two foundry list files are looked up in the application's base directory and
                // passed to the native importer along with the settings' fonts folder.
                importer = ParserInterface.ParserInterface_CreateImporter(paths.ToArray(), paths.Count, fontsPath, foundryListPath, foundryCodeListPath);

                if (importer != IntPtr.Zero)
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    importedFonts.Clear();
                    progress = new Progress(ImportProgress);
                    complete = new Complete(ImportCompletion);
                    // The awaited task finishes when ParserInterface_Import returns; if the token
                    // is already cancelled before the task starts, the task never runs and the
                    // await throws OperationCanceledException.
                    await Task.Run(() => {
                        ParserInterface.ParserInterface_AddImporterProgressNotifier(this.importer, progress);
                        ParserInterface.ParserInterface_AddImporterCompleteNotifier(this.importer, complete);
                        ParserInterface.ParserInterface_Import(this.importer);
                        }, tokenSource.Token);
                    // The elapsed time covers callback registration and the import itself.
                    Logger.Debug("Parse Complete:  " + sw.Elapsed.ToString());
                }
            }
            return importedFonts;
        }

        /// <summary>
        /// Called by native code once per parsed font with a position and a total. On cancellation
        /// it tells the importer to stop, clears the handle, and skips building this font.
        /// </summary>
        public void ImportProgress(int current, int total, IntPtr font)
        {          
            try
            {
                tokenSource.Token.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                if (importer != IntPtr.Zero)
                {
                    ParserInterface.ParserInterface_Cancel(this.importer);
                    importer = IntPtr.Zero;
                }
                return;
            }

            int nbrOfAttributes = ParserInterface.ParserInterface_GetAttributeCount(font);
            IntPtr ptrAttributes = IntPtr.Zero;

            // Allocates one unmanaged buffer of nbrOfAttributes structures for the native side to
            // fill; the loop reads each one at offset i times the struct size, then frees the
            // buffer. Example: three attributes of size S sit at offsets 0, S and 2S.
            ptrAttributes = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(Eldalor.Core.Attribute)) * nbrOfAttributes);
            ParserInterface.ParserInterface_GetAttributes(font, ptrAttributes);

            Dictionary<string, string> attributes = new Dictionary<string, string>();
            int offset = 0;
            for (int i = 0; i < nbrOfAttributes; i++)
            {
                Eldalor.Core.Attribute attribute = (Eldalor.Core.Attribute)System.Runtime.InteropServices.Marshal.PtrToStructure(IntPtr.Add(ptrAttributes, offset), typeof(Eldalor.Core.Attribute));
                // Add throws ArgumentException if the same key is reported twice for one font.
                attributes.Add(attribute.key, attribute.value);
                offset += System.Runtime.InteropServices.Marshal.SizeOf(typeof(Eldalor.Core.Attribute));
            }

            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrAttributes);


            List<Diagnostic> diagnostics = new List<Diagnostic>();
            // get diagnostics
            nbrOfAttributes = ParserInterface.ParserInterface_GetDiagnosticCount(font);
            // The diagnostics pass reuses the same count variable and buffer pointer, and runs
            // only when the font reports at least one diagnostic.
            if (nbrOfAttributes > 0)
            {
                ptrAttributes = IntPtr.Zero;

                ptrAttributes = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(Eldalor.Core.Diagnostic)) * nbrOfAttributes);
                ParserInterface.ParserInterface_GetDiagnostics(font, ptrAttributes);

                offset = 0;
                for (int i = 0; i < nbrOfAttributes; i++)
                {
                    Eldalor.Core.Diagnostic diagnostic = (Eldalor.Core.Diagnostic)System.Runtime.InteropServices.Marshal.PtrToStructure(IntPtr.Add(ptrAttributes, offset), typeof(Eldalor.Core.Diagnostic));
                    diagnostics.Add(diagnostic);
                    offset += System.Runtime.InteropServices.Marshal.SizeOf(typeof(Eldalor.Core.Diagnostic));
                }

                System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrAttributes);
            }

            FaFont importedFont = this.CreateFont(attributes, diagnostics);
            importedFonts.Add(importedFont);
            string message = "Importing " + importedFont.FontName + " ("+ current + " of " + total +")";
            // Progress is an integer percentage: current 3 of total 8 publishes 300 / 8 = 37.
            eventAggregator.GetEvent<ImportProgressEvent>().Publish(current * 100 / total);
        }

        /// <summary>
        /// Dispatcher.Invoke blocks the calling thread until the UI thread has published, so
        /// subscribers receive the list on the UI thread.
        /// </summary>
        public void ImportCompletion(bool cancel)
        {   
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                eventAggregator.GetEvent<ImportCompleteEvent>().Publish(importedFonts);
            }));
        }

        /// <summary>
        /// Builds an FaFont from the parser's string attributes: defaults first, then each optional
        /// key when present, with the name falling back from Fullname to Displayname to
        /// Postscriptname. Diagnostics become FaError rows.
        /// </summary>
        public FaFont CreateFont(Dictionary<string, string> attributes, List<Diagnostic> diagnostics)
        {
            var fam = new FaFont
                      {
                          Rating = 0,
						  Created = DateTime.Now,
                          SystemFont = false,
                          Active = false,
                          Owner = true,
                      };

            if (attributes.ContainsKey("FingerPrint"))
            {
                fam.Gid = attributes["FingerPrint"];
            }

            if (attributes.ContainsKey("Fullname"))
            {
                fam.FontName = attributes["Fullname"];
                
            }

            // With all three keys the file is located as fontsFolder\FontFilePath\CleanFileName,
            // while FaFontFile stores the path relative to the fonts folder. Example: FontFilePath
            // A and CleanFileName x.otf give the stored name A\x.otf.
            if (attributes.ContainsKey("CleanFileName") && attributes.ContainsKey("FontFilePath") && attributes.ContainsKey("FingerPrint"))
            {
                var faFontFilePath = System.IO.Path.Combine(ServiceLocator.Current.GetInstance<ISettingsService>().FontsFolder, attributes["FontFilePath"], attributes["CleanFileName"]);
                var fileName = System.IO.Path.Combine(attributes["FontFilePath"], attributes["CleanFileName"]);
                fam.FontFile = attributes["CleanFileName"];
                if (System.IO.File.Exists(faFontFilePath))
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(faFontFilePath);
                    // Convert.ToInt32 throws OverflowException for files larger than int.MaxValue
                    // bytes; a missing file leaves FileSize and LastModified at their defaults.
                    fam.FileSize = Convert.ToInt32(fi.Length);
                    fam.LastModified = fi.LastWriteTime;
                }
                fam.FaFontFiles = new List<FaFontFile>() { new FaFontFile(){ FileName=fileName, Md5 = attributes["FingerPrint"], FileSize=fam.FileSize, ModificationDate=DateTime.Now} };
                fam.FontFiles = fam.FontFile;
                // Type 1 fonts come as a .pfb and .pfm pair: whichever one was parsed, the other
                // name is made by swapping the extension and recorded with the PrinterFingerPrint
                // hash and the same FileSize. Example: Sample.pfb gives FontFiles "Sample.pfb,
                // Sample.pfm". The match is case-sensitive, and the indexer throws if
                // PrinterFingerPrint is absent.
                if (System.IO.Path.GetExtension(fam.FontFile) == ".pfb")
                {
                    fam.FontFiles += ", ";
                    fam.FontFiles += fam.FontFile.Replace(".pfb", ".pfm");
                    var md5 = attributes["PrinterFingerPrint"];
                    fam.FaFontFiles.Add(new FaFontFile() { FileName = fileName.Replace(".pfb", ".pfm"), Md5 = md5, FileSize = fam.FileSize, ModificationDate = DateTime.Now });
                }
                else if (System.IO.Path.GetExtension(fam.FontFile) == ".pfm")
                {
                    fam.FontFiles += ", ";
                    fam.FontFiles += fam.FontFile.Replace(".pfm", ".pfb");
                    var md5 = attributes["PrinterFingerPrint"];
                    fam.FaFontFiles.Add(new FaFontFile() { FileName = fileName.Replace(".pfm", ".pfb"), Md5 = md5, FileSize = fam.FileSize, ModificationDate = DateTime.Now });
                }
            }
            else
            {
                // Without the full key set the path comes from FontFilePath and FileName, and the
                // indexer throws KeyNotFoundException if either key is missing.
                fam.FontFile = System.IO.Path.Combine(attributes["FontFilePath"], attributes["FileName"]);
            }

            if (attributes.ContainsKey("Foundry"))
            {
                fam.FoundryName = attributes["Foundry"];
            }
            if (attributes.ContainsKey("Trademark"))
            {
                fam.Trademark = attributes["Trademark"];
            }
            if (attributes.ContainsKey("Familyname"))
            {
                fam.FamilyName = attributes["Familyname"];
            }
            if (attributes.ContainsKey("Type"))
            {
                // A TTC collection is stored with the TTF format.
                fam.FontFormat = attributes["Type"] == "TTC" ? "TTF" : attributes["Type"];
            }
            if (attributes.ContainsKey("Version"))
            {
                fam.Version = attributes["Version"];
            }
            if (attributes.ContainsKey("Copyright"))
            {
                fam.Copyright = attributes["Copyright"];
            }
            if (attributes.ContainsKey("SubFamilyname"))
            {
                fam.SubFamilyName = attributes["SubFamilyname"];
                fam.StyleName = fam.SubFamilyName;
            }
            if (string.IsNullOrEmpty(fam.FontName))
            {
                if (attributes.ContainsKey("Displayname"))
                {
                    fam.FontName = attributes["Displayname"];

                }
                if(string.IsNullOrEmpty(fam.FontName) && attributes.ContainsKey("Postscriptname"))
                {
                    fam.FontName = attributes["Postscriptname"];
                }
            }

            if (attributes.ContainsKey("Postscriptname"))
            {
                fam.PostscriptName = attributes["Postscriptname"];
            }

            foreach (var diagnostic in diagnostics)
            {
                var errorType = "Information";
                // Severity 0 maps to Warning, 1 to Error, and any other value to Information.
                if (diagnostic.severity == 0) errorType = "Warning";
                else if (diagnostic.severity == 1) errorType = "Error";
                fam.FaErrors.Add(new FaError()
                {
                    Created = DateTime.Now,
                    ErrorCode = diagnostic.code.ToString(),
                    ErrorDescription = diagnostic.description,
                    ErrorType = errorType
                });
            }           

            return fam;
        }
    }
}
