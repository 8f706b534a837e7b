/*
 * A base view model for a list of font sets of one set type. AllSetsLoadedEvent fills Sets with
 * the top-level sets whose SetType matches, and Sets keeps them sorted by name. The SelectedSet
 * setter and the SelectSet, ClearSetSelection and SelectSetType events keep a single selection
 * across several such lists. Activation finds a set's fonts through fontService, switches their
 * state on a background task, publishes FontActivatedEvent and shows a desktop alert. Sharing
 * sends the selected set and its nested sets to the server through Sharing, while unsharing clears
 * the flags in the database, and both end by publishing SharingCompletedEvent.
 */
using Eldalor.Core;
using Eldalor.Core.Events;
using Eldalor.Orm;
using Eldalor.Properties;
using log4net;
using Unity;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using ServerContext;
using SetModule.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Security.Policy;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using Utilities;
using DelegateCommand = Prism.Commands.DelegateCommand;

namespace SetModule.ViewModels
{
    /// <summary>
    /// Subclasses override SetType and the empty OnAdd, OnEdit, OnDelete and OnFontsAdded hooks;
    /// every other handler is wired in the constructor.
    /// </summary>
    public class SetListViewModelBase : ViewModelBase
    {
        private ObservableCollection<FaFontSet> sets;
        private FaFontSet selectedSet;
        protected readonly IUnityContainer container;
        protected readonly IEventAggregator eventAggregator;
        protected readonly IRegionManager regionManager;
        protected readonly ISettingsService settingsService;
        protected readonly IFontImporterService importService;
        protected readonly IFontService fontService;

        /// <summary>
        /// A logger is fetched on each access for the runtime type, so a subclass logs under its
        /// own type name.
        /// </summary>
        protected virtual ILog Logger
        {
            get { return LogManager.GetLogger(GetType()); }
        }

        public ObservableCollection<FaFontSet> Sets
        {
            get { return sets; }
            set
            {
                if (sets != value)
                {
                    sets = value;
                    // The stored collection is a new sorted copy of the one assigned, so the
                    // getter never returns the caller's instance, and later changes to that
                    // instance don't reach Sets.
                    sets = new ObservableCollection<FaFontSet>(sets.OrderBy(x => x.SetName));
                    OnPropertyChanged(() => Sets);
                }
            }
        }

        public FaFontSet SelectedSet
        {
            get { return selectedSet; }
            set
            {
                if (value != null)
                {
                    // ClearSetSelectionEvent goes out first, so every other list drops its
                    // selection before SetSelectionChangedEvent reports the new one. The field
                    // still holds the old set while both handlers run. Assigning null publishes
                    // nothing and clears only this list.
                    eventAggregator.GetEvent<ClearSetSelectionEvent>().Publish(value);
                    eventAggregator.GetEvent<SetSelectionChangedEvent>().Publish(value);
                }

                selectedSet = value;
                OnPropertyChanged(() => SelectedSet);
            }
        }

        /// <summary>
        /// The base returns the enum's default value. It filters sets in OnAllSetsLoaded, gates the
        /// SelectSetTypeEvent subscription and is the ViewLoadedEvent payload.
        /// </summary>
        protected virtual EntityEnums.SetType SetType => default;
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand EditCommand { get; private set; }
        public DelegateCommand ViewLoadedCommand { get; private set; }
        public DelegateCommand<FaFontSet> ActivateCommand { get; private set; }
        public DelegateCommand<FaFontSet> SetInfoCommand { get; private set; }

        protected readonly RadDesktopAlertManager desktopAlertManager = new RadDesktopAlertManager(AlertScreenPosition.TopLeft, 5);
        /// <summary>
        /// FromCurrentSynchronizationContext throws when the current thread has no synchronization
        /// context, so this view model must be built on a thread that has one, such as the UI
        /// thread.
        /// </summary>
        protected readonly TaskScheduler syncContext = TaskScheduler.FromCurrentSynchronizationContext();

