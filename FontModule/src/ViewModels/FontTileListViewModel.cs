/*
 * Tile-list variant of the font list view model: it uses the list pane, is named "List" and starts
 * with a PointSize of 32.
 */
using static Eldalor.Core.Enums;
using Eldalor.Orm;
using Prism.Events;
using Prism.Regions;
using System.Collections.Generic;

namespace FontModule.ViewModels {
  public class FontTileListViewModel : FontListViewModel {
    public FontTileListViewModel(IRegionManager regionManager, IEventAggregator eventAggregator,
      Eldalor.Properties.ISettingsService service, IFontService fontService) : base(regionManager, eventAggregator, service, fontService) {
      PaneType = PaneType.FontList;
      Name = "List";
      PointSize = 32;
    }
  }
}
