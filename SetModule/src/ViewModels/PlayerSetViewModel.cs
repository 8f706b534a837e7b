/*
 * Keeps a one-entry list that holds only the player font set, and adds or removes fonts from that
 * set when a PlayerSetFontsChangedEvent arrives. The constructor loads the set once, read-only and
 * detached from any context. Each event opens a fresh context, switches the font's membership,
 * saves, and then asks the font service to update that font. Afterwards it calls RefreshCount on
 * the detached instance the list holds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Eldalor.Core;
using Eldalor.Core.Events;
using Eldalor.Orm;
using static Eldalor.Orm.EntityEnums;
using Eldalor.Properties;
using Unity;
using Prism.Events;
using Prism.Regions;

namespace SetModule.ViewModels
{
    public class PlayerSetViewModel : SetListViewModelBase
    {
        protected override SetType SetType => SetType.PlayerFontsSet;

        public PlayerSetViewModel(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator,
            ISettingsService settingsService, IFontImporterService importService, IFontService fontService)
            : base(container, regionManager, eventAggregator, settingsService, importService, fontService)
        {
            // Single throws unless exactly one row has the player set type, so the database must
            // hold exactly one such set.
            using (var context = new EldalorEntityFactory().GetEntities())
            {
                var set = context.FaFontSets.AsNoTracking().Single(s => s.SetType == (long)SetType.PlayerFontsSet);
                Sets = new ObservableCollection<FaFontSet>(new List<FaFontSet> { set });
            }

            eventAggregator.GetEvent<PlayerSetFontsChangedEvent>().Subscribe(OnPlayerSetFontsChanged);
        }

        private void OnPlayerSetFontsChanged(FaFont font)
        {
            using (var context = new EldalorEntityFactory().GetEntities())
            {
                // This is the detached instance from the constructor, not the tracked entity
                // loaded below, so its count is refreshed by hand after saving.
                var playerSet = Sets.First();
                var set = context.FaFontSets.Single(s => s.SetType == (long)SetType.PlayerFontsSet);
                // The font is reloaded by FontId in this context, with its sets and files, so that
                // the membership change is tracked and saved here.
                var f = context.FaFonts.Include("FaFontSets").Include("FaFontFiles").SingleOrDefault(item => item.FontId == font.FontId);
                // Membership is toggled: if a font is already in the set, the event removes it,
                // and otherwise it adds it.
                if (set.FaFonts.Contains(f))
                    set.FaFonts.Remove(f);
                else
                    set.FaFonts.Add(f);
                context.SaveChanges();

                fontService.UpdateFonts(new List<FaFont> { f });
                playerSet.RefreshCount();
                // The selected set is re-assigned only when it is the player set, and then to the
                // same instance.
                if (SelectedSet != null && SelectedSet.SetId == playerSet.SetId)
                    SelectedSet = playerSet;
            }
        }
    }
}
