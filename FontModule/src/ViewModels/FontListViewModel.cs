/*
 * Shows the fonts of one set and runs the font commands on them. The view reports its selection
 * through SelectFonts, and each command works from SelectedFonts. OnSetSelectionChanged rebuilds
 * Fonts, SelectedFonts and FontsView together, and it runs again after every full font load, so
 * the list follows the reloaded font service. The remove, delete and share commands each write the
 * database through their own short-lived entity context. They then update the in-memory fonts and
 * the Fonts list and publish events, so other panes refresh without a reload.
 */
using Eldalor.Core;
using Eldalor.Core.Events;
using Eldalor.Orm;
using Eldalor.Properties;
using Eldalor.UI;
using FontModule.Views;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using ServerContext;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Telerik.Windows.Controls;

namespace FontModule.ViewModels
{
	/// <summary>
	/// Base of the table, tile list and tile panes: the fonts of the selected set, grouped as
	/// chosen, the selection published to the other panes, and the font commands of the context
	/// menu and the ribbon.
	/// </summary>
	public class FontListViewModel : FontListViewModelBase
	{
		/// <summary>
		/// Replaced by a new view on every set load, never reused, so grouping has to be applied
		/// again to each new view.
		/// </summary>
		private ICollectionView fontsView;
		/// <summary>
		/// Starts as "None", which maps to null in Groupings, so a newly loaded set shows ungrouped
		/// until the user picks a grouping.
		/// </summary>
		private string selectedGrouping = "None";

		/// <summary>
		/// OnSelectAllFonts switches on the concrete type of this view to reach its font control;
		/// if it is null or of another type, select-all does nothing.
		/// </summary>
		public IPaneModel View { get; set; }

		public ICollectionView FontsView
		{
			get => fontsView;
			set
			{
				// Raising the change lets the bound control switch to the new view when a set is
				// loaded.
				fontsView = value;
				OnPropertyChanged(() => FontsView);
			}
		}

		/// <summary>
		/// The grouping choices and the font property each one groups by.
		/// </summary>
		public Dictionary<string, string> Groupings { get; } = new Dictionary<string, string>
		{
			{ "None", null },
			{ "Family", "FamilyName" },
			{ "Foundry", "FoundryName" },
			{ "Format", "FontFormatText" }
		};

		public string SelectedGrouping
		{
			get => selectedGrouping;
			set
			{
				selectedGrouping = value;
				// Applied before notifying, so bindings read an already regrouped view; with no
				// view yet, the choice is kept and used on the next set load; a value that is not
				// a key of Groupings makes the lookup in ApplyGrouping throw once a view exists.
				ApplyGrouping();
				OnPropertyChanged(() => SelectedGrouping);
			}
		}

		/// <summary>
		/// Read from the registration on every get, so a change of registration takes effect on the
		/// next command without rebuilding this object.
		/// </summary>
		public bool CanExportFonts => settingService.SoftwareRegistration.CanExportFonts;

		/// <summary>
		/// Sharing needs both the upload right and a valid registration, while exporting checks
		/// only its own right.
		/// </summary>
		public bool CanShareFonts => settingService.SoftwareRegistration.CanUploadFonts && settingService.SoftwareRegistration.IsValid;

		public DelegateCommand RemoveFromSetCommand { get; private set; }
		public DelegateCommand NewSetFromSelectionCommand { get; private set; }
		public DelegateCommand DeleteFontsCommand { get; private set; }
		public DelegateCommand ExportFontsCommand { get; private set; }
		public DelegateCommand ShareFontsCommand { get; private set; }
		public DelegateCommand UnshareFontsCommand { get; private set; }
		public DelegateCommand ClearRatingCommand { get; private set; }

