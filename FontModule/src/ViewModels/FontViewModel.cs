/*
 * Holds the state of a font detail pane (the shown font, colours, point size and whether the pane
 * is selected) and keeps it in step with other views through the Prism event aggregator. The
 * constructor subscribes handlers that update this state when fonts, sets, colours, set info or
 * panes are chosen elsewhere. The colour setters never store a value themselves: they publish an
 * event, and the subscribed handlers store it and raise change notification. ActivateCommand
 * activates or deactivates one font, shows a desktop alert and publishes FontActivatedEvent.
 */
using Eldalor.Core;
using static Eldalor.Core.Enums;
using Eldalor.Core.Events;
using Eldalor.Orm;
using Eldalor.Properties;
using FontModule.Properties;
using log4net;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace FontModule.ViewModels {
  public class FontViewModel : ViewModelBase {
    protected static ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    protected readonly IEventAggregator eventAggregator;
    protected readonly IRegionManager regionManager;
    protected readonly ISettingsService settingsService;
    protected readonly IFontService fontService;

    /// <summary>
    /// Created once per view model and used by OnActivateFont for each activation alert.
    /// </summary>
    readonly RadDesktopAlertManager DesktopAlertManager = new RadDesktopAlertManager(AlertScreenPosition.TopLeft, 5);

    public DelegateCommand<FaFont> ActivateCommand { get; private set; }

    FaFont font;
    public FaFont Font {
      get { return font; }
      set {
        if (font != value) {
          font = value;
          OnPropertyChanged(() => Font);
        }
      }
    }

    public bool ShowFontPath => settingsService.SoftwareRegistration.CanAccessFontFiles;
    public bool IsAutoActivated { get { return Font != null && Font.IsAutoActivated; } }

    bool isPaneSelected = true;
    public bool IsPaneSelected {
      get { return isPaneSelected; }
      set {
        if (isPaneSelected != value) {
          isPaneSelected = value;
          // Deselecting the font pane publishes PaneType.SetProperties, so the two panes switch between each
          // other through this event. Only the properties pane publishes it.
          if (PaneType == PaneType.FontProperties)
            eventAggregator.GetEvent<PropertiesPaneSelectedEvent>().Publish(isPaneSelected ? PaneType.FontProperties : PaneType.SetProperties);
          OnPropertyChanged(() => IsPaneSelected);
        }
      }
    }

    protected Color backgroundColor = Color.FromArgb(255, 255, 255, 255);
    public Color BackgroundColor {
      get { return backgroundColor; }
      // The value reaches backgroundColor only through OnBackgroundColor, which also receives this
      // instance's own publish.
      set { eventAggregator.GetEvent<BackgroundColorEvent>().Publish(value); }
    }

    /// <summary>
    /// Keeps the string form of the previous foreground colour; OnForegroundColor refreshes it
    /// before each change.
    /// </summary>
    protected string oldForegroundColor = "#FF000000"; // black
    protected Color foregroundColor = Color.FromRgb(0, 0, 0); // black
    public Color ForegroundColor {
      get { return foregroundColor; }
      set { eventAggregator.GetEvent<ForegroundColorEvent>().Publish(value); }
    }

    int pointSize = 32;
    public int PointSize {
      get { return pointSize; }
      set {
        pointSize = value;
        // Row height follows the point size at twice its value, so the default 32 gives the
        // default item height of 64.
        ItemHeight = 2 * pointSize;
        OnPropertyChanged(() => PointSize);
      }
    }

    protected int itemHeight = 64;
    public int ItemHeight {
      get { return itemHeight; }
      set {
        itemHeight = value;
        OnPropertyChanged(() => ItemHeight);
      }
    }

    public PaneType PaneType { get; set; }

    public FontViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, ISettingsService settingsService, IFontService fontService) {
      this.regionManager = regionManager;
      this.eventAggregator = eventAggregator;
      this.settingsService = settingsService;
      this.fontService = fontService;


      this.eventAggregator.GetEvent<FontSelectionChangedEvent>().Subscribe(OnFontSelectionChanged);
      this.eventAggregator.GetEvent<SetSelectionChangedEvent>().Subscribe(OnSetSelection);
      this.eventAggregator.GetEvent<BackgroundColorEvent>().Subscribe(OnBackgroundColor);
      this.eventAggregator.GetEvent<ForegroundColorEvent>().Subscribe(OnForegroundColor);
      this.eventAggregator.GetEvent<ShowSetInfoEvent>().Subscribe(OnShowSetInfo);
      // The filter lets through only events whose payload equals this instance's PaneType, checked
      // when the event fires, so PaneType can be set after construction; handling runs on the UI
      // thread.
      this.eventAggregator.GetEvent<SelectPaneEvent>().Subscribe(OnSelectPane, ThreadOption.UIThread, false, e => e == PaneType);

      ActivateCommand = new DelegateCommand<FaFont>(OnActivateFont, param => {
        return true;
      });
    }

    /// <summary>
    /// Only the first selected font is shown; a null or empty selection leaves the current Font in
    /// place.
    /// </summary>
    protected virtual void OnFontSelectionChanged(List<FaFont> fonts) {
      if (fonts != null && fonts.Any()) {
        Font = fonts.First();
      }
    }

    /// <summary>
    /// Choosing a set clears the shown font whatever set was picked.
    /// </summary>
    private void OnSetSelection(FaFontSet item) {
      Font = null;
    }

    void OnBackgroundColor(Color color) {
      backgroundColor = color;
      OnPropertyChanged(() => BackgroundColor);
    }

    void OnForegroundColor(Color color) {
      // Color.ToString gives the "#AARRGGBB" form, matching the initial "#FF000000".
      oldForegroundColor = foregroundColor.ToString();
      foregroundColor = color;
      OnPropertyChanged(() => ForegroundColor);
    }

    void OnShowSetInfo(FaFontSet set) {
      // Going through the IsPaneSelected setter lets the properties pane publish its switch to the
      // set pane.
      IsPaneSelected = false;
    }

    void OnSelectPane(PaneType type) {
      IsPaneSelected = true;
    }

    void OnActivateFont(FaFont font) {
      if (font == null) {
        return;
      }

      if (font != null) {
        // A font without files gives the fonts folder itself.
        var fontPath = Path.Combine(settingsService.FontsFolder, font.FaFontFiles.FirstOrDefault()?.FileName ?? string.Empty);

        // The font's IsActive flag picks the direction; both calls get a one-item list and the
        // fonts folder.
        if (font.IsActive) {
          FontUtilities.ActivateFonts(new List<FaFont>() { font }, settingsService.FontsFolder);
        } else {
          FontUtilities.DeactivateFonts(new List<FaFont>() { font }, settingsService.FontsFolder);
        }
      }

      // The same IsActive flag picks the alert header, so the header matches the call just made.
      DesktopAlertManager.ShowAlert(new DesktopAlertParameters() {
        Header = font.IsActive ? "The following fonts were activated." : "The following fonts were deactivated.",
        Content = font.FontName,
        Icon = new Image() {
          Source = new ImageSourceConverter().ConvertFromString(@"pack://application:,,,/Resources/FontAgentIcon.ico") as ImageSource,
          Width = 48,
          Height = 48
        },
        IconColumnWidth = 48,
        IconMargin = new Thickness(10, 0, 20, 0)
      }
        , true);

      // Publishes the one font as a list so that subscribers can refresh their view of it.
      eventAggregator.GetEvent<FontActivatedEvent>().Publish(new List<FaFont>() { font });
    }
  }
}
