/*
 * Loads the single all-fonts set from the database, makes it the only item of Sets and selects it,
 * so the view opens with that set already chosen. The SetType override names the set kind for the
 * base class.
 */
using Eldalor.Core;
using Eldalor.Orm;
using static Eldalor.Orm.EntityEnums;
using Eldalor.Properties;
using Unity;
using Prism.Events;
using Prism.Regions;
using System.Collections.ObjectModel;
using System.Linq;

namespace SetModule.ViewModels
{
    /// <summary>
    ///     AllFontsSet管理视图模型。
    /// </summary>
    public class AllFontsSetViewModel : SetListViewModelBase
    {
        #region Construction and Destruction

        public AllFontsSetViewModel(IUnityContainer container,
            IRegionManager regionManager,
            IEventAggregator eventAggregator,
            ISettingsService settingsService,
            IFontImporterService importService,
            IFontService fontService) :
            base(container, regionManager, eventAggregator,
                settingsService, importService, fontService)
        {
            // Single throws unless exactly one row has the all-fonts type. The untracked entity is
            // still used after the context is disposed.
            using (var dbContext = new EldalorEntityFactory().GetEntities())
            {
                //AllFont现在应该在初始化时就定义好。
                var fontSet = dbContext.FaFontSets.AsNoTracking().Single(s => s.SetType == (long) SetType.AllFontsSet);
                Sets = new ObservableCollection<FaFontSet> { fontSet };
            }
                
            
            // First() is the set just loaded, because the collection was built with that one item.
            SelectedSet = Sets.First();

        }

        #endregion

        #region Getters

        protected override SetType SetType
        {
            get { return SetType.AllFontsSet; }
        }

        #endregion
    }
}