		public FontListViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, ISettingsService settingsService, IFontService fontService) : base(regionManager, eventAggregator, settingsService, fontService)
		{
			RemoveFromSetCommand = new DelegateCommand(OnRemoveFromSet);
			NewSetFromSelectionCommand = new DelegateCommand(OnNewSetFromSelection);
			DeleteFontsCommand = new DelegateCommand(OnDeleteFonts);
			ExportFontsCommand = new DelegateCommand(OnExportFonts);
			// Share and unshare use one handler, and the flag chooses between uploading and only
			// clearing the shared mark.
			ShareFontsCommand = new DelegateCommand(() => OnShareFonts(true));
			UnshareFontsCommand = new DelegateCommand(() => OnShareFonts(false));
			ClearRatingCommand = new DelegateCommand(OnClearRating);

			// The ribbon's font commands act on the selection of the selected list pane only.
			eventAggregator.GetEvent<RemoveFontsFromSetEvent>().Subscribe(() => { if (IsPaneSelected) OnRemoveFromSet(); });
			eventAggregator.GetEvent<NewSetFromSelectionEvent>().Subscribe(() => { if (IsPaneSelected) OnNewSetFromSelection(); });
			eventAggregator.GetEvent<DeleteFontsEvent>().Subscribe(() => { if (IsPaneSelected) OnDeleteFonts(); });
			eventAggregator.GetEvent<ExportFontsEvent>().Subscribe(() => { if (IsPaneSelected) OnExportFonts(); });
			eventAggregator.GetEvent<ShareFontsEvent>().Subscribe(share => { if (IsPaneSelected) OnShareFonts(share); });
			// These handlers check IsPaneSelected themselves, because the same events also reach
			// the other list panes.
			eventAggregator.GetEvent<SelectAllFontsEvent>().Subscribe(OnSelectAllFonts);
			eventAggregator.GetEvent<OpenContainingFolderEvent>().Subscribe(OnOpenContainingFolder);
			// The loaded fonts passed with the event are not used; the current set is read again
			// from the font service, and the handler does nothing while no set has been chosen.
			eventAggregator.GetEvent<AllFontsLoadedEvent>().Subscribe(fonts => { if (Set != null) OnSetSelectionChanged(Set); });
		}

		/// <summary>
		/// Fonts is built before the view that wraps it, and grouping comes last because a new
		/// ListCollectionView has no group descriptions; the old selection is dropped rather than
		/// carried over to the new list.
		/// </summary>
		protected override void OnSetSelectionChanged(FaFontSet set)
		{
			Set = set;
			Fonts = new ObservableCollection<FaFont>(fontService.GetFontsForSet(set.SetId));
			SelectedFonts = new ObservableCollection<FaFont>();
			FontsView = new ListCollectionView(Fonts);
			ApplyGrouping();
		}

		/// <summary>
		/// Called by the view when the user changes the selection of its font control.
		/// </summary>
		public void SelectFonts(List<FaFont> fonts)
		{
			// The list is copied into a new collection for this pane, while the list itself is
			// published to the other panes.
			SelectedFonts = new ObservableCollection<FaFont>(fonts);
			eventAggregator.GetEvent<FontSelectionChangedEvent>().Publish(fonts);
		}

		private void ApplyGrouping()
		{
			if (FontsView != null)
			{
				// Clearing first keeps a change of grouping from stacking descriptions; for
				// example "Family" becomes one PropertyGroupDescription on "FamilyName", while
				// "None" or null leaves the view cleared.
				FontsView.GroupDescriptions.Clear();
				if (selectedGrouping != null && Groupings[selectedGrouping] != null)
				{
					FontsView.GroupDescriptions.Add(new PropertyGroupDescription(Groupings[selectedGrouping]));
				}
			}
		}

		/// <summary>
		/// Removes only the membership of the selected fonts in the current set; the fonts, their
		/// files and their other sets stay in the library.
		/// </summary>
		private void OnRemoveFromSet()
		{
			var fonts = SelectedFonts.ToList();
			if (Set == null || !fonts.Any())
			{
				return;
			}
			using (var entities = new EldalorEntityFactory().GetEntities())
			{
				// This context loads its own copies, so fonts are matched by FontId rather than by
				// reference; Single throws if the set is no longer in the database.
				var set = entities.FaFontSets.Include(s => s.FaFonts).Single(s => s.SetId == Set.SetId);
				// ToList snapshots the matches so that removing from set.FaFonts does not change
				// the collection being enumerated.
				foreach (var font in set.FaFonts.Where(f => fonts.Any(s => s.FontId == f.FontId)).ToList())
				{
					set.FaFonts.Remove(font);
				}
				entities.SaveChanges();
			}
			// The same change is applied to the in-memory fonts and the list, so the font service
			// and this pane agree with the database without a reload.
			foreach (var font in fonts)
			{
				foreach (var set in font.FaFontSets.Where(s => s.SetId == Set.SetId).ToList())
				{
					font.FaFontSets.Remove(set);
				}
				Fonts.Remove(font);
			}
			fontService.UpdateFonts(fonts);
			eventAggregator.GetEvent<FontCollectionChangedEvent>().Publish();
		}

