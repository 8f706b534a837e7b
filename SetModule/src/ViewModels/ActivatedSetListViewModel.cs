/*
 * Loads the one active font set from the database when constructed and makes it the only item of
 * the inherited Sets collection. The SetType override tells the base class which kind of set this
 * list handles. SelectedSet is not assigned here.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Eldalor.Core;
using Eldalor.Orm;
using static Eldalor.Orm.EntityEnums;
using Eldalor.Properties;
using Unity;
using Prism.Events;
using Prism.Regions;

namespace SetModule.ViewModels
{
    /// <summary>
    ///     字体集管理视图模型，用于处理字体集管理面板。
    /// </summary>
    public class ActivatedSetListViewModel : SetListViewModelBase
    {
        #region Construction and Destruction

        public ActivatedSetListViewModel(IUnityContainer container,
            IRegionManager regionManager,
            IEventAggregator eventAggregator,
            ISettingsService settingsService,
            IFontImporterService importService,
            IFontService fontService
            ) :
            base(container, regionManager, eventAggregator,
                settingsService, importService, fontService)
        {
            using (var dbContext = new EldalorEntityFactory().GetEntities())
            {
                // Single throws unless exactly one row has the active set type, so that set must
                // already exist. AsNoTracking gives an entity the context does not track, and the
                // context is disposed when the using block ends.
                var activatedFonts =
                    dbContext.FaFontSets
                    .AsNoTracking()
                    .Single(s => s.SetType == (long)SetType.ActiveFontSet);
                Sets= new ObservableCollection<FaFontSet>(new List<FaFontSet>{activatedFonts});
            }
        }

        #endregion

        #region Getters

        /// <summary>
        /// Matches the set type queried in the constructor.
        /// </summary>
        protected override SetType SetType
        {
            get { return SetType.ActiveFontSet; }
        }

        #endregion
    }
}
