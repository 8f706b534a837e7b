/*
 * Watches a folder and its subfolders and turns file system notifications into Prism events:
 * created files and new rename targets are published as added fonts, and deleted paths and old
 * rename sources as removed fonts. Files written in the last five seconds go into a shared
 * dictionary that a background thread polls until they settle. When the watched folder itself is
 * deleted or renamed, watching stops and PathChanged is raised through this object's dispatcher.
 */
using Eldalor.Core.Events;
using CommonServiceLocator;
using Prism.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

/* Monitors the selected folder for file additions, deletions, and renames.  
 * This frequently comes in bursts, so there is a delay and filter added to 
 * prevent duplication. 
 */

namespace FontAgent.Helpers
{
	public class FolderWatcher : DispatcherObject
	{
		protected static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private readonly FileSystemWatcher fileSystemWatcher = new FileSystemWatcher();
		/// <summary>
		/// Key and value are the same full path; entries are added by HandleBusyFiles and removed
		/// only by the polling loop.
		/// </summary>
		private readonly ConcurrentDictionary<string, string> busyFiles = new ConcurrentDictionary<string, string>();

		public delegate void PathChangedEventHandler(object sender, string path);

		public event PathChangedEventHandler PathChanged;

		private string Folder { get; set; }

		public void Start(string path)
		{
			try
			{
				// Stopping first detaches handlers from any earlier Start, so a repeated Start
				// does not attach each handler twice.
				Stop();

				fileSystemWatcher.InternalBufferSize = 65536;
				Folder = path;
				fileSystemWatcher.Path = path;
				fileSystemWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastAccess;
				fileSystemWatcher.Changed += EventRaised;
				fileSystemWatcher.Created += EventRaised;
				fileSystemWatcher.Deleted += EventRaised;
				fileSystemWatcher.Renamed += EventRenameRaised;
				fileSystemWatcher.IncludeSubdirectories = true;

				try
				{
					// If enabling fails, the error is logged and the handlers just attached are
					// removed again.
					fileSystemWatcher.EnableRaisingEvents = true;
				}
				catch (ArgumentException ex)
				{
					Logger.Error(ex);
					Stop();
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				Stop();
			}
		}

		public void Stop()
		{
			if (fileSystemWatcher != null)
			{
				fileSystemWatcher.EnableRaisingEvents = false;
				fileSystemWatcher.Changed -= EventRaised;
				fileSystemWatcher.Created -= EventRaised;
				fileSystemWatcher.Deleted -= EventRaised;
				fileSystemWatcher.Renamed -= EventRenameRaised;
			}
		}

		private void EventRenameRaised(object sender, RenamedEventArgs e)
		{
			// An exact string match on Folder separates a rename of the watched folder itself from
			// renames inside it.
			if (Folder == e.OldFullPath)
			{
				// Temporarily stop the folderWatcher
				Stop();

				if (PathChanged != null)
				{
					// Watcher events arrive on a worker thread; Invoke runs PathChanged on the
					// thread that created this object, blocks until it returns and passes the new
					// path.
					Dispatcher.Invoke(DispatcherPriority.Normal, new Action<object, string>(PathChanged), this, e.FullPath);
				}
			}
			else if (e.FullPath.StartsWith(Folder))
			{
				// Get the EventAggregator
				var eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
				// it is a tp font removal, and the new name is announced as a created file is
				eventAggregator.GetEvent<ThirdPartyFontsRemovedEvent>().Publish(new List<string> { e.OldFullPath });
				// The old path has already gone out as a removal, so a rename reaches subscribers
				// as a remove followed by an add.
				if (FileIsBusy(e.FullPath))
					HandleBusyFiles(e.FullPath);
				else
					HandleNewFiles(new List<string> { e.FullPath });
			}
		}

		private void EventRaised(object sender, FileSystemEventArgs e)
		{
			if (e.FullPath.StartsWith(Folder))
			{
				var eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
				Logger.Info("EventRaised:  " + e.FullPath + "  ChangeType:  " + e.ChangeType.ToString() + " ");
				switch (e.ChangeType)
				{
					case WatcherChangeTypes.Created:

						// check for busy file.  
						if (FileIsBusy(e.FullPath))
						{
							HandleBusyFiles(e.FullPath);
						}
						else
						{
							HandleNewFiles(new List<string> { e.FullPath });
						}

						break;

					case WatcherChangeTypes.Deleted:
						if (Folder == e.FullPath)
						{
							// Temporarily stop the folderWatcher
							Stop();

							if (PathChanged != null)
							{
								Dispatcher.Invoke(DispatcherPriority.Normal, new Action<object, string>(PathChanged), this, e.FullPath);
							}
						}
						else if (e.FullPath.StartsWith(Folder))
						{
							// Every deleted path, with or without an extension, is published as a removal.
							eventAggregator.GetEvent<ThirdPartyFontsRemovedEvent>().Publish(new List<string> { e.FullPath });
						}
						break;

					case WatcherChangeTypes.Changed:
						break;
				}
			}
		}

		private void HandleNewFiles(List<string> files)
		{
			// filter out tmp files and directories
			try
			{
				var _addfiles = new List<string>();
				foreach (var str in files)
				{
					// GetAttributes throws once the path is gone, and the catch below then drops
					// the whole list without publishing it.
					if (Path.GetExtension(str) != ".tmp" && (File.GetAttributes(str) & FileAttributes.Directory) != FileAttributes.Directory)
					{
						_addfiles.Add(str);
					}
				}

				if (_addfiles.Any())
				{
					var eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
					eventAggregator.GetEvent<ThirdPartyFontsAddedEvent>().Publish(_addfiles);
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message);
				Logger.Error(ex.StackTrace);
			}
		}

		/* For some file types, windows does not write the entire file at once.  
		 * such as otf.  This allows us to defer handling the file update 
		 * until some short time later. 
		 */
		private void HandleBusyFiles(string file)
		{
			// Only a path that is not already queued starts a polling thread, so repeated events
			// for one file do not pile up threads.
			if (!busyFiles.ContainsKey(file))
			{
				busyFiles.GetOrAdd(file, file);
				var t = new Thread(ProcessBusyFiles);
				t.Start();
			}
		}

		private bool FileIsBusy(string file)
		{
			return IsFileLocked(new FileInfo(file));
		}

		private void ProcessBusyFiles()
		{
			try
			{
				while (busyFiles.Count > 0)
				{
					string pollfile;
					// Because keys equal values, the first value serves as the lookup key, and
					// that entry is polled each round until it is removed.
					if (busyFiles.TryGetValue(busyFiles.Values.First(), out pollfile))
					{
						if (File.Exists(pollfile))
						{
							if (!FileIsBusy(pollfile))
							{
								// TryRemove lets only one polling thread publish a path when
								// several threads drain the same dictionary.
								if (busyFiles.TryRemove(pollfile, out pollfile))
								{
									var eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
									eventAggregator.GetEvent<ThirdPartyFontsAddedEvent>().Publish(new List<string> { pollfile });
								}
							}
						}
						else
						{
							if (busyFiles.TryRemove(pollfile, out pollfile))
								Logger.Info("Removed deleted file:  " + pollfile + " from busyFiles");

						}
					}
					// A file last written at second 0 stays busy until second 5, so it is polled
					// about ten times before it is published.
					Thread.Sleep(500);
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				// no special action. 
			}
		}

		/// <summary>
		/// A file counts as busy when its last write time is within five seconds of now, or when
		/// reading that time throws.
		/// </summary>
		protected bool IsFileLocked(FileInfo file)
		{
			try
			{
				DateTime time = file.LastWriteTime;
				return time.AddSeconds(5.0) >= DateTime.Now;
			}
			catch
			{
				return true;
			}
		}

	}
}