		private void OnNewSetFromSelection()
		{
			eventAggregator.GetEvent<CreateNewSetWithFontsEvent>().Publish(SelectedFonts.ToList());
		}

		/// <summary>
		/// System, Typekit and Sky fonts are not the library's own files, so they are never deleted.
		/// </summary>
		private void OnDeleteFonts()
		{
			// Fonts that are not the library's own files are filtered out before the prompt, so
			// they are neither named in it nor deleted.
			var fonts = SelectedFonts.Where(f => !f.IsSystemFont && !f.IsTypekitFont && !f.IsSkyFont).ToList();
			if (!fonts.Any())
			{
				return;
			}
			RadWindow.Confirm(new DialogParameters
			{
				Header = Properties.Resources.FontAgentHeader,
				Content = Properties.Resources.DeleteFontConfirmation + Environment.NewLine + Environment.NewLine + string.Join(", ", fonts.Select(f => f.FontName)),
				Closed = (s, e) =>
				{
					// DialogResult is a nullable bool, so a dialog closed without a choice counts
					// as a cancel, just like No.
					if (e.DialogResult == true)
					{
						DeleteFonts(fonts);
					}
				},
				Owner = Application.Current.MainWindow,
				DialogStartupLocation = WindowStartupLocation.CenterOwner
			});
		}

		/// <summary>
		/// Works in this order: files on disk, then the database rows, then the list, then the
		/// events. If deleting files throws, the database, the list and the other panes are left
		/// untouched.
		/// </summary>
		private void DeleteFonts(List<FaFont> fonts)
		{
			try
			{
				FontUtilities.DeleteFontFiles(fonts, settingService.FontsFolder);
				using (var entities = new EldalorEntityFactory().GetEntities())
				{
					foreach (var font in fonts)
					{
						// The file rows are loaded with the font and removed one by one before the
						// font row, all in one SaveChanges.
						var entity = entities.FaFonts.Include(f => f.FaFontFiles).Single(f => f.FontId == font.FontId);
						foreach (var file in entity.FaFontFiles.ToList())
						{
							entities.FaFontFiles.Remove(file);
						}
						entities.FaFonts.Remove(entity);
					}
					entities.SaveChanges();
				}
				foreach (var font in fonts)
				{
					Fonts.Remove(font);
				}
				eventAggregator.GetEvent<FontsDeletedEvent>().Publish(fonts);
				eventAggregator.GetEvent<FontCollectionChangedEvent>().Publish();
			}
			catch (Exception ex)
			{
				// Failures are only logged; the user gets no message, and the fonts stay in the
				// list.
				Logger.Error(ex);
			}
		}

		/// <summary>
		/// Copies the files of the selected fonts into a folder the user picks.
		/// </summary>
		private void OnExportFonts()
		{
			if (!CanExportFonts)
			{
				RadWindow.Alert(new DialogParameters
				{
					DialogStartupLocation = WindowStartupLocation.CenterOwner,
					Content = "You do not have permission to export fonts",
					Owner = Application.Current.MainWindow
				});
				return;
			}
			var fonts = SelectedFonts.ToList();
			if (!fonts.Any())
			{
				return;
			}
			// The dialog starts on the user's desktop, and FileName holds the chosen folder when
			// it returns true.
			var folderDialog = new RadOpenFolderDialog
			{
				Header = "Export Fonts",
				InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
			};
			if (folderDialog.ShowDialog() == true)
			{
				try
				{
					foreach (var file in fonts.SelectMany(f => f.FaFontFiles))
					{
						var source = Path.Combine(settingService.FontsFolder, file.FileName);
						// Path.GetFileName drops any subfolder from the stored FileName, so every
						// file lands directly in the chosen folder and replaces a file of the same
						// name there; the first failed copy stops the rest and is shown to the
						// user.
						File.Copy(source, Path.Combine(folderDialog.FileName, Path.GetFileName(source)), true);
					}
				}
				catch (Exception ex)
				{
					Logger.Error(ex);
					RadWindow.Alert(new DialogParameters
					{
						Header = Properties.Resources.FontAgentHeader,
						DialogStartupLocation = WindowStartupLocation.CenterOwner,
						Content = ex.Message,
						Owner = Application.Current.MainWindow
					});
				}
			}
		}

