/*
 * Font list view model for the tile pane; it differs from its base only by setting PaneType to
 * FontTile.
 */
using static Eldalor.Core.Enums;
using Eldalor.Orm;

using Prism.Events;
using Prism.Regions;

namespace FontModule.ViewModels {
  public class FontTileViewModel : FontListViewModel {
    public FontTileViewModel(IRegionManager regionManager, IEventAggregator eventAggregator,
      Eldalor.Properties.ISettingsService service, IFontService fontService) : base(regionManager, eventAggregator, service, fontService) {
      PaneType = PaneType.FontTile;
    }
  }
}
