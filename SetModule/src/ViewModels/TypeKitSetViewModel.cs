/*
 * Loads the database's one Adobe Typekit fonts set at construction into a one-item Sets list. It
 * subscribes to no events, so the list is not reloaded afterwards.
 */
using Eldalor.Core;
using Eldalor.Orm;
using Eldalor.Properties;
using Unity;
using Prism.Events;
using Prism.Regions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SetModule.ViewModels
{
    /// <summary>
    /// Lists the single Adobe Fonts (Typekit) set.
    /// </summary>
    public class TypeKitSetViewModel : SetListViewModelBase
    {
        protected override EntityEnums.SetType SetType => EntityEnums.SetType.AdobeTypekitFontsSet;

        public TypeKitSetViewModel(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator, ISettingsService settingsService, IFontImporterService importService, IFontService fontService)
            : base(container, regionManager, eventAggregator, settingsService, importService, fontService)
        {
            using (var context = new EldalorEntityFactory().GetEntities())
            {
                // Single throws unless exactly one row has this set type. AsNoTracking reads the
                // set detached, since the context is disposed right after.
                var set = context.FaFontSets.AsNoTracking().Single(s => s.SetType == (long)EntityEnums.SetType.AdobeTypekitFontsSet);
                Sets = new ObservableCollection<FaFontSet>(new List<FaFontSet> { set });
            }
        }
    }
}
