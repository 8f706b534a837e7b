/*
 * Runs a font import behind a progress dialog. When the view loads it expands the chosen Paths
 * into file paths on a background task and passes them to the importer service, which reports back
 * through the progress and completion events. The completion handler checks the analyzed fonts
 * against the database, saves the new ones as an import set and then sets DialogResult. State is
 * shared through fields: ErrorReport gathers path errors, tokenSource carries cancellation to both
 * the scan and the importer, and the result properties are filled before DialogResult becomes
 * true. On close, OnClosed either cancels or builds the report through ShowResults, which can
 * write it to a file with PrintResults and then publishes the added fonts.
 */
using Eldalor.Core;
using Eldalor.Core.Events;
using Eldalor.Orm;
using log4net;
using Unity;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using SetModule.Properties;
using SetModule.Views;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Telerik.Windows.Controls;
using Utilities;

namespace SetModule.ViewModels
{
    /// <summary>
    /// DialogResult holds the outcome. It is null while work runs, false after a cancel, a declined
    /// Type 1 prompt or a failed save, and true only after AddImportedFonts has finished without an
    /// exception.
    /// </summary>
    public class ImportProgressDialogModel : ViewModelBase
    {
        /// <summary>
        /// The logger is looked up on each access from the runtime type, so a subclass logs under
        /// its own type name.
        /// </summary>
        protected virtual ILog Logger => LogManager.GetLogger(GetType());

        #region properties

        private bool? dialogResult;
        public bool? DialogResult
        {
            get { return dialogResult; }
            set
            {
                dialogResult = value;
                OnPropertyChanged(() => DialogResult);
            }
        }

        private int percentage;
        public int Percentage
        {
            get { return percentage; }
            set
            {
                percentage = value;
                OnPropertyChanged(() => Percentage);
            }
        }

        private string percentageText;
        public string PercentageText
        {
            get { return percentageText; }
            set
            {
                percentageText = value;
                OnPropertyChanged(() => PercentageText);
            }
        }

        private bool isIndeterminate;
        public bool IsIndeterminate
        {
            get { return isIndeterminate; }
            set
            {
                isIndeterminate = value;
                OnPropertyChanged(() => IsIndeterminate);
            }
        }

        private bool canCancel;
        public bool CanCancel
        {
            get { return canCancel; }
            set
            {
                canCancel = value;
                OnPropertyChanged(() => CanCancel);
            }
        }

        public List<string> Paths { get; set; }

        public DelegateCommand CancelCommand { get; set; }

        public DelegateCommand ClosedCommand { get; set; }

        public DelegateCommand ViewLoadedCommand { get; set; }

        #endregion

        #region private properties

        private readonly IUnityContainer container;

        private readonly IEventAggregator eventAggregator;

        private readonly IFontImporterService importService;

        private readonly IFontService fontService;

        /// <summary>
        /// The context is captured when the model is constructed, and continuations scheduled on it
        /// run there. The model must therefore be built on the UI thread.
        /// FromCurrentSynchronizationContext throws InvalidOperationException when the current
        /// thread has no synchronization context.
        /// </summary>
        private readonly TaskScheduler syncContext = TaskScheduler.FromCurrentSynchronizationContext();

        /// <summary>
        /// There is one source per dialog and it is never replaced, so once it is cancelled it
        /// stays cancelled. The same instance is handed to the importer service, so Cancel reaches
        /// that work too.
        /// </summary>
        private CancellationTokenSource tokenSource = new CancellationTokenSource();

        #endregion

        #region result data

        /// <summary>
        /// The result properties are assigned only at the end of a successful AddImportedFonts.
        /// ShowResults relies on this, because it runs only when DialogResult is true.
        /// </summary>
        public FaFontSet ImportedSet { get; set; }

        public List<FaFont> ExistingFonts { get; set; }

        public List<FaFont> CorruptFonts { get; set; }

        public List<FaFont> InvalidPlatformFonts { get; set; }

        /// <summary>
        /// ErrorReport is created in OnViewLoaded. It collects one line per rejected path or failed
        /// enumeration and ends up in the Errors section of the report.
        /// </summary>
        public StringBuilder ErrorReport { get; set; }

        #endregion