		/// <summary>
		/// Marks the selected library fonts shared or not shared, in the database and in the font
		/// service, and tells the set lists.
		/// </summary>
		private async void OnShareFonts(bool share)
		{
			// async void lets the command fire and forget, so every failure has to be caught
			// inside this method.
			var fonts = SelectedFonts.Where(f => !f.IsSystemFont && !f.IsTypekitFont && !f.IsSkyFont).ToList();
			if (!CanShareFonts || !fonts.Any())
			{
				return;
			}
			try
			{
				if (share)
				{
					EldalorProgressBar.Instance.BusyContent = Properties.Resources.SharingStarted;
					EldalorProgressBar.Instance.IsBusy = true;
					EldalorProgressBar.Instance.IsIndeterminate = true;
					// Only sharing talks to the server, and the progress bar is shown only here;
					// unsharing changes only the local shared mark.
					await new Sharing(settingService.Server, settingService, fontService).ShareObjects(settingService.User, settingService.Password, fonts);
				}
				// The database write runs on a worker thread, and the code after the await
				// continues on the UI thread, where the fonts, the service and the events are
				// updated.
				await Task.Run(() =>
				{
					using (var entities = new EldalorEntityFactory().GetEntities())
					{
						foreach (var font in fonts)
						{
							// Single throws for a font missing from the database, and the catch
							// below handles it like any other failure.
							entities.FaFonts.Single(f => f.FontId == font.FontId).Shared = share;
						}
						entities.SaveChanges();
					}
				});
				foreach (var font in fonts)
				{
					font.IsShared = share;
				}
				fontService.UpdateFonts(fonts);
				eventAggregator.GetEvent<FontsSharedEvent>().Publish(fonts);
				eventAggregator.GetEvent<SharingCompletedEvent>().Publish(new Tuple<bool, object>(share, fonts));
				// The progress bar is hidden on both the share and the unshare path, even though
				// only sharing showed it.
				EldalorProgressBar.Instance.IsBusy = false;
				if (share)
				{
					RadWindow.Alert(new DialogParameters
					{
						Header = Properties.Resources.FontAgentHeader,
						DialogStartupLocation = WindowStartupLocation.CenterOwner,
						Content = Properties.Resources.SharingCompleted,
						Owner = Application.Current.MainWindow
					});
				}
			}
			catch (Exception ex)
			{
				EldalorProgressBar.Instance.IsBusy = false;
				Logger.Error(ex);
			}
		}

		private void OnClearRating()
		{
			foreach (var font in SelectedFonts)
			{
				// Changes only the in-memory FontRating of each selected font; nothing here writes
				// the database or publishes an event.
				font.FontRating = 0;
			}
		}

		private void OnSelectAllFonts(bool select)
		{
			if (!IsPaneSelected)
			{
				return;
			}
			// Each pane type names its font control differently, so the control is reached through
			// the view's concrete type; true selects all and false clears the selection.
			switch (View)
			{
				case FontListView table:
					if (select) table.Fonts.SelectAll(); else table.Fonts.UnselectAll();
					break;
				case FontTileListView tileList:
					if (select) tileList.TileListFonts.SelectAll(); else tileList.TileListFonts.UnselectAll();
					break;
				case FontTileView tile:
					if (select) tile.TileFonts.SelectAll(); else tile.TileFonts.UnselectAll();
					break;
			}
		}

		/// <summary>
		/// Shows the first selected font's file in Explorer, when the registration lets the user
		/// reach font files.
		/// </summary>
		private void OnOpenContainingFolder()
		{
			if (IsPaneSelected && SelectedFonts.Any() && settingService.SoftwareRegistration.CanAccessFontFiles)
			{
				// The /select switch makes Explorer open the folder with the file highlighted;
				// only the first selected font is shown, and its path is quoted so spaces survive.
				Process.Start("explorer.exe", "/select,\"" + SelectedFonts.First().FontPath + "\"");
			}
		}
	}
}
