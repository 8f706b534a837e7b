/*
 * A font list pane's view model that switches fonts between active and inactive, either in bulk
 * from ActivateEvent or one at a time through ActivateCommand. Bulk requests go ahead only when
 * this pane is selected and is not the Manage pane, ask for confirmation above 100 fonts, and then
 * do the work on a pool thread. System fonts are switched by editing the "Inactive Fonts" list
 * under the current user's Font Management registry key, and other fonts go to FontUtilities with
 * the configured fonts folder. Each path ends with a desktop alert naming the fonts and a
 * FontActivatedEvent for listeners.
 */
using Eldalor.Core;
using static Eldalor.Core.Enums;
using Eldalor.Core.Events;
using Eldalor.Orm;
using Eldalor.Properties;
using log4net;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace FontModule.ViewModels
{
	[RegionMemberLifetime(KeepAlive = false)]
	public class FontListViewModelBase : ViewModelBase
	{
		/// <summary>
		/// One alert manager serves both the bulk and the single-font paths.
		/// </summary>
		private readonly RadDesktopAlertManager DesktopAlertManager = new RadDesktopAlertManager(AlertScreenPosition.BottomRight, 5);

		/// <summary>
		/// GetLogger is called on every access and is keyed on the runtime type, so subclasses log
		/// under their own type.
		/// </summary>
		protected virtual ILog Logger => LogManager.GetLogger(GetType());

		private ObservableCollection<FaFont> fonts = new ObservableCollection<FaFont>();

		private ObservableCollection<FaFont> selectedFonts;
		/// <summary>
		/// SelectPaneEvent sets this to true, and OnActivateFonts ignores requests while it is
		/// false.
		/// </summary>
		protected bool isPaneSelected;

		protected int pointSize = 12;
		protected Color backgroundColor = Color.FromArgb(255, 255, 255, 255);
		protected string oldForegroundColor = "#FF000000";
		protected Color foregroundColor = Color.FromRgb(0, 0, 0);
		protected readonly IEventAggregator eventAggregator;
		protected readonly IRegionManager regionManager;
		protected readonly ISettingsService settingService;
		protected readonly IFontService fontService;

		public string Name { get; set; }

		public ObservableCollection<FaFont> Fonts
		{
			get => fonts;
			set
			{
				fonts = value;
				OnPropertyChanged(() => Fonts);
			}
		}

		/// <summary>
		/// The collection is created lazily, so reads never return null, even after null is
		/// assigned. Assigning a value raises no change notification.
		/// </summary>
		public ObservableCollection<FaFont> SelectedFonts
		{
			get
			{
				if (selectedFonts == null)
				{
					selectedFonts = new ObservableCollection<FaFont>();
				}
				return selectedFonts;
			}
			set => selectedFonts = value;
		}

		public FaFontSet Set { get; set; }

		public int PointSize
		{
			get => pointSize;
			set
			{
				pointSize = value;
				OnPropertyChanged(() => PointSize);
			}
		}

		public Color BackgroundColor
		{
			get => backgroundColor;
			// The setter does not store the value; it only publishes BackgroundColorEvent. The
			// getter returns backgroundColor, which changes only where that field is assigned.
			set => eventAggregator.GetEvent<BackgroundColorEvent>().Publish(value);
		}

		public Color ForegroundColor
		{
			get => foregroundColor;
			// Like BackgroundColor, this publishes ForegroundColorEvent and leaves foregroundColor
			// unchanged.
			set => eventAggregator.GetEvent<ForegroundColorEvent>().Publish(value);
		}

		public bool IsPaneSelected
		{
			get => isPaneSelected;
			set
			{
				isPaneSelected = value;
				OnPropertyChanged(() => IsPaneSelected);
			}
		}

		public DelegateCommand<FaFont> ActivateCommand { get; private set; }

		protected PaneType PaneType { get; set; }

		public FontListViewModelBase(IRegionManager regionManager, IEventAggregator eventAggregator, ISettingsService settingsService, IFontService fontService)
		{
			this.eventAggregator = eventAggregator;
			this.regionManager = regionManager;
			settingService = settingsService;
			this.fontService = fontService;

			eventAggregator.GetEvent<ActivateEvent>().Subscribe(OnActivateFonts);
			eventAggregator.GetEvent<SetSelectionChangedEvent>().Subscribe(OnSetSelectionChanged);
			// The filter reads PaneType each time the event fires, so a PaneType set after
			// construction still takes effect. The handler runs on the UI thread, and the
			// subscription holds only a weak reference to this view model.
			eventAggregator.GetEvent<SelectPaneEvent>().Subscribe(OnSelectPane, ThreadOption.UIThread, false, (e) => e == PaneType);

			ActivateCommand = new DelegateCommand<FaFont>(OnActivateFont);
		}

		protected virtual void OnSetSelectionChanged(FaFontSet set)
		{ }

		private void OnSelectPane(PaneType type)
		{
			IsPaneSelected = true;
		}

		/// <summary>
		/// Returns the names of the fonts whose state actually changed, separated by ", ". Example:
		/// active=true with A inactive, B active and system font C inactive gives "A, C", with
		/// fontList [A] and systemFonts [C]. B is assigned IsActive=true but is not listed or
		/// queued.
		/// </summary>
		private async Task<string> ActivateFonts(bool active, List<FaFont> selectedFonts)
		{
			return await Task.Run(() =>
			{
				StringBuilder sb = new StringBuilder();
				try
				{
					List<FaFont> fontList = new List<FaFont>();
					List<FaFont> systemFonts = new List<FaFont>();
					// This runs on a pool thread via Task.Run and changes IsActive on view-bound
					// fonts from there. It works on the fonts confirmed when it started, not on
					// the live selection.
					foreach (var font in selectedFonts)
					{
						if (active && !font.IsActive)
						{
							if (font.IsSystemFont)
							{
								systemFonts.Add(font);
							}
							else
							{
								fontList.Add(font);
							}
							// The separator goes before every named font but the first, so the
							// text never ends with ", ".
							if (sb.Length > 0)
							{
								sb.Append(", ");
							}
							sb.Append(font.FontName);
						}
						else if (!active && font.IsActive)
						{
							if (font.IsSystemFont)
							{
								systemFonts.Add(font);
							}
							else
							{
								fontList.Add(font);
							}
							if (sb.Length > 0)
							{
								sb.Append(", ");
							}
							sb.Append(font.FontName);
						}
						// This assignment must come before the registry loop, because that loop
						// reads font.IsActive to decide whether to add or remove the family.
						font.IsActive = active;
					}
					foreach (var font in systemFonts)
					{
						// The key is reopened for each system font and created if it is missing.
						var registryKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Font Management", true);
						if (registryKey == null)
						{
							registryKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Font Management");
						}
						// The registry value holds the family names that are marked inactive. If
						// it is missing, the list starts empty. The list is written back only when
						// it changes.
						var fonts = registryKey == null || registryKey.GetValue("Inactive Fonts") == null ? new List<string>() : new List<string>(registryKey.GetValue("Inactive Fonts") as string[]);
						if (font.IsActive)
						{
							if (fonts.Contains(font.FamilyName))
							{
								fonts.Remove(font.FamilyName);
								var newValue = fonts.ToArray();
								registryKey.SetValue("Inactive Fonts", newValue);
							}
						}
						else
						{
							if (!fonts.Contains(font.FamilyName))
							{
								fonts.Add(font.FamilyName);
								var newValue = fonts.ToArray();
								registryKey.SetValue("Inactive Fonts", newValue);
							}
						}
						registryKey?.Close();
						// Every font in Fonts with the same family takes the new state, not only
						// the selected one. If the selection holds two fonts of one family, that
						// family is processed and published twice.
						var familyFonts = Fonts.Where(f => f.FamilyName == font.FamilyName);
						foreach (var sysFont in familyFonts)
						{
							sysFont.IsActive = font.IsActive;
						}
						eventAggregator.GetEvent<FontActivatedEvent>().Publish(familyFonts.ToList());
					}

					Logger.Debug("Step 18");
					if (active)
					{
						// fontList already holds only non-system fonts, so this filter keeps every
						// entry.
						FontUtilities.ActivateFonts(fontList.Where(f => !f.IsSystemFont).ToList(), settingService.FontsFolder);
					}
					else
					{
						FontUtilities.DeactivateFonts(fontList.Where(f => !f.IsSystemFont).ToList(), settingService.FontsFolder);
					}
				}
				catch (Exception ex)
				{
					// A failure is logged and the log is flushed with a 3000 ms timeout. The names
					// gathered so far are still returned and shown, even if later steps did not
					// run.
					this.Logger.Error(ex);
					LogManager.Flush(3000);
				}
				return sb.ToString();
			});
		}

		private async Task PerformFontActivation(bool active, List<FaFont> fonts)
		{
			// The busy indicator is shown while the worker task runs. ActivateFonts catches its
			// own exceptions, so IsBusy is reset after it returns.
			EldalorProgressBar.Instance.BusyContent = active ? "Activating Fonts..." : "Deactivating Fonts...";
			EldalorProgressBar.Instance.IsBusy = true;
			EldalorProgressBar.Instance.IsIndeterminate = true;
			var result = await ActivateFonts(active, fonts);
			var header = active ? "The following fonts were activated." : "The following fonts were deactivated.";
			EldalorProgressBar.Instance.IsBusy = false;
			// An empty result means no font changed state, so no alert is shown. The event below
			// is still published.
			if (!string.IsNullOrEmpty(result))
			{
				DesktopAlertManager.ShowAlert(new DesktopAlertParameters()
				{
					Header = header,
					Content = result,
					Icon = new Image { Source = new ImageSourceConverter().ConvertFromString("pack://application:,,,/Resources/FontAgentIcon.ico") as ImageSource, Width = 48, Height = 48 },
					IconColumnWidth = 48,
					IconMargin = new Thickness(10, 0, 20, 0)
				}, true);
			}
			// The confirmed fonts are published after the per-family events so listeners can
			// refresh the whole selection.
			eventAggregator.GetEvent<FontActivatedEvent>().Publish(fonts);
		}

		/// <summary>
		/// This is async void because it is an event subscription handler.
		/// </summary>
		protected async void OnActivateFonts(bool active)
		{
			if (IsPaneSelected && PaneType != PaneType.Manage)
			{
				// For more than 100 fonts, the work runs in the dialog's Closed callback, so the
				// selection is copied when the dialog closes, not when it opens. An empty
				// selection does nothing.
				if (SelectedFonts.Count > 100)
				{
					var action = active ? "activate" : "deactivate";
					var dialogParameters = new DialogParameters
					{
						Header = Properties.Resources.FontAgentHeader,
						Content = "Are you sure you want to " + action + " " + SelectedFonts.Count.ToString() + " fonts?",
						Closed = async (se, eo) =>
						{
							if (eo.DialogResult == true)
							{
								await PerformFontActivation(active, SelectedFonts.ToList());
							}
						},
						Owner = Application.Current.MainWindow,
						DialogStartupLocation = WindowStartupLocation.CenterOwner
					};
					RadWindow.Confirm(dialogParameters);
				}
				else if (SelectedFonts.Count > 0)
				{
					await PerformFontActivation(active, SelectedFonts.ToList());
				}
			}
		}

		/// <summary>
		/// The font's current IsActive is taken as the wanted state and applied. Nothing here flips
		/// it.
		/// </summary>
		protected void OnActivateFont(FaFont font)
		{
			if (font != null)
			{
				if (font.SystemFont)
				{
					var registryKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Font Management", true);
					// If the Font Management key does not exist, a system font gets no registry
					// change and no event, but the alert below is still shown.
					if (registryKey != null)
					{
						var fonts = registryKey == null || registryKey.GetValue("Inactive Fonts") == null ? new List<string>() : new List<string>(registryKey.GetValue("Inactive Fonts") as string[]);
						if (font.IsActive)
						{
							if (fonts.Contains(font.FamilyName))
							{
								fonts.Remove(font.FamilyName);
								var newValue = fonts.ToArray();
								registryKey.SetValue("Inactive Fonts", newValue);
							}
						}
						else
						{
							if (!fonts.Contains(font.FamilyName))
							{
								fonts.Add(font.FamilyName);
								var newValue = fonts.ToArray();
								registryKey.SetValue("Inactive Fonts", newValue);
							}
						}
						registryKey.Close();
						// Only fonts whose SystemFont is true and whose family matches are updated
						// and published.
						var systemFonts = Fonts.Where(f => f.SystemFont && f.FamilyName == font.FamilyName);
						foreach (var sysFont in systemFonts)
						{
							sysFont.IsActive = font.IsActive;
						}
						eventAggregator.GetEvent<FontActivatedEvent>().Publish(systemFonts.ToList());
					}
				}
				else
				{
					var fontFile = System.IO.Path.Combine(settingService.FontsFolder, font.FaFontFiles.FirstOrDefault()?.FileName ?? string.Empty);
					if (font.IsActive)
					{
						// Non-system fonts are handed to FontUtilities as a one-item list against
						// the configured fonts folder.
						FontUtilities.ActivateFonts(new List<FaFont>() { font }, settingService.FontsFolder);
					}
					else
					{
						FontUtilities.DeactivateFonts(new List<FaFont>() { font }, settingService.FontsFolder);
					}
					eventAggregator.GetEvent<FontActivatedEvent>().Publish(new List<FaFont>() { font });
				}
				// The alert is shown for every non-null font, whether or not its state actually
				// changed.
				DesktopAlertManager.ShowAlert(new DesktopAlertParameters()
				{
					Header = font.IsActive ? "The following fonts were activated." : "The following fonts were deactivated.",
					Content = font.FontName,
					Icon = new Image { Source = new ImageSourceConverter().ConvertFromString("pack://application:,,,/Resources/FontAgentIcon.ico") as ImageSource, Width = 48, Height = 48 },
					IconColumnWidth = 48,
					IconMargin = new Thickness(10, 0, 20, 0)
				}, true);
			}
		}
	}
}
