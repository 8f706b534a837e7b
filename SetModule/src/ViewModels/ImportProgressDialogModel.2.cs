/*
 * Runs a font import dialog. When the view loads, a background task expands the chosen paths into
 * a file list and hands it to the importer service. Progress and completion come back through
 * aggregated events. On completion the dialog may first ask for confirmation, then checks each
 * valid font against the database by Gid and saves the new ones in a freshly created set. Progress
 * reaches the bound properties through the dispatcher. One cancellation token source is shared by
 * the scan, the importer and the cancel and close handlers. Setting DialogResult ends the dialog,
 * and it is true only after a save that did not fault.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Eldalor.Core;
using Eldalor.Core.Events;
using Eldalor.Orm;
using log4net;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using SetModule.Views;
using Telerik.Windows.Controls;
using Utilities;
using RadWindow = Telerik.Windows.Controls.RadWindow;

namespace SetModule.ViewModels
{
    public class ImportProgressDialogModel : ViewModelBase
    {
        /// <summary>
        /// Captured in the field initializer, so the model must be built on the UI thread; every
        /// continuation scheduled on it updates bound properties and DialogResult on that thread.
        /// </summary>
        private readonly TaskScheduler syncContext = TaskScheduler.FromCurrentSynchronizationContext();
        private readonly IUnityContainer container;
        private readonly IEventAggregator eventAggregator;
        private readonly IFontImporterService importService;
        private readonly IFontService fontService;
        /// <summary>
        /// One source serves the dialog's whole life, and a cancelled source stays cancelled, so
        /// this instance cannot start a second import after a cancel.
        /// </summary>
        private CancellationTokenSource tokenSource = new CancellationTokenSource();
        private bool? dialogResult;

        private int percentage;
        /// <summary>
        /// Stops OnViewLoaded from starting a second scan if the view loads again; it goes back to
        /// false only when the save finishes or the "T1" prompt is declined.
        /// </summary>
        public bool Importing;
        private string percentageText;

        private bool isIndeterminate;
        private bool canCancel;
        /// <summary>
        /// Resolved on every access with the runtime type, so a subclass logs under its own type.
        /// </summary>
        protected virtual ILog Logger => LogManager.GetLogger(GetType());

        /// <summary>
        /// Null means the dialog is still running. OnImportComplete treats null as leave to go on,
        /// while OnClosed treats null as an unsuccessful close and cancels the token.
        /// </summary>
        public bool? DialogResult
        {
            get => dialogResult;
            set
            {
                dialogResult = value;
                OnPropertyChanged(() => DialogResult);
            }
        }

        public int Percentage
        {
            get => percentage;
            set
            {
                percentage = value;
                OnPropertyChanged(() => Percentage);
            }
        }

        public string PercentageText
        {
            get => percentageText;
            set
            {
                percentageText = value;
                OnPropertyChanged(() => PercentageText);
            }
        }

        public bool IsIndeterminate
        {
            get => isIndeterminate;
            set
            {
                isIndeterminate = value;
                OnPropertyChanged(() => IsIndeterminate);
            }
        }

        public bool CanCancel
        {
            get => canCancel;
            set
            {
                canCancel = value;
                OnPropertyChanged(() => CanCancel);
            }
        }

        /// <summary>
        /// Must be set before the view loads; a null list faults the scan task, and its
        /// continuation then completes with an empty font list.
        /// </summary>
        public List<string> Paths { get; set; }

        public DelegateCommand CancelCommand { get; set; }
        public DelegateCommand ClosedCommand { get; set; }
        public DelegateCommand ViewLoadedCommand { get; set; }

        /// <summary>
        /// These four results are written at the end of AddImportedFonts and only when the save did
        /// not throw.
        /// </summary>
        public FaFontSet ImportedSet { get; set; }
        public List<FaFont> ExistingFonts { get; set; }
        public List<FaFont> CorruptFonts { get; set; }
        public List<FaFont> InvalidPlatformFonts { get; set; }
        /// <summary>
        /// Filled by the scan with one newline-terminated line per problem and printed in the
        /// results only when no corrupt fonts were found.
        /// </summary>
        public StringBuilder ErrorReport { get; set; }

        public ImportProgressDialogModel(IUnityContainer container, IEventAggregator eventAggregator,
            IFontImporterService importService, IFontService fontService)
        {
            this.container = container;
            this.eventAggregator = eventAggregator;
            this.importService = importService;
            this.fontService = fontService;
            // Both subscriptions are dropped again in OnClosed, so a closed dialog stops reacting
            // to later imports.
            this.eventAggregator.GetEvent<ImportProgressEvent>().Subscribe(OnImportProgress);
            this.eventAggregator.GetEvent<ImportCompleteEvent>().Subscribe(OnImportComplete);

            CancelCommand = new DelegateCommand(OnCancel);
            ClosedCommand = new DelegateCommand(OnClosed);
            ViewLoadedCommand = new DelegateCommand(OnViewLoaded);

            IsIndeterminate = false;
            CanCancel = true;
        }

        private void OnViewLoaded()
        {
            if (!Importing)
            {
                Importing = true;
                // A fresh report for each scan, so errors from an earlier run never appear in the
                // new results.
                ErrorReport = new StringBuilder();
                ErrorReport = new StringBuilder();
                List<string> allFiles = new List<string>();
                PercentageText = "Finding fonts";
                IsIndeterminate = true;
                // The token is passed to Task.Run, so a cancel before the task starts cancels it.
                // The continuation still runs on every outcome.
                Task.Run(() =>
                {
                    foreach (var path in Paths)
                    {
                        // A top-level path with bad characters is only reported and never scanned
                        // or imported.
                        if (FileUtilities.FilePathHasInvalidChars(path))
                        {
                            ErrorReport.Append("Invalid characters in path:  ")
                                .Append("  Path:  ").Append(path).Append(Environment.NewLine);

                            continue;
                        }

                        if (Directory.Exists(path))
                        {
                            var allPaths = new List<string>();
                            Logger.Info("Path:  " + path);
                            try
                            {
                                // Any exception while enumerating or walking this directory is
                                // logged and reported against the top-level path. Files already
                                // taken from it stay in the list, and the remaining paths are
                                // still scanned.
                                FileUtilities.EnumerateAtPath(new DirectoryInfo(path), ref allPaths);
                                foreach (var file in allPaths)
                                {
                                    try
                                    {
                                        // Cancellation is checked once per file. On cancel the
                                        // whole list is cleared and the scan stops, so the
                                        // continuation takes its empty-result branch.
                                        tokenSource.Token.ThrowIfCancellationRequested();
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        allFiles.Clear();
                                        return;
                                    }

                                    if (FileUtilities.FilePathHasInvalidChars(file))
                                    {
                                        ErrorReport.Append("Invalid characters in path:  ")
                                            .Append(file)
                                            .Append(Environment.NewLine);
                                    }
                                    else
                                    {
                                        allFiles.Add(file);
                                    }

                                    Logger.Info("File:  " + file);
                                }
                            }
                            catch (Exception exception)
                            {
                                Logger.Error(exception);
                                ErrorReport.Append(exception.Message).Append("  Path:  ").Append(path)
                                    .Append(Environment.NewLine);
                            }
                        }
                        else
                        {
                            // Any path that is not an existing directory is passed on as a file,
                            // even if nothing exists at it, and the importer deals with it.
                            allFiles.Add(path);
                        }
                    }
                }, tokenSource.Token).ContinueWith(t =>
                {
                    // For example, a folder holding three valid files plus one loose file path
                    // gives four files for the importer. A cancel or an empty list skips the
                    // importer and completes at once with no fonts.
                    if (!tokenSource.IsCancellationRequested && allFiles.Any())
                    {
                        IsIndeterminate = false;
                        // The importer gets the same token source, so Cancel stops it as well; it
                        // answers through the progress and complete events.
                        importService.ImportFonts(allFiles, tokenSource);
                    }
                    else
                    {
                        OnImportComplete(new List<FaFont>());
                    }
                }, syncContext);
            }
        }

        public void OnImportProgress(int progress)
        {
            Percentage = progress;
            // For example, a progress of 42 shows "Analyzing Fonts:  42 %".
            PercentageText = "Analyzing Fonts:  " + progress + " %";
        }

        public void OnImportComplete(List<FaFont> fonts)
        {
            // Once Cancel has set DialogResult to false, a late completion is ignored. An empty
            // list still goes on to AddImportedFonts, which then writes no set.
            if (DialogResult ?? true)
            {
                Percentage = 100;
                PercentageText = "Analyzing Fonts:  " + 100 + " %";
                // The bar is reset to zero for the duplicate-check phase. Cancel is switched off
                // because the saving code never reads the token.
                Percentage = 0;
                PercentageText = "Checking For Duplicates...";
                CanCancel = false;
                var @continue = true;
                // "T1" fonts trigger a confirmation first; Confirm does not wait for the answer, so
                // the import goes on from its Closed callback.
                if (fonts.Any(f => f.FontFormat == "T1"))
                {
                    // Invoked on the dispatcher because the completion event may arrive off the UI
                    // thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var parameters = new DialogParameters();
                        parameters.Header = SetModule.Properties.Resources.FontAgentHeader;
                        parameters.Content = "You are attempting to import one or more Windows Type 1 Postscript fonts, which" +
                                             Environment.NewLine +
                                             "are no longer supported by Microsoft. You can import the fonts, but" +
                                             Environment.NewLine +
                                             "they might not render properly in Windows applications including" +
                                             Environment.NewLine +
                                             "Microsoft Office, Adobe applications and FontAgent." +
                                             Environment.NewLine + Environment.NewLine + "Continue with the import?";
                        parameters.Closed = (se, eo) =>
                        {
                            // Closing the prompt without an answer gives a null result, which
                            // counts as "no".
                            @continue = eo.DialogResult ?? false;

                            if (@continue)
                            {
                                // The save runs off the UI thread; its continuation returns to the
                                // UI context to end the dialog.
                                Task.Run(() => { AddImportedFonts(fonts); }).ContinueWith(t =>
                                {
                                    Importing = false;
                                    // A failed save is not reported as an import.
                                    DialogResult = !t.IsFaulted;
                                }, syncContext);
                            }
                            else
                            {
                                Importing = false;
                                DialogResult = false;
                            }
                        };
                        // Centred on the main window so the prompt sits over the application and
                        // not over this dialog.
                        parameters.Owner = Application.Current.MainWindow;
                        parameters.DialogStartupLocation = WindowStartupLocation.CenterOwner;
                        RadWindow.Confirm(parameters);
                    });
                }
                else
                {
                    // Same path as after a confirmed prompt, but without asking.
                    Task.Run(() => { AddImportedFonts(fonts); }).ContinueWith(t =>
                    {
                        Importing = false;
                        DialogResult = !t.IsFaulted;
                    }, syncContext);
                }
            }
        }

        /// <summary>
        /// Closes the dialog as not imported. The scan stops at its next file check, and the
        /// importer sees the same token.
        /// </summary>
        public void OnCancel()
        {
            tokenSource.Cancel();
            DialogResult = false;
        }

        private void OnClosed()
        {
            // Unsubscribing here pairs with the constructor, so events from later imports no
            // longer reach this closed model.
            eventAggregator.GetEvent<ImportProgressEvent>().Unsubscribe(OnImportProgress);
            eventAggregator.GetEvent<ImportCompleteEvent>().Unsubscribe(OnImportComplete);
            // A dialog closed without a true result, such as through the window frame while
            // DialogResult is still null, also cancels any work still running.
            if (!(DialogResult ?? false))
            {
                tokenSource.Cancel();
            }
        }

        /// <summary>
        /// Builds the created, summary, errors, duplicates and details sections as text. Each list
        /// is sorted by FontName and cut to its first 1000 entries. The text is shown in a modal
        /// results dialog; a true result offers to save the full report. The added events are
        /// published whenever the set holds fonts, whatever the user chose. ShowDialog means it
        /// must run on the UI thread.
        /// </summary>
        protected void ShowResults(FaFontSet importedSet, List<FaFont> existingFonts, List<FaFont> badFonts)
        {
            var resultsText = new StringBuilder();
            resultsText.Append("Created:  ")
                .Append(Environment.NewLine)
                .Append("\t").Append("Font Agent 9")
                .Append(Environment.NewLine)
                .Append("\t").Append(DateTime.Now.ToShortDateString())
                .Append(Environment.NewLine)
                .Append(Environment.NewLine).Append("Summary:  ")
                .Append(Environment.NewLine)
                .Append("\t").Append("Imported " + importedSet.FaFonts.Count + " fonts")
                .Append(Environment.NewLine)
                .Append(Environment.NewLine).Append("Errors:")
                .Append(Environment.NewLine);
            // Corrupt fonts take precedence: scan errors from ErrorReport are shown only when no
            // font is corrupt.
            if (badFonts.Any())
            {
                resultsText.Append("\t").Append("Found " + badFonts.Count + " corrupt fonts")
                    .Append(Environment.NewLine);

                foreach (var f in badFonts.OrderBy(f => f.FontName).Take(1000))
                {
                    resultsText.Append("\t");
                    // Empty fields are left out, so a corrupt font known only by its file gives a
                    // line with just the file path.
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

            ImportResultsView dialog = container.Resolve<ImportResultsView>();
            dialog.Owner = container.Resolve<IShell>() as System.Windows.Controls.ContentControl;
            (dialog.DataContext as ImportResultsViewModel).ImportResultsText = resultsText.ToString();
            dialog.ShowDialog();

            if (dialog.DialogResult ?? false)
            {
                var fd = new SaveFileDialog();
                fd.FileName = "ImportResults.txt";
                fd.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";

                var result = fd.ShowDialog();
                // A null result from the save dialog counts as cancelled, and nothing is written.
                if (result ?? false)
                {
                    PrintResults(fd.FileName, importedSet, existingFonts, badFonts);
                }
            }

            // Other parts of the application hear of the fonts and the set only when at least one
            // font was imported.
            if (importedSet.FaFonts.Any())
            {
                eventAggregator.GetEvent<FontsAddedEvent>().Publish(importedSet.FaFonts.ToList());
                eventAggregator.GetEvent<ImportSetAddedEvent>().Publish(importedSet);
            }
        }

        /// <summary>
        /// Writes the same sections as ShowResults to a file, replacing any file already at that
        /// path. Corrupt and duplicate fonts are written in full, while only the first 1000
        /// imported fonts are listed under details.
        /// </summary>
        protected void PrintResults(string file, FaFontSet importedSet, List<FaFont> existingFonts, List<FaFont> badFonts)
        {
            using (var sw = File.CreateText(file))
            {
                sw.WriteLine("Created:  ");
                sw.WriteLine("\t Font Agent 9");
                sw.WriteLine("\t" + DateTime.Now.ToShortDateString());
                sw.WriteLine(string.Empty);
                sw.WriteLine("Summary:  ");
                sw.WriteLine(string.Empty);
                sw.WriteLine("\t Imported " + importedSet.FaFonts.Count + " fonts");

                sw.WriteLine(string.Empty);
                sw.WriteLine("Errors:");
                sw.WriteLine(string.Empty);
                if (badFonts.Any())
                {
                    sw.WriteLine("\t" + "Found " + badFonts.Count + " corrupt fonts");
                    foreach (var f in badFonts.OrderBy(f => f.FontName))
                    {
                        sw.Write("\t");
                        if (!string.IsNullOrEmpty(f.FontName)) sw.Write(f.FontName + ", ");
                        if (!string.IsNullOrEmpty(f.FamilyName)) sw.Write(f.FamilyName + ", ");
                        if (!string.IsNullOrEmpty(f.FoundryName)) sw.Write(f.FoundryName + ", ");
                        if (!string.IsNullOrEmpty(f.FontFile)) sw.Write(f.FontFile);
                        sw.WriteLine(string.Empty);
                    }
                }
                else if (ErrorReport.ToString().Length > 0)
                {
                    // Write rather than WriteLine, because each report entry already ends with a
                    // newline.
                    sw.Write(ErrorReport.ToString());
                }
                else
                {
                    sw.WriteLine("\t" + "No errors");
                }

                sw.WriteLine(string.Empty);
                sw.WriteLine("Duplicates:");
                sw.WriteLine(string.Empty);
                if (existingFonts.Any())
                {
                    sw.WriteLine("\t" + "Found " + existingFonts.Count + " duplicate fonts");
                    foreach (var f in existingFonts.OrderBy(f => f.FontName))
                    {
                        sw.WriteLine("\t" + f.FontName + ", " + f.FamilyName + ", " + f.FoundryName + ", " +
                                     f.FontFile);
                    }
                }
                else
                {
                    sw.WriteLine("\t" + "No duplicates");
                }

                sw.WriteLine(string.Empty);
                sw.WriteLine("Details:");
                sw.WriteLine(string.Empty);
                sw.WriteLine("\t" + "Imported fonts in CSV format");
                sw.WriteLine("\t" + "\t" + "FontName, FamilyName, FoundryName, File");
                sw.WriteLine(string.Empty);
                foreach (var f in importedSet.FaFonts.OrderBy(f => f.FontName).Take(1000))
                {
                    sw.WriteLine("\t" + f.FontName + ", " + f.FamilyName + ", " + f.FoundryName + ", " + f.FontFile);
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread and reaches bound properties and the font service only through
        /// the dispatcher. It splits invalid fonts by error code, checks each valid font against
        /// the database by Gid, saves the new ones under a new set and stores the outcome in the
        /// result properties.
        /// </summary>
        protected void AddImportedFonts(List<FaFont> fonts)
        {
            var timer = new Stopwatch();
            timer.Start();

            // The Gid is a new upper-case GUID string, and the name is the current time's default
            // string form.
            var set = new FaFontSet
            {
                SetType = 2,
                Gid = Guid.NewGuid().ToString().ToUpper(),
                SetName = DateTime.Now.ToString(),
                Created = DateTime.Now,
                LastModified = DateTime.Now,
            };

            var badFonts = fonts.Where(f => !f.IsValid).ToList();
            // Invalid fonts with any error of code 10000 or 10001 go to the platform list, and
            // those with any other code stay corrupt. A font with both kinds lands in both lists,
            // and one with no errors lands in neither.
            var invalidPlatformFonts = badFonts.Where(f => f.FaErrors.Any(e => e.ErrorCode == "10000" || e.ErrorCode == "10001")).ToList();
            badFonts = badFonts.Where(f => f.FaErrors.Any(e => e.ErrorCode != "10000" && e.ErrorCode != "10001")).ToList();

            var existingFonts = new List<FaFont>();

            try
            {
                // From here only valid fonts are checked and saved.
                fonts = fonts.Where(f => f.IsValid).ToList();
                using (var db = new EldalorEntityFactory().GetEntities())
                {
                    var fontsImported = false;
                    var fontsToAdd = new List<FaFont>();
                    

                    // Progress is posted every chunk-th font to limit dispatcher calls. For
                    // example, 2,500 fonts give a chunk of 10 and 250 updates, while 50 fonts
                    // update on every font.
                    var chunk = 1;
                    if (fonts.Count > 10000) chunk = 100;
                    else if (fonts.Count > 1000) chunk = 10;
                    else if (fonts.Count > 100) chunk = 5;
                    long fileSize = 0;

                    fonts.ForEach(f =>
                    {
                        if (f.IsValid)
                        {
                            // One query per font, untracked, so the check adds nothing to the
                            // context's change tracker.
                            var duplicated = db.FaFonts.AsNoTracking().Any(e => e.Gid == f.Gid);
                            var index = fonts.IndexOf(f);
                            if (index % chunk == 0)
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    // Integer division floors the value; index 250 of 2,500 gives
                                    // 10 %.
                                    Percentage = index * 100 / fonts.Count;
                                    PercentageText = "Checking for Duplicates:  " + Percentage + " %";
                                });
                            if (!duplicated)
                            {
                                fontsImported = true;
                                fontsToAdd.Add(f);
                                // Only the fonts the set holds count towards its size.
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
                    Logger.Debug("Checking for duplicates:  " + timer.Elapsed);
                    timer.Restart();
                    // The set row is written only when at least one new font was found, so an
                    // all-duplicate import leaves no empty set behind.
                    if (fontsImported)
                    {
                        set.FileSize = fileSize;
                        db.FaFontSets.Add(set);
                        db.SaveChanges();
                    }

                    // Each new font is attached to the saved set. A save follows at index 0 and at
                    // every 5000th index, and the final save after the loop writes the rest.
                    fontsToAdd.ForEach(f =>
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // For example, the third of four fonts has index 2 and shows 50 %.
                            Percentage = fontsToAdd.IndexOf(f) * 100 / fontsToAdd.Count;
                            PercentageText = "Importing Fonts:  " + Percentage + " %";
                        });
                        set.FaFonts.Add(f);
                        if (fontsToAdd.IndexOf(f) % 5000 == 0)
                            db.SaveChanges();
                    });
                    db.SaveChanges();
                    Logger.Debug("Added fonts to db:  " + timer.Elapsed);
                    timer.Restart();
                    
                    // The font service is called on the UI thread with a copy of the new font
                    // list.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        IsIndeterminate = true;
                        PercentageText = "Completing Import...";
                        fontService.AddFonts(fontsToAdd.ToList());
                    });
                }
            }
            catch (Exception ex)
            {
                // Passed on, so the dialog does not close as a successful import.
                Logger.Error(ex);
                throw;
            }


            // Reached only when the save did not throw, so a failure keeps any earlier results.
            ImportedSet = set;
            ExistingFonts = existingFonts;
            CorruptFonts = badFonts;
            InvalidPlatformFonts = invalidPlatformFonts;
        }
    }
}