        /// <summary>
        /// Initializes a new instance of the <see cref="SetListViewModelBase" /> class.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="regionManager">The region manager.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        public SetListViewModelBase(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator, ISettingsService settingsService, IFontImporterService importService, IFontService fontService)
        {
            this.container = container;
            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            this.settingsService = settingsService;
            this.importService = importService;
            this.fontService = fontService;

            // Subscribe to user control events
            eventAggregator.GetEvent<SelectSetEvent>().Subscribe(OnSelectSet, ThreadOption.UIThread, false,
                e => Sets != null && e != null && Sets.Flatten(s => s.Sets).Any(s => s.SetId == e.SetId));

            // Both filtered subscriptions run on the UI thread and hold the subscriber weakly. A
            // type selection reaches only the list whose SetType matches, and SelectSetEvent,
            // above, reaches only a list whose sets or nested sets contain that SetId.
            eventAggregator.GetEvent<SelectSetTypeEvent>().Subscribe(OnSelectSetType, ThreadOption.UIThread, false,
                e => e == SetType);

            // These subscriptions use Prism's defaults, so the handlers run on the publisher's
            // thread. This list also hears the ClearSetSelectionEvent, FontActivatedEvent and
            // SharingCompletedEvent that it publishes itself.
            eventAggregator.GetEvent<ShareEvent>().Subscribe(OnShare);
            eventAggregator.GetEvent<ClearSetSelectionEvent>().Subscribe(OnClearSetSelection);
            eventAggregator.GetEvent<FontActivatedEvent>().Subscribe(OnFontActivation);
            eventAggregator.GetEvent<FontsSharedEvent>().Subscribe(OnFontsChanged);
            // Rename and delete requests reach the virtual OnEdit and OnDelete, which do nothing
            // unless a subclass overrides them.
            eventAggregator.GetEvent<RenameSetEvent>().Subscribe(OnEdit);
            eventAggregator.GetEvent<StartupSetOnEvent>().Subscribe(OnStartupSetOn);
            eventAggregator.GetEvent<DeleteSetEvent>().Subscribe(OnDelete);
            eventAggregator.GetEvent<AllSetsLoadedEvent>().Subscribe(OnAllSetsLoaded);
            eventAggregator.GetEvent<FontsDeletedEvent>().Subscribe(OnFontsDeleted);
            eventAggregator.GetEvent<FontsAddedEvent>().Subscribe(OnFontsAdded);
            eventAggregator.GetEvent<SharingCompletedEvent>().Subscribe(OnSharingCompleted);
            eventAggregator.GetEvent<FontCollectionChangedEvent>().Subscribe(OnFontCollectionChanged);
            // The loaded fonts are ignored; only the counts and active states of the sets are
            // refreshed.
            eventAggregator.GetEvent<AllFontsLoadedEvent>().Subscribe(fonts => OnFontCollectionChanged());
            // ActivateSetEvent carries a bool, so it binds to the OnActivateSet(bool) overload,
            // which forces a state on the selected set.
            eventAggregator.GetEvent<ActivateSetEvent>().Subscribe(OnActivateSet);
            eventAggregator.GetEvent<SearchSetsEvent>().Subscribe(OnSearchSets);

            // None of these commands gets a canExecute delegate, so each one is always enabled.
            AddCommand = new DelegateCommand(OnAdd);
            EditCommand = new DelegateCommand(OnEdit);
            DeleteCommand = new DelegateCommand(OnDelete);
            // The command form passes no target, so the set's current state decides whether its
            // fonts are activated or deactivated.
            ActivateCommand = new DelegateCommand<FaFontSet>(OnActivateSet);
            SetInfoCommand = new DelegateCommand<FaFontSet>(OnSetInfo);
            ViewLoadedCommand = new DelegateCommand(OnViewLoaded);
        }

        /// <summary>
        /// Steps through the set types when a list has nothing to select: ImportFontsSet leads to
        /// SmartSet, and SmartSet leads to MyFontSet. Every other type, including MyFontSet itself,
        /// leads to AllFontsSet.
        /// </summary>
        protected EntityEnums.SetType GetNextSetType(EntityEnums.SetType type)
        {
            switch (type)
            {
                case EntityEnums.SetType.ImportFontsSet: return EntityEnums.SetType.SmartSet;
                case EntityEnums.SetType.SmartSet: return EntityEnums.SetType.MyFontSet;
                default: return EntityEnums.SetType.AllFontsSet;
            }
        }

        /// <summary>
        /// A font's name in the current culture, or in the font's first language when it has none
        /// there.
        /// </summary>
        protected static string LocalName(IDictionary<CultureInfo, string> names)
        {
            // TryGetValue needs the exact culture, so en-US does not match a name stored under en.
            // An empty dictionary gives null.
            return names.TryGetValue(CultureInfo.CurrentCulture, out var name) ? name : names.Values.FirstOrDefault();
        }

