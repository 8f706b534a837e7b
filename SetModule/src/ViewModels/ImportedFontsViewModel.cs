/*
 * Shows the single set of all imported fonts. The constructor reads the one set row whose type is
 * AllImportedFontsSet, without change tracking, and exposes it as a one-item Sets collection. The
 * SetType override tells the shared base which kind of set this list handles.
 */
namespace SetModule.ViewModels
{
    using Eldalor.Core;
    using Eldalor.Orm;
    using static Eldalor.Orm.EntityEnums;
    using Eldalor.Properties;
    using Unity;
    using Prism.Events;
    using Prism.Regions;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data.Entity;
    using System.Linq;

    public class ImportedFontsViewModel : SetListViewModelBase
    {
        protected override Eldalor.Orm.EntityEnums.SetType SetType => Eldalor.Orm.EntityEnums.SetType.AllImportedFontsSet;

        public ImportedFontsViewModel(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator, ISettingsService settingsService, IFontImporterService importService, IFontService fontService)
            : base(container, regionManager, eventAggregator, settingsService, importService, fontService)
        {
            using (var entities = new EldalorEntityFactory().GetEntities())
            {
                // Single throws when no such row exists or more than one does, and nothing here
                // catches that, so construction fails.
                var set = entities.FaFontSets.AsNoTracking()
                    .Single(s => s.SetType == (long)Eldalor.Orm.EntityEnums.SetType.AllImportedFontsSet);

                this.Sets = new ObservableCollection<FaFontSet>(new List<FaFontSet> { set });
            }
        }
    }
}
