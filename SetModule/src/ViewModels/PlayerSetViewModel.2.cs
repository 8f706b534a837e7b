/*
 * A set-list view model pinned to the one player set. The constructor loads that set from the
 * database without change tracking, then subscribes to PlayerSetFontsChangedEvent. Each event
 * toggles the given font's membership in the player set and saves it. It then passes the font to
 * the font service, refreshes the count on the in-memory set and reassigns SelectedSet if that set
 * is the one shown.
 */
using Eldalor.Core;
using Eldalor.Core.Events;
using Eldalor.Orm;
using Microsoft.Practices.Unity;
using Prism.Events;
using Prism.Regions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Eldalor.Properties;

namespace SetModule.ViewModels
{
    public class PlayerSetViewModel : SetListViewModelBase
    {
        protected override EntityEnums.SetType SetType { get { return EntityEnums.SetType.SetPlayer; } }

        public PlayerSetViewModel(IUnityContainer container, IRegionManager regionManager,
            IEventAggregator eventAggregator, ISettingsService settingsService,
            IFontImporterService importService, IFontService fontService)
            : base(container, regionManager, eventAggregator, settingsService, importService, fontService)
        {
            // Single throws if the player set is missing or duplicated. AsNoTracking leaves the
            // loaded set detached from this short-lived context.
            using (FontAgentProEntities entities = new EldalorEntityFactory().GetEntities())
            {
                FaFontSet set = entities.FaFontSets.AsNoTracking()
                    .Single(s => s.SetType == (int)EntityEnums.SetType.SetPlayer);
                // Sets always holds exactly this one set, which is why the handler can take
                // Sets.First().
                Sets = new ObservableCollection<FaFontSet>(new List<FaFontSet>(){ set});
            }
            eventAggregator.GetEvent<PlayerSetFontsChangedEvent>().Subscribe(OnPlayerSetFontsChanged);
        }

        private void OnPlayerSetFontsChanged(FaFont font)
        {
            using (FontAgentProEntities entities = new EldalorEntityFactory().GetEntities())
            {
                // set is the detached copy shown in the list. playerSet is a tracked copy in this
                // context, so edits to its FaFonts are written by SaveChanges.
                FaFontSet set = Sets.First();
                FaFontSet playerSet = entities.FaFontSets.Single(s => s.SetType == (int)EntityEnums.SetType.SetPlayer);
                FaFont fnt = entities.FaFonts.Include("FaFontSets").Include("FaFontFiles").SingleOrDefault(f => f.FontId == font.FontId);
                // Acts as a toggle: a font already in the set is removed, any other font is added.
                if (playerSet.FaFonts.Contains(fnt))
                {
                    playerSet.FaFonts.Remove(fnt);
                }
                else
                {
                    playerSet.FaFonts.Add(fnt);
                }
                entities.SaveChanges();
                fontService.UpdateFonts(new List<FaFont>(){fnt});
                set.RefreshCount();
                // Reassigned only when the player set is the selected one, so the selected view
                // sees the refreshed count.
                if (SelectedSet != null && SelectedSet.SetId == set.SetId)
                {
                    SelectedSet = set;
                }
            }
        }
    }
}