        /// <summary>
        /// Empty hooks, reached through EditCommand, DeleteCommand and AddCommand and through the
        /// rename and delete events.
        /// </summary>
        protected virtual void OnEdit()
        {
        }

        protected virtual void OnDelete()
        {
        }

        protected virtual void OnAdd()
        {
        }

        protected virtual void OnViewLoaded()
        {
            // The set type is sent as its numeric value.
            eventAggregator.GetEvent<ViewLoadedEvent>().Publish((uint)SetType);
        }

        private void OnSetInfo(FaFontSet set)
        {
            eventAggregator.GetEvent<ShowSetInfoEvent>().Publish(set);
        }

        private async Task<string> ActivateSet(FaFontSet set, List<FaFont> inFonts, bool active)
        {
            // Collects only the fonts whose state really changes. The lambda fills it, and it is
            // published after the await.
            List<FaFont> fonts = new List<FaFont>();
            string f = await Task.Run(() =>
            {
                StringBuilder d = new StringBuilder();
                foreach (FaFont p in inFonts)
                {
                    // A font counts as changed only when it moves from inactive to active or back.
                    // The assignment below still sets every font to the target state.
                    if (active && !p.IsActive)
                    {
                        fonts.Add(p);
                        // The separator goes before every name but the first, so the text never
                        // ends with ", ".
                        if (d.Length > 0)
                        {
                            d.Append(", ");
                        }
                        d.Append(p.FontName);
                    }
                    else if (!active && p.IsActive)
                    {
                        fonts.Add(p);
                        if (d.Length > 0)
                        {
                            d.Append(", ");
                        }
                        d.Append(p.FontName);
                    }
                    p.IsActive = active;
                }

                if (fonts.Any())
                {
                    if (active)
                    {
                        // The file operations run inside Task.Run, so they stay off the UI thread.
                        FontUtilities.ActivateFonts(fonts, settingsService.FontsFolder);
                    }
                    else
                    {
                        FontUtilities.DeactivateFonts(fonts, settingsService.FontsFolder);
                    }
                }
                // Beyond ten changed fonts, the name list gives way to a count, so 12 activated
                // fonts read "12 fonts activated", while 10 keep their names.
                if (fonts.Count > 10)
                {
                    d.Clear();
                    d.Append(active ? fonts.Count.ToString() + " fonts activated" : fonts.Count.ToString() + " fonts deactivated");
                }
                return d.ToString();
            });
            // Published after the await on the caller's context, even when no font changed, so
            // OnFontActivation refreshes every list's active states and counts.
            eventAggregator.GetEvent<FontActivatedEvent>().Publish(fonts);
            // An empty string means no font changed, and the caller then shows no alert.
            return f;
        }

        private async Task PerformSetActivation(FaFontSet set, List<FaFont> fonts, bool? target)
        {
            // An empty font list does nothing: no progress bar and no alert.
            if (fonts.Any())
            {
                bool active = false;
                // The ribbon's Activate Set and Deactivate Set give the target state. Otherwise a
                // null IsActive means the set is mixed: mixed and inactive sets both get
                // activated, and only a fully active set gets deactivated.
                if (target.HasValue)
                {
                    active = target.Value;
                }
                else if (!set.IsActive.HasValue)
                {
                    active = true;
                }
                else if (set.IsActive == false)
                {
                    active = true;
                }
                else
                {
                    active = false;
                }
                // An indeterminate progress bar covers the background work and is hidden once
                // ActivateSet returns.
                EldalorProgressBar.Instance.BusyContent = active ? "Activating Fonts..." : "Deactivating Fonts...";
                EldalorProgressBar.Instance.IsBusy = true;
                EldalorProgressBar.Instance.IsIndeterminate = true;

                string msg = await ActivateSet(set, fonts, active);
                string header = active ? "The following fonts were activated." : "The following fonts were deactivated.";
                EldalorProgressBar.Instance.IsBusy = false;

                // An alert appears only when at least one font changed state.
                if (!string.IsNullOrEmpty(msg))
                {
                    desktopAlertManager.ShowAlert(new DesktopAlertParameters
                    {
                        Header = header,
                        Content = msg,
                        Icon = new Image
                        {
                            Source = new ImageSourceConverter().ConvertFromString("pack://application:,,,/Resources/FontAgentIcon.ico") as ImageSource,
                            Width = 48,
                            Height = 48
                        },
                        IconColumnWidth = 48,
                        IconMargin = new Thickness(10, 0, 20, 0)
                    }, true);
                }
            }
        }

