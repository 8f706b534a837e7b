namespace FontAgent.Tests.Shell
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using CommonServiceLocator;
    using Eldalor.Core.Events;
    using FontAgent.Helpers;
    using Prism.Events;
    using Xunit;

    /// <summary>
    /// The watcher of third-party font folders announces what is added to and removed from them.
    /// </summary>
    [Collection("SharedState")]
    public class FolderWatcherTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "folderwatcher-" + Guid.NewGuid().ToString("N"));
        private readonly ConcurrentQueue<string> added = new ConcurrentQueue<string>();
        private readonly ConcurrentQueue<string> removed = new ConcurrentQueue<string>();
        private readonly FolderWatcher watcher = new FolderWatcher();

        public FolderWatcherTests()
        {
            Directory.CreateDirectory(folder);
            var events = new EventAggregator();
            events.GetEvent<ThirdPartyFontsAddedEvent>().Subscribe(files => files.ForEach(added.Enqueue), ThreadOption.PublisherThread, true, null);
            events.GetEvent<ThirdPartyFontsRemovedEvent>().Subscribe(files => files.ForEach(removed.Enqueue), ThreadOption.PublisherThread, true, null);
            ServiceLocator.SetLocatorProvider(() => new InstanceLocator(events));
            watcher.Start(folder);
        }

        public void Dispose()
        {
            watcher.Stop();
            Directory.Delete(folder, true);
        }

        private static bool Within(TimeSpan time, Func<bool> condition)
        {
            DateTime end = DateTime.Now + time;
            while (!condition() && DateTime.Now < end)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        [Fact]
        public void AFontAddedIsAnnouncedOnceItsWriteHasSettledAndARemovalIsAnnounced()
        {
            string font = Path.Combine(folder, "Anne.otf");
            File.WriteAllText(font, "font");

            // A file written less than five seconds ago is held back until it has settled.
            Thread.Sleep(2000);
            Assert.DoesNotContain(font, added);
            Assert.True(Within(TimeSpan.FromSeconds(15), () => added.Contains(font)));

            string entry = Path.Combine(folder, "AnneSans");
            File.WriteAllText(entry, "font");
            File.Delete(entry);
            Assert.True(Within(TimeSpan.FromSeconds(15), () => removed.Contains(entry)));
            Assert.Single(added, f => f == font);
        }

        [Fact]
        public void AFontFileDeletedIsAnnouncedAsRemoved()
        {
            string font = Path.Combine(folder, "Bert.otf");
            File.WriteAllText(font, "font");
            File.Delete(font);
            Assert.True(Within(TimeSpan.FromSeconds(15), () => removed.Contains(font)));
        }

        [Fact]
        public void AFileRenamedToAFontNameIsAnnouncedAsAddedUnderItsNewName()
        {
            // Mono reports a rename as a creation and a deletion, so the font is written while the
            // watcher is stopped and the rename event that Windows raises is raised by hand.
            watcher.Stop();
            string font = Path.Combine(folder, "Carl.otf");
            File.WriteAllText(font, "font");
            File.SetLastWriteTime(font, DateTime.Now.AddMinutes(-1));
            watcher.Start(folder);
            var files = typeof(FolderWatcher).GetField("fileSystemWatcher", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(watcher);
            typeof(FileSystemWatcher).GetMethod("OnRenamed", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(files, new object[] { new RenamedEventArgs(WatcherChangeTypes.Renamed, folder, "Carl.otf", "Carl.tmp") });
            Assert.True(Within(TimeSpan.FromSeconds(5), () => added.Contains(font)));
        }
    }
}