        public ImportProgressDialogModel(
            IUnityContainer container,
            IEventAggregator eventAggregator,
            IFontImporterService importService,
            IFontService fontService)
        {
            this.container = container;
            this.eventAggregator = eventAggregator;
            this.importService = importService;
            this.fontService = fontService;
            // The handlers use Prism's default publisher thread, so they can run off the UI
            // thread. OnClosed removes both subscriptions.
            eventAggregator.GetEvent<ImportProgressEvent>().Subscribe(OnImportProgress);
            eventAggregator.GetEvent<ImportCompleteEvent>().Subscribe(OnImportComplete);
            CancelCommand = new DelegateCommand(OnCancel);
            ClosedCommand = new DelegateCommand(OnClosed);
            ViewLoadedCommand = new DelegateCommand(OnViewLoaded);
            IsIndeterminate = false;
            CanCancel = true;
        }

        /// <summary>
        /// This flag stops OnViewLoaded from starting a second scan if the view's Loaded fires
        /// again. It is cleared only after the save step ends or the Type 1 prompt is declined.
        /// </summary>
        public bool Importing;

		private void OnViewLoaded()
		{
			if (!Importing)
			{
				Importing = true;
				ErrorReport = new StringBuilder();
				var allFiles = new List<string>();
				// The scan has no known length, so the bar stays indeterminate until the importer
				// takes over.
				PercentageText = "Finding fonts";
				IsIndeterminate = true;

				Task.Run(() =>
				{
					// Each entry is handled one of three ways. An entry with invalid characters is
					// only recorded. An existing directory is expanded into its files. Anything
					// else, such as a single font file, is passed on as it stands.
					foreach (var path in Paths)
					{
						if (FileUtilities.FilePathHasInvalidChars(path) == false)
						{
                            var info = new DirectoryInfo(path);

                            if (info.Exists)
							{
                                var files = new List<string>();
                                Logger.Info("Path:  " + path);

                                try
								{
									// EnumerateAtPath fills the list through the ref argument. If
									// it throws, the catch below skips this path's files and moves
									// on to the next path.
									FileUtilities.EnumerateAtPath(info, ref files);

									foreach (var file in files)
									{
										try
										{
											// Cancellation is checked once per file. On cancel the
											// collected list is cleared and the inner loop ends.
											// The outer loop can still go on, but the
											// continuation's cancellation check decides the
											// outcome whatever allFiles then holds.
											tokenSource.Token.ThrowIfCancellationRequested();
										}
										catch (OperationCanceledException)
										{
											allFiles.Clear();
											break;
										}

										if (FileUtilities.FilePathHasInvalidChars(file))
										{
											ErrorReport.Append("Invalid characters in path:  ").Append(file).Append(Environment.NewLine);
											continue;
										}

										allFiles.Add(file);
										Logger.Info("File:  " + file);
									}
								}
								catch (Exception e)
								{
									// The failure is logged and written to the report together
									// with the path, so the scan continues with the remaining
									// paths.
									Logger.Error(e);
									ErrorReport.Append(e.Message).Append("  Path:  ").Append(path).Append(Environment.NewLine);
								}
							}
						    else
						    {
						        // A path that is not an existing directory goes to the importer
						        // unchecked, so a missing path is left to the importer to handle.
						        allFiles.Add(path);
						    }
						}
						else
						{
							ErrorReport.Append("Invalid characters in path:  ").Append("  Path:  ").Append(path).Append(Environment.NewLine);
						}
					}

				}, tokenSource.Token).ContinueWith(t =>
				{
					// This continuation runs on the UI context whether the scan ended normally,
					// faulted or was cancelled. If the scan was cancelled or found nothing, it
					// skips the importer and completes with an empty list. For example, after a
					// cancel OnImportComplete([]) returns at its DialogResult guard. When nothing
					// was found it saves an empty result and reports 0 imported fonts.
					if (!tokenSource.IsCancellationRequested && allFiles.Any())
					{
						IsIndeterminate = false;
						// The importer reports back through ImportProgressEvent and
						// ImportCompleteEvent rather than through a return value.
						importService.ImportFonts(allFiles, tokenSource);
					}
					else
					{
						OnImportComplete(new List<FaFont>());
					}
				}, syncContext);
			}
		}

		/// <summary>
		/// The importer's progress number is shown as is, both as the bar value and in the text.
		/// </summary>
		public void OnImportProgress(int progress)
        {
            Percentage = progress;
            PercentageText = "Analyzing Fonts:  " + progress + " %";
        }