        /// <summary>
        /// The selected set is activated (true) or deactivated (false), whatever its current state.
        /// </summary>
        private void OnActivateSet(bool active)
        {
            // With no selection the request is ignored.
            if (SelectedSet != null)
            {
                OnActivateSet(SelectedSet, active);
            }
        }
        private void OnActivateSet(FaFontSet set) => OnActivateSet(set, null);
        private async void OnActivateSet(FaFontSet set, bool? target)
        {
            List<FaFont> fonts = fontService.GetFontsForSet(set.SetId);
            // More than 100 fonts need a confirmation. Its verb follows the same rule as
            // PerformSetActivation: with no target, a mixed (null) or inactive set reads
            // "activate", so 150 fonts in a fully active set read "deactivate 150 fonts".
            if (fonts.Count > 100)
            {
                string msg = (target ?? set.IsActive != true) ? "activate" : "deactivate";
                DialogParameters parameters = new DialogParameters();
                parameters.Header = Properties.Resources.FontAgentHeader;
                parameters.Content = "Are you sure you want to " + msg + " " + fonts.Count + " fonts?";
                // The dialog reports its result through this callback. On confirm the activation
                // runs; on cancel set.IsActive is recomputed from the fonts: all active gives
                // true, some gives null and none gives false.
                parameters.Closed = async (se, eo) =>
                {
                    if (eo.DialogResult == true)
                    {
                        await PerformSetActivation(set, fonts, target);
                    }
                    else
                    {
                        set.IsActive = (fonts.Any() && fonts.All(f => f.IsActive)) ? true : ((fonts.Any(f => f.IsActive)) ? null : (bool?)false);
                    }
                };
                parameters.Owner = Application.Current.MainWindow;
                parameters.DialogStartupLocation = WindowStartupLocation.CenterOwner;
                RadWindow.Confirm(parameters);
            }
            else if (fonts.Count > 0)
            {
                // From 1 to 100 fonts, activation runs without asking; a set with no fonts is left
                // alone.
                await PerformSetActivation(set, fonts, target);
            }
        }

        protected virtual void OnAllSetsLoaded(List<FaFontSet> inSets)
        {
            // SetType is stored as a long on the entity, so the enum is cast for the comparison.
            // Only the top-level sets are checked here.
            IEnumerable<FaFontSet> sets = inSets.Where(s => s.SetType == (long)SetType);
            // Assigning through the property sorts the sets by SetName and raises the change
            // notification.
            Sets = new ObservableCollection<FaFontSet>(sets);
        }

        protected void OnFontCollectionChanged()
        {
            // Flatten also visits nested sets, so counts and active states are refreshed at every
            // depth.
            foreach (FaFontSet set in Sets.Flatten(s => s.Sets))
            {
                set.RefreshCount();
                set.RefreshIsActive();
            }
        }

        protected virtual void OnSelectSetType(EntityEnums.SetType type)
        {
            // Because Sets is sorted, the first set by name is selected. An empty list hands the
            // request to the next type, so an empty ImportFontsSet list publishes SmartSet for
            // that list to handle.
            if (Sets.Any())
            {
                SelectedSet = Sets.First();
            }
            else
            {
                eventAggregator.GetEvent<SelectSetTypeEvent>().Publish(GetNextSetType(type));
            }
        }

        protected void OnStartupSetOn(bool on)
        {
            if (SelectedSet != null)
            {
                // Only the selected set's flag changes.
                SelectedSet.IsStartupSet = on;
            }
        }

        protected virtual void OnSelectSet(FaFontSet set)
        {
            // SingleOrDefault throws if two sets share the same SetId. Subsets are searched too.
            FaFontSet foundSet = Sets.Flatten(s => s.Sets).SingleOrDefault(s => s.SetId == set.SetId);
            // The matching instance from this list, not the one from the event, becomes
            // SelectedSet, so bindings see the list's own object.
            if (foundSet != null)
            {
                SelectedSet = foundSet;
            }
        }

