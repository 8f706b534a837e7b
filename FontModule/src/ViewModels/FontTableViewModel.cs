/*
 * Sets up the inherited font list pane as the table pane, marked as selected from construction;
 * other list behaviour comes from FontListViewModel.
 */
using static Eldalor.Core.Enums;
using Eldalor.Orm;
using Eldalor.Properties;
using Unity;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;

namespace FontModule.ViewModels
{
    public class FontTableViewModel : FontListViewModel
    {
        public FontTableViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, ISettingsService service, IFontService fontService) : base(regionManager, eventAggregator, service, fontService)
        {
            PaneType = PaneType.FontTable;
            IsPaneSelected = true;
        }
    }
}