        public void OnImportComplete(List<FaFont> fonts)
        {
            // This returns only when DialogResult is false, that is after a cancel. A null result,
            // meaning still running, lets the completion continue.
            if (DialogResult != null && false == DialogResult.GetValueOrDefault())
            {
                return;
            }

            // Both values are raised one after the other, so bindings briefly see 100 % and then
            // switch to the duplicate check starting at 0.
            Percentage = 100;
            PercentageText = "Analyzing Fonts:  " + 100 + " %";
            Percentage = 0;
            PercentageText = "Checking For Duplicates...";
            // From here cancelling is disabled. AddImportedFonts never checks tokenSource, so the
            // save runs to its end once started.
            CanCancel = false;

            var @continue = true;
            // A font with format "T1" needs the user's consent before anything is saved. Otherwise
            // the save starts at once.
            if (fonts.Any(f => f.FontFormat == "T1"))
            {
                // The handler can run on the publisher's thread, so the prompt is built and shown
                // through the UI dispatcher.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var p = new DialogParameters();
                    p.Header = Resources.FontAgentHeader;
                    p.Content = "You are attempting to import one or more Windows Type 1 Postscript fonts, which" + Environment.NewLine +
                    "are no longer supported by Microsoft. You can import the fonts, but" + Environment.NewLine +
                    "they might not render properly in Windows applications including" + Environment.NewLine +
                    "Microsoft Office, Adobe applications and FontAgent." + Environment.NewLine +
                    Environment.NewLine + "Continue with the import?";
                    // A dialog closed without an answer has a null result, which counts as "no".
                    // Confirm does not wait for the answer, so the import goes on from here.
                    p.Closed = (se, eo) =>
                    {
                        @continue = eo.DialogResult.GetValueOrDefault();

                        if (@continue)
                        {
                            Task.Run(() =>
                            {
                                AddImportedFonts(fonts);
                            }).ContinueWith(t =>
                            {
                                Importing = false;
                                // Set only after the save task ends, so the result properties are filled
                                // before the dialog reports success; a failed save is not reported as one.
                                DialogResult = !t.IsFaulted;
                            }, syncContext);
                        }
                        else
                        {
                            // Declining skips the save. OnClosed then sees a false result and
                            // cancels tokenSource.
                            Importing = false;
                            DialogResult = false;
                        }
                    };
                    p.Owner = Application.Current.MainWindow;
                    p.DialogStartupLocation = WindowStartupLocation.CenterOwner;
                    RadWindow.Confirm(p);
                });
            }
            else
            {
                // This is the same save-then-report sequence as the accepted Type 1 branch. A
                // fault in AddImportedFonts leaves DialogResult false.
                Task.Run(() =>
                {
                    AddImportedFonts(fonts);
                }).ContinueWith(t =>
                {
                    Importing = false;
                    DialogResult = !t.IsFaulted;
                }, syncContext);
            }

        }

        /// <summary>
        /// The token is cancelled before the result changes. That way a completion arriving later
        /// meets the false result and stops at the guard.
        /// </summary>
        public void OnCancel()
        {
            tokenSource.Cancel();
            DialogResult = false;
        }

        /// <summary>
        /// The subscriptions are removed first, so no event reaches a closed dialog. A null or
        /// false result cancels any importer work still running. Only a true result, which
        /// guarantees the result properties are set, leads to the report.
        /// </summary>
        private void OnClosed()
        {
            eventAggregator.GetEvent<ImportProgressEvent>().Unsubscribe(OnImportProgress);
            eventAggregator.GetEvent<ImportCompleteEvent>().Unsubscribe(OnImportComplete);
            if (DialogResult.GetValueOrDefault() == false)
            {
                tokenSource.Cancel();
            }
            else
            {
                ShowResults(ImportedSet, ExistingFonts, CorruptFonts);
            }
        }

        /// <summary>
        /// Builds the report in sections: header, summary, errors, duplicates and a CSV-like list
        /// of imported fonts. Each list is sorted by FontName and shows at most 1000 entries. The
        /// report is shown modally and, if accepted, offered for saving. The added fonts are
        /// published only after that.
        /// </summary>
        protected void ShowResults(FaFontSet importedSet, List<FaFont> existingFonts, List<FaFont> badFonts)
        {
            var resultsText = new StringBuilder();
            resultsText.Append("Created:  ")
                .Append(Environment.NewLine)
                .Append("\t").Append("Font Agent 10")
                .Append(Environment.NewLine)
                .Append("\t").Append(DateTime.Now.ToShortDateString())
                .Append(Environment.NewLine)
                .Append(Environment.NewLine).Append("Summary:  ")
                .Append(Environment.NewLine)
                .Append("\t").Append("Imported " + importedSet.FaFonts.Count + " fonts")
                .Append(Environment.NewLine)
                .Append(Environment.NewLine).Append("Errors:")
                .Append(Environment.NewLine);
            // Corrupt fonts take precedence: ErrorReport appears only when there are none, so path
            // errors are left out whenever a font is corrupt.
            if (badFonts.Any())
            {
                resultsText.Append("\t").Append("Found " + badFonts.Count + " corrupt fonts")
                    .Append(Environment.NewLine);

                // The count line gives the full total while the listing stops at 1000. For
                // example, 1500 corrupt fonts print "Found 1500" followed by 1000 entries.
                foreach (var f in badFonts.OrderBy(f => f.FontName).Take(1000))
                {
                    resultsText.Append("\t");
                    // Empty fields are skipped here, because a corrupt font may lack names. The
                    // separator follows each printed field.
                    if (!string.IsNullOrEmpty(f.FontName)) resultsText.Append(f.FontName).Append(", ");
                    if (!string.IsNullOrEmpty(f.FamilyName)) resultsText.Append(f.FamilyName).Append(", ");
                    if (!string.IsNullOrEmpty(f.FoundryName)) resultsText.Append(f.FoundryName).Append(", ");
                    if (!string.IsNullOrEmpty(f.FontFile)) resultsText.Append(f.FontFile);
                    resultsText.Append(Environment.NewLine);
                }
            }
            else if (ErrorReport.ToString().Length > 0)
            {
                resultsText.Append(ErrorReport.ToString());
            }
            else
            {
                resultsText.Append("\t").Append("No errors");
                resultsText.Append(Environment.NewLine);
            }

            resultsText.Append(Environment.NewLine).Append("Duplicates:")
                .Append(Environment.NewLine);
            if (existingFonts.Any())
            {
                resultsText.Append("\t").Append("Found " + existingFonts.Count + " duplicate fonts")
                    .Append(Environment.NewLine);
                // Duplicates print all four fields with their separators, even when a field is
                // empty.
                foreach (var f in existingFonts.OrderBy(f => f.FontName).Take(1000))
                {
                    resultsText.Append("\t").Append(f.FontName).Append(", ").Append(f.FamilyName).Append(", ")
                        .Append(f.FoundryName).Append(", ").Append(f.FontFile);
                    resultsText.Append(Environment.NewLine);
                }
            }
            else
            {
                resultsText.Append("\t").Append("No duplicates");
                resultsText.Append(Environment.NewLine);
            }

            resultsText.Append(Environment.NewLine).Append("Details:")
                .Append(Environment.NewLine);
            resultsText.Append("\t").Append("Imported fonts in CSV format")
                .Append(Environment.NewLine);
            resultsText.Append("\t").Append("\t").Append("FontName, FamilyName, FoundryName, File")
                .Append(Environment.NewLine)
                .Append(Environment.NewLine);
            foreach (var f in importedSet.FaFonts.OrderBy(f => f.FontName).Take(1000))
            {
                resultsText.Append("\t").Append(f.FontName).Append(", ").Append(f.FamilyName).Append(", ")
                    .Append(f.FoundryName).Append(", ").Append(f.FontFile);
                resultsText.Append(Environment.NewLine);
            }

            // The view must have an ImportResultsViewModel as its DataContext. Any other
            // DataContext makes the cast below null and the assignment throws.
            ImportResultsView dialog = container.Resolve<ImportResultsView>();
            dialog.Owner = container.Resolve<IShell>() as System.Windows.Controls.ContentControl;
            (dialog.DataContext as ImportResultsViewModel).ImportResultsText = resultsText.ToString();
            // ShowDialog blocks until the results window closes. Its result decides whether saving
            // is offered.
            dialog.ShowDialog();

            if (dialog.DialogResult ?? false)
            {
                var fd = new SaveFileDialog();
                fd.FileName = "ImportResults.txt";
                fd.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";

                // Dismissing the save dialog skips writing. The events below are still published.
                var result = fd.ShowDialog();
                if (result ?? false)
                {
                    PrintResults(fd.FileName, importedSet, existingFonts, badFonts);
                }
            }

            // When no new font was saved, the set was never written to the database, so nothing is
            // published.
            if (importedSet.FaFonts.Any())
            {
                eventAggregator.GetEvent<FontsAddedEvent>().Publish(importedSet.FaFonts.ToList());
                eventAggregator.GetEvent<ImportSetAddedEvent>().Publish(importedSet);
            }
        }

        /// <summary>
        /// Writes the same sections as ShowResults to the chosen file; File.CreateText replaces any
        /// existing file. Unlike the window text, the corrupt and duplicate lists here are not
        /// capped, and only the imported list stops at 1000. IO errors propagate to the caller.
        /// </summary>
        protected void PrintResults(string file, FaFontSet importedSet, List<FaFont> existingFonts, List<FaFont> badFonts)
        {
            // Create a file to write to.
            using (var sw = File.CreateText(file))
            {
                sw.WriteLine("Created:  ");
                sw.WriteLine("	 Font Agent 10");
                sw.WriteLine("	" + DateTime.Now.ToShortDateString());
                sw.WriteLine(string.Empty);
                sw.WriteLine("Summary:  ");
                sw.WriteLine(string.Empty);
                sw.WriteLine("	 Imported " + importedSet.FaFonts.Count + " fonts");
                sw.WriteLine(string.Empty);
                sw.WriteLine("Errors:");
                sw.WriteLine(string.Empty);
                if (badFonts.Any())
                {
                    sw.WriteLine("	Found " + badFonts.Count + " corrupt fonts");
                    foreach (var font in badFonts.OrderBy(f => f.FontName))
                    {
                        sw.Write("	");
                        if (!string.IsNullOrEmpty(font.FontName))
                        {
                            sw.Write(font.FontName + ", ");
                        }

                        if (!string.IsNullOrEmpty(font.FamilyName))
                        {
                            sw.Write(font.FamilyName + ", ");
                        }

                        if (!string.IsNullOrEmpty(font.FoundryName))
                        {
                            sw.Write(font.FoundryName + ", ");
                        }

                        if (!string.IsNullOrEmpty(font.FontFile))
                        {
                            sw.Write(font.FontFile);
                        }

                        sw.WriteLine(string.Empty);
                    }
                }
                else
                {
                    if (ErrorReport.ToString().Length > 0)
                    {
                        // Each ErrorReport line already ends with a newline, so Write is used
                        // instead of WriteLine.
                        sw.Write(ErrorReport.ToString());
                    }
                    else
                    {
                        sw.WriteLine("	No errors");
                    }
                }
                sw.WriteLine(string.Empty);
                sw.WriteLine("Duplicates:");
                sw.WriteLine(string.Empty);
                if (existingFonts.Any())
                {
                    sw.WriteLine("	Found " + existingFonts.Count + " duplicate fonts");
                    foreach (var font in existingFonts.OrderBy(f => f.FontName))
                    {
                        sw.WriteLine("	" + font.FontName + ", " + font.FamilyName + ", " + font.FoundryName + ", " + font.FontFile);
                    }
                }
                else
                {
                    sw.WriteLine("	No duplicates");
                }
                sw.WriteLine(string.Empty);
                sw.WriteLine("Details:");
                sw.WriteLine(string.Empty);
                sw.WriteLine("	Imported fonts in CSV format");
                sw.WriteLine("		FontName, FamilyName, FoundryName, File");
                sw.WriteLine(string.Empty);
                // This is the only capped list in the file: at most 1000 imported fonts, sorted by
                // FontName.
                foreach (var font in importedSet.FaFonts.OrderBy(f => f.FontName).Take(1000))
                {
                    sw.WriteLine("	" + font.FontName + ", " + font.FamilyName + ", " + font.FoundryName + ", " + font.FontFile);
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread and marshals every UI update through the dispatcher. It splits
        /// the fonts into invalid and valid, checks each valid font's Gid against the database,
        /// saves a new set holding only the unseen fonts and hands those fonts to the font service.
        /// It fills the result properties last, and only when no exception occurred.
        /// </summary>
        protected void AddImportedFonts(List<FaFont> fonts)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            int chunk;

            // The set name is the current local time. The Gid is a fresh GUID in upper case.
            var set = new FaFontSet
            {
                SetType = (int)EntityEnums.SetType.ImportFontsSet,
                Gid = Guid.NewGuid().ToString().ToUpper(),
                SetName = DateTime.Now.ToString(),
                Created = DateTime.Now,
                LastModified = DateTime.Now
            };

            // A font with error code 10000 or 10001 counts as invalid for the platform. badFonts
            // keeps the fonts with at least one other code. A font with both kinds lands in both
            // lists, and an invalid font with no errors lands in neither.
            var badFonts = fonts.Where(f => !f.IsValid).ToList();
            var invalidPlatformFonts = badFonts.Where(f => f.FaErrors.Any(e => (e.ErrorCode == "10000" || e.ErrorCode == "10001"))).ToList();
            badFonts = badFonts.Where(f => f.FaErrors.Any(e => !(e.ErrorCode == "10000" || e.ErrorCode == "10001"))).ToList();

            var existingFonts = new List<FaFont>();

            try
            {
                fonts = fonts.Where(f => f.IsValid).ToList();

                using (var db = new EldalorEntityFactory().GetEntities())
                {
                    var fontsImported = false;
                    var fontsToAdd = new List<FaFont>();
                    // Chunk sets how often progress is pushed to the UI. For example, 2500 fonts
                    // gives chunk 10, so updates happen at indexes 0, 10, …, 2490: 250 dispatcher
                    // calls instead of 2500.
                    chunk = 1;
                    if (fonts.Count > 10000)
                    {
                        chunk = 100;
                    }
                    else if (fonts.Count > 1000)
                    {
                        chunk = 10;
                    }
                    else if (fonts.Count > 100)
                    {
                        chunk = 5;
                    }

                    long fileSize = 0;

                    fonts.ForEach(f =>
                    {
                        if (f.IsValid)
                        {
                            // This is one query per font, run without change tracking. It sees
                            // only rows already saved, so two fonts in this batch with the same
                            // Gid both count as new.
                            var unique = !db.FaFonts.AsNoTracking().Any(e => e.Gid == f.Gid);
                            var index = fonts.IndexOf(f);

                            if (index % chunk == 0)
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    // This uses integer division on the first index of f. For
                                    // example, index 250 of 1000 fonts shows 25 %.
                                    Percentage = index * 100 / fonts.Count;
                                    PercentageText = "Checking for Duplicates:  " + Percentage + " %";
                                });
                            }

                            if (unique)
                            {
                                fontsImported = true;
                                fontsToAdd.Add(f);
                                fileSize += f.FileSize;
                            }
                            else
                            {
                                existingFonts.Add(f);
                            }
                        }
                        else
                        {
                            badFonts.Add(f);
                        }
                    });

                    Logger.Debug("Checking for duplicates:  " + stopWatch.Elapsed);
                    stopWatch.Restart();

                    // The set row is written only when at least one font is new. Otherwise
                    // ImportedSet still receives this unsaved, empty set.
                    if (fontsImported)
                    {
                        // The total of the new fonts, the ones the set holds.
                        set.FileSize = fileSize;
                        db.FaFontSets.Add(set);
                        db.SaveChanges();
                    }

                    // Fonts are attached to the saved set. Changes are flushed at positions 0,
                    // 5000, 10000 and so on, and once more after the loop. For example, 12000
                    // fonts are flushed at 0, 5000 and 10000, with the final save writing the
                    // rest.
                    fontsToAdd.ForEach(f =>
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // The percentage is based on the new fonts only. For example, position
                            // 50 of 200 gives 25 %.
                            Percentage = fontsToAdd.IndexOf(f) * 100 / fontsToAdd.Count;
                            PercentageText = "Importing Fonts:  " + Percentage + " %";
                        });

                        set.FaFonts.Add(f);
                        if (fontsToAdd.IndexOf(f) % 5000 == 0)
                        {
                            db.SaveChanges();
                        }
                    });

                    db.SaveChanges();
                    Logger.Debug("Added fonts to db:  " + stopWatch.Elapsed);
                    stopWatch.Restart();
                    // fontService.AddFonts runs on the UI thread through Invoke. The bar shows
                    // indeterminate because that step reports no progress.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        IsIndeterminate = true;
                        PercentageText = "Completing Import...";

                        fontService.AddFonts(fontsToAdd.ToList());
                    });
                }
            }
            catch (Exception e)
            {
                // Errors are logged and passed on, so the dialog does not close as a successful
                // import and no results are set.
                Logger.Error(e);
                throw;
            }

            // build the data for the results page.
            ImportedSet = set;
            // These lines are reached only after the using block has completed, so a thrown error
            // leaves the previous values in place.
            ExistingFonts = existingFonts;
            CorruptFonts = badFonts;
            InvalidPlatformFonts = invalidPlatformFonts;
        }
    }
}