        protected virtual async void OnShare(bool share)
        {
            if (SelectedSet != null)
            {
                // Only MyFontSet, SmartSet and ImportFontsSet may be shared. The check comes
                // before the share/unshare branch, so it also blocks unsharing.
                if (SelectedSet.SetType != (long)EntityEnums.SetType.MyFontSet &&
                    SelectedSet.SetType != (long)EntityEnums.SetType.SmartSet &&
                    SelectedSet.SetType != (long)EntityEnums.SetType.ImportFontsSet)
                {
                    RadWindow.Alert(new DialogParameters
                    {
                        Header = Properties.Resources.FontAgentHeader,
                        DialogStartupLocation = WindowStartupLocation.CenterOwner,
                        Content = "You cannot share this set",
                        Owner = Application.Current.MainWindow
                    });
                    return;
                }

                if (share)
                {
                    try
                    {
                        // A set that is already shared returns before any progress bar is shown.
                        if (SelectedSet.Shared)
                        {
                            return;
                        }

                        EldalorProgressBar.Instance.BusyContent = Properties.Resources.SharingStarted;
                        EldalorProgressBar.Instance.IsBusy = true;
                        EldalorProgressBar.Instance.IsIndeterminate = true;
                        await Task.Delay(500);

                        // The selected set and all of its nested sets, at every depth, are shared
                        // together. The selected set goes last, so cachedSets.Last() is the
                        // selected set itself, which stays selected.
                        List<FaFontSet> cachedSets = SelectedSet.Sets.Flatten(s => s.Sets).ToList();
                        cachedSets.Add(SelectedSet);

                        // Uses the server address and credentials from settingsService.
                        Sharing sharing = new Sharing(settingsService.Server, settingsService, fontService);
                        await sharing.ShareObjects(settingsService.User, settingsService.Password, cachedSets);
                        // Every list's OnSharingCompleted gets the share flag and the shared sets
                        // and marks their fonts. Publishing SelectSetEvent then reselects the set
                        // in the list that holds it.
                        eventAggregator.GetEvent<SharingCompletedEvent>().Publish(new Tuple<bool, object>(share, cachedSets));
                        eventAggregator.GetEvent<SelectSetEvent>().Publish(cachedSets.Last());

                        EldalorProgressBar.Instance.IsBusy = false;
                        RadWindow.Alert(new DialogParameters
                        {
                            Header = Properties.Resources.FontAgentHeader,
                            DialogStartupLocation = WindowStartupLocation.CenterOwner,
                            Content = Properties.Resources.SharingCompleted,
                            Owner = Application.Current.MainWindow
                        });
                    }
                    catch (Exception e)
                    {
                        // Any failure hides the progress bar, shows the exception message and logs
                        // it.
                        EldalorProgressBar.Instance.IsBusy = false;
                        RadWindow.Alert(new DialogParameters
                        {
                            Header = Properties.Resources.FontAgentHeader,
                            DialogStartupLocation = WindowStartupLocation.CenterOwner,
                            Content = e.Message,
                            Owner = Application.Current.MainWindow
                        });
                        Logger.Error(e);
                    }
                }
                else
                {
                    // Unsharing works only on the local database and makes no server call.
                    OnUnshareSets();
                }
            }
        }

        protected void OnUnshareSets()
        {
            if (SelectedSet != null)
            {
                // A context of its own is disposed at the end of the block. Single throws if the
                // selected SetId is not in the database.
                using (FontAgentProEntities dbContext = new EldalorEntityFactory().GetEntities())
                {
                    FaFontSet set = dbContext.FaFontSets.Single(s => s.SetId == SelectedSet.SetId);

                    // Only the selected set's own fonts and row are written. Nested sets are not
                    // changed in the database here, though they are in the event's list.
                    foreach (FaFont font in set.FaFonts)
                    {
                        font.Shared = false;
                    }

                    set.Shared = false;
                    dbContext.SaveChanges();
                    // Still inside the using block, so FaFonts can be read from the live context
                    // before it is disposed.
                    fontService.UpdateFonts(set.FaFonts.ToList());

                    List<FaFontSet> cachedSets = SelectedSet.Sets.Flatten(s => s.Sets).ToList();
                    cachedSets.Add(SelectedSet);
                    eventAggregator.GetEvent<SharingCompletedEvent>().Publish(new Tuple<bool, object>(false, cachedSets));
                    eventAggregator.GetEvent<SelectSetEvent>().Publish(SelectedSet);
                }
            }
        }

