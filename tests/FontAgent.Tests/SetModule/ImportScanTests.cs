namespace FontAgent.Tests.SetModule
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Eldalor.Core;
    using Eldalor.Orm;
    using global::SetModule.ViewModels;
    using Prism.Events;
    using Xunit;

    /// <summary>
    /// The import dialog's first stage: the chosen paths are scanned before the parser sees them.
    /// The stages after it (parsing into FaFont, the Type 1 pairing, the duplicate check by
    /// fingerprint and the save) make FaFont objects, which hold WPF types, and save them through
    /// SQLite, so they cannot run under Mono.
    /// </summary>
    public class ImportScanTests
    {
        private class Importer : IFontImporterService
        {
            public List<string> Paths;

            public Task<List<FaFont>> ImportFonts(List<string> paths, CancellationTokenSource tokenSource)
            {
                Paths = paths;
                return null;
            }
        }

        /// <summary>
        /// Stands for the UI thread: it keeps what the model posts back to it, to run it later.
        /// </summary>
        private class UiThread : SynchronizationContext
        {
            public readonly ManualResetEventSlim Posted = new ManualResetEventSlim();
            private Action callback;

            public override void Post(SendOrPostCallback d, object state)
            {
                callback = () => d(state);
                Posted.Set();
            }

            public void Run()
            {
                callback();
            }
        }

        [Fact]
        public void FoldersAreScannedForFilesAndPathsWithInvalidCharactersAreReportedNotImported()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var font = Path.Combine(folder, "sub", "a.ttf");
            Directory.CreateDirectory(Path.GetDirectoryName(font));
            File.WriteAllText(font, string.Empty);
            var previous = SynchronizationContext.Current;
            var ui = new UiThread();
            var importer = new Importer();
            try
            {
                SynchronizationContext.SetSynchronizationContext(ui);
                var model = new ImportProgressDialogModel(null, new EventAggregator(), importer, null);
                model.Paths = new List<string> { folder, "bad\0path" };

                model.ViewLoadedCommand.Execute(null);
                Assert.True(ui.Posted.Wait(10000));
                ui.Run();

                Assert.Equal(new List<string> { font }, importer.Paths);
                Assert.Contains("bad\0path", model.ErrorReport.ToString());
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
                Directory.Delete(folder, true);
            }
        }
    }
}