        protected virtual void OnFontActivation(IList<FaFont> fonts)
        {
            // Active states are refreshed at every depth. Counts are refreshed only for the
            // ActiveFontSet type, whose contents depend on activation.
            foreach (FaFontSet set in Sets.Flatten(s => s.Sets))
            {
                set.RefreshIsActive();
                if(set.SetType == (long)EntityEnums.SetType.ActiveFontSet)
                {
                    set.RefreshCount();
                }
            }
        }

        protected virtual void OnFontsChanged(IList<FaFont> fonts)
        {
            foreach (FaFont font in fonts)
            {
                // Every font with the same FontId in the top-level sets gets the new IsShared
                // value. ToList fixes the matches before they are changed.
                foreach (FaFont f in Sets.SelectMany(s => s.FaFonts).Where(f => f.FontId == font.FontId).ToList())
                {
                    f.IsShared = font.IsShared;
                }
            }
            // Only top-level sets are recomputed here, unlike the handlers that use Flatten.
            foreach (FaFontSet s in Sets)
            {
                // All active gives true, some active gives null (mixed), none or no fonts gives
                // false.
                s.IsActive = (s.FaFonts.Any() && s.FaFonts.All(f => f.IsActive)) ? true : (s.FaFonts.Any(f => f.IsActive) ? null : (bool?)false);
            }
        }

        protected void OnClearSetSelection(FaFontSet set)
        {
            // The selection is cleared only when the newly selected set, matched by Gid, does not
            // belong to this list, subsets included.
            if (Sets != null && !Sets.Flatten(s => s.Sets).Any(s => s.Gid == set.Gid))
            {
                // Assigning null publishes no events, so clearing does not spread further.
                SelectedSet = null;
            }
        }

        /// <summary>
        /// Shows only the sets whose name contains the search text; empty text shows them all.
        /// </summary>
        private void OnSearchSets(string text)
        {
            if (Sets != null)
            {
                // The filter lives on the default view that bound controls share, and it tests
                // only the top-level items. OrdinalIgnoreCase lets "ser" match "Serif Set". A new
                // Sets collection gets a new default view without this filter.
                CollectionViewSource.GetDefaultView(Sets).Filter = s => string.IsNullOrEmpty(text) || ((FaFontSet)s).SetName.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        protected virtual void OnFontsDeleted(List<FaFont> fonts)
        {
            // Removal is passed on to fontService.
            fontService.RemoveFonts(fonts);
        }

        protected virtual void OnFontsAdded(List<FaFont> fonts)
        {
        }

        /// <summary>
        /// Item2 holds either a list of sets, from OnShare or OnUnshareSets, or a list of fonts,
        /// which the else branch assumes.
        /// </summary>
        protected virtual void OnSharingCompleted(Tuple<bool, object> sharing)
        {
            bool shared = sharing.Item1;
            if (sharing.Item2 is List<FaFontSet>)
            {
                List<FaFontSet> sharedSets = sharing.Item2 as List<FaFontSet>;
                List<FaFontSet> cachedSets = Sets.Flatten(s => s.Sets).ToList();
                foreach (FaFontSet sharedSet in sharedSets)
                {
                    // Shared sets are matched by SetId at any depth; sets that do not belong to
                    // this list are skipped.
                    FaFontSet set = cachedSets.SingleOrDefault(s => s.SetId == sharedSet.SetId);
                    if (set != null)
                    {
                        // The cached fonts in fontService.Fonts whose FaFontSets include this set
                        // get the new flag and are handed to UpdateFonts.
                        List<FaFont> fonts = fontService.Fonts.Where(f => f.FaFontSets.Any(s => s.SetId == set.SetId)).ToList();
                        fonts.ForEach(f => f.IsShared = shared);
                        set.IsShared = shared;
                        fontService.UpdateFonts(fonts);
                    }
                }
            }
            else
            {
                List<FaFont> fonts = sharing.Item2 as List<FaFont>;
                foreach (FaFontSet set in Sets)
                {
                    foreach (FaFont font in fonts)
                    {
                        // Each font's cached copy in fontService.Fonts, matched by FontId, takes
                        // the shared flag; a font with no cached copy is skipped.
                        FaFont cacheFont = fontService.Fonts.SingleOrDefault(f => f.FontId == font.FontId);
                        if (cacheFont != null)
                        {
                            cacheFont.IsShared = shared;
                        }
                    }
                }
            }
        }
    }
}
