/*
 * Shows and edits the user's own font sets (those of type MyFontSet) as a tree whose top-level
 * nodes are held in Sets and whose children sit in each set's Sets collection. The constructor
 * reads the top level from the database, and event-aggregator subscriptions then route
 * drag-and-drop, new-set, new-subset and shared-set events to handlers. Each handler writes its
 * change to the database through a short-lived entity context or repository and then changes the
 * shown tree to match. Several handlers replace Sets with a new collection sorted by SetName.
 * Deleting a set also removes fonts, and their files, that belong to no other MyFontSet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Windows;
using Eldalor.Core;
using Eldalor.Core.Events;
using Utilities;
using Eldalor.Orm;
using static Eldalor.Orm.EntityEnums;
using Eldalor.Properties;
using Unity;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Telerik.Windows.Controls;

namespace SetModule.ViewModels
{ 
    public class MySetListViewModel : SetListViewModelBase
    {
        /// <summary>
        /// Sets of this type are the only ones this list loads, creates or reacts to in the new-set
        /// and new-subset filters.
        /// </summary>
        protected override SetType SetType => SetType.MyFontSet;

        public string Name { get; set; }
        public DelegateCommand AddSubsetCommand { get; private set; }

        public MySetListViewModel(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator, ISettingsService settingsService, IFontImporterService importService, IFontService fontService) : base(container, regionManager, eventAggregator, settingsService, importService, fontService)
        {
            // Handles a dropped font list only when the drag source is a font enumerable and the
            // target is a set; the async lambda awaits the copy so the progress bar is hidden
            // after it ends.
            eventAggregator.GetEvent<DragDropEvent>().Subscribe(async fonts => await OnFontDropped(fonts), ThreadOption.UIThread, false, e => e.Source is IEnumerable<FaFont> && e.Destination is FaFontSet);
            // Handles set-on-set drops, which move a set in the tree rather than copy fonts.
            eventAggregator.GetEvent<DragDropEvent>().Subscribe(OnSetDropped, ThreadOption.UIThread, false, e => e.Source is FaFontSet && e.Destination is FaFontSet);
            // The uint payload is a set type, so only requests for MyFontSet reach this list.
            eventAggregator.GetEvent<NewSetEvent>().Subscribe(OnAddSet, ThreadOption.UIThread, false, e => e == (uint)SetType.MyFontSet);
            eventAggregator.GetEvent<NewSubsetEvent>().Subscribe(OnAddSubset, ThreadOption.UIThread, false, e => e == (uint)SetType.MyFontSet);
            eventAggregator.GetEvent<CreateNewSetWithFontsEvent>().Subscribe(OnCreateNewSetWithFonts);
            eventAggregator.GetEvent<SharedSetsChangedEvent>().Subscribe(OnSharedSetsChanged); 
            AddSubsetCommand = new DelegateCommand(AddSubset);

            using (var context = new EldalorEntityFactory().GetEntities())
            {
                // AsNoTracking gives detached entities, which may be shown after the context is
                // disposed but are not saved by later contexts on their own.
                IQueryable<FaFontSet> setQuery = context.FaFontSets.AsNoTracking().Where(s => s.SetType == (long)SetType.MyFontSet);

                // Sets with no parent GUID, null or empty, form the top level.
                List<FaFontSet> sharedSets = setQuery.Where(s => s.ParentGuid == null || s.ParentGuid == string.Empty).ToList();

                // Shared sets that do have a parent GUID are checked one by one below.
                List<FaFontSet> serverSharedSets = setQuery.Where(s => s.Shared && (s.ParentGuid != null && s.ParentGuid != string.Empty)).ToList();
                foreach (var serverSet in serverSharedSets)
                {
                    bool hasParentInDb = context.FaFontSets.AsNoTracking().Any(s => s.Gid == serverSet.ParentGuid);
                    // A shared set whose parent is absent from the local database would have no
                    // node to sit under, so it is shown at the top level instead.
                    if (hasParentInDb == false)
                        sharedSets.Add(serverSet);
                }

                Sets = new ObservableCollection<FaFontSet>(sharedSets);
            }

            // Children are loaded per top-level set after the context is disposed, so LoadSubSets
            // works apart from the query above.
            foreach (var entity in Sets)
                entity.LoadSubSets();
        }

        public void Remove(long setId)
        {
            Remove(Sets, setId);
        }

        /// <summary>
        /// Searches the tree depth-first for the set with setId and removes it from the collection
        /// that holds it. A top-level match is removed from Sets and ends the search; a child match
        /// is removed from its parent's Sets, and the loop then goes on to the remaining sets. An
        /// id that is not found changes nothing.
        /// </summary>
        public void Remove(ObservableCollection<FaFontSet> sets, long setId)
        {
            foreach (FaFontSet set in sets)
            {
                if (set.SetId == setId)
                {
                    Sets.Remove(set);
                    return;
                }

                // SingleOrDefault throws if two children share the id.
                FaFontSet subset = set.Sets.SingleOrDefault(s => s.SetId == setId);
                if (subset != null)
                {
                    set.Sets.Remove(subset);
                }
                else
                {
                    // Only when this set has no direct child with the id does the search go one
                    // level deeper.
                    Remove(set.Sets, setId);
                }
            }
        }

        protected override void OnAdd()
        {
            AddSet();
        }

        protected void OnAddSubset(uint type)
        {
            // A subset needs a parent, so with nothing selected the user is told and no dialog
            // opens.
            if (SelectedSet == null)
            {
                var parameters = new DialogParameters
                {
                    DialogStartupLocation = WindowStartupLocation.CenterOwner,
                    Content = "You must select a set in Sets when creating a subset",
                    Owner = Application.Current.MainWindow
                };
                RadWindow.Alert(parameters);

                return;
            }

            AddSubset();
        }

        protected override void OnEdit()
        {
            if (SelectedSet == null)
                return;

            string title = "Set Name";
            var parameters = new DialogParameters
            {
                Header = "FontAgent",
                Content = title,
                DefaultPromptResultValue = SelectedSet.SetName,
                Closed = (se, eo) =>
                {
                    // DialogResult is nullable; only a confirmed prompt renames, while a cancelled
                    // or closed one leaves the name as it was.
                    if (eo.DialogResult == true)
                    {
                        // Subsets are searched too, so a subset can be renamed.
                        var item = Sets.Flatten(s => s.Sets).Single(s => s.SetId == SelectedSet.SetId);
                        // Only the in-memory object's Name is changed here; nothing in this
                        // handler writes to the database.
                        item.Name = eo.PromptResult;
                    }
                },
                Owner = Application.Current.MainWindow,
                DialogStartupLocation = WindowStartupLocation.CenterOwner
            };

            RadWindow.Prompt(parameters);
        }

        protected override void OnDelete()
        {
            if (SelectedSet == null)
                return;
            // Holds every descendant of the selected set at any depth, without the selected set
            // itself.
            List<FaFontSet> flattenedList = SelectedSet.Sets.Flatten(s => s.Sets).ToList();
            // The parent is searched for at every depth; a top-level set has none and is removed
            // from Sets.
            FaFontSet parent = String.IsNullOrEmpty(SelectedSet.ParentGuid) ? null : Sets.Flatten(s => s.Sets).FirstOrDefault(s => s.Gid == SelectedSet.ParentGuid);

            // Add last because the others in the list are actually nested within this one, need to make sure we
            // process the actual nested sets first.
            flattenedList.Add(SelectedSet);

            // If any set in the subtree is shared and not owned by this user, nothing is deleted,
            // not even the sets the user owns.
            if (flattenedList.Any(s => s.IsShared && s.Owner == false))
            {
                var parameters = new DialogParameters
                {
                    DialogStartupLocation = WindowStartupLocation.CenterOwner,
                    Content = "These sets are managed by your FontAgent Server" + Environment.NewLine + "administrator and cannot be modified here.",
                    Owner = Application.Current.MainWindow
                };
                RadWindow.Alert(parameters);

                return;
            }

            using (FontAgentProEntities context = new EldalorEntityFactory().GetEntities())
            {
                foreach (var flattenedSet in flattenedList)
                {
                    // A tracked entity is loaded by id so that Remove and SaveChanges act on this
                    // context.
                    FaFontSet set = context.FaFontSets.Single(s => s.SetId == flattenedSet.SetId);
                    List<FaFont> fontsToDelete = new List<FaFont>();
                    foreach (var font in set.FaFonts)
                    {
                        // The font service's cached copy decides whether the font is in use
                        // elsewhere: a font in this MyFontSet and one other has a count of 2 and
                        // is kept, while one found only here has a count of 1 and is deleted.
                        FaFont serviceFont = fontService.Fonts.Single(f => f.FontId == font.FontId);
                        if (serviceFont.FaFontSets.Count(s => s.SetType == (long)SetType.MyFontSet) == 1)
                            fontsToDelete.Add(font);
                    }

                    // Files are removed from the fonts folder before their database rows.
                    FontUtilities.DeleteFontFiles(fontsToDelete, settingsService.FontsFolder);

                    foreach (var font in fontsToDelete)
                    {
                        var faFontFiles = font.FaFontFiles.ToList();

                        // File rows are deleted before the font row that owns them, with a save
                        // after each removal.
                        foreach (var file in faFontFiles)
                        {
                            context.FaFontFiles.Remove(file);
                            context.SaveChanges();
                        }
                        context.FaFonts.Remove(font);
                        context.SaveChanges();
                    }

                    // The set row is deleted only after its orphaned fonts and their files are
                    // gone.
                    context.FaFontSets.Remove(set);
                    context.SaveChanges();
                    // With a parent the set is taken from that parent's children; otherwise from
                    // the top level.
                    if (parent != null)
                        parent.Sets.Remove(flattenedSet);
                    else
                        Sets.Remove(flattenedSet);
                    // The font service's cache drops the deleted fonts so later count checks do
                    // not see them.
                    fontService.RemoveFonts(fontsToDelete);
                }

                // The top level is rebuilt sorted by name after all removals.
                Sets = new ObservableCollection<FaFontSet>(Sets.OrderBy(st => st.SetName));
                if (Sets.Any())
                {
                    // Selection moves to the removed set's parent, or to the first top-level set
                    // when it had none.
                    eventAggregator.GetEvent<SelectSetEvent>().Publish(parent ?? Sets.First());
                }
                else
                {
                    // With no sets left, the view switches to the all-fonts set type.
                    eventAggregator.GetEvent<SelectSetTypeEvent>().Publish(SetType.AllFontsSet);
                }
            }
        }

        private void OnAddSet(uint type)
        {
            AddSet();
        }

        private void AddSet()
        {
            string title = "Set Name";
            var parameters = new DialogParameters
            {
                Header = "FontAgent",
                Content = title,
                Closed = (s, eo) =>
                {
                    // A null DialogResult means the prompt closed with no choice and is treated
                    // like Cancel.
                    if (eo.DialogResult != null)
                    {
                        if (eo.DialogResult.Value)
                        {
                            var set = new FaFontSet
                            {
                                SetName = (String.IsNullOrEmpty(eo.PromptResult) ? DateTime.Now.ToString() : eo.PromptResult),
                                SetType = (long)SetType.MyFontSet,
                                Gid = Guid.NewGuid().ToString().ToUpper(),
                                ParentGuid = string.Empty,
                                Created = DateTime.Now,
                                LastModified = DateTime.Now,
                                Owner = true
                            };

                            // The repository is disposed right after the add, so the set is
                            // expected to be stored by Add itself.
                            using (var context = new DataRepository<FaFontSet>())
                            {
                                context.Add(set);
                            }
                            // The set is added, then Sets is replaced by a new collection sorted
                            // by SetName, and the new set is selected.
                            Sets.Add(set);
                            Sets = new ObservableCollection<FaFontSet>(Sets.OrderBy(st => st.SetName));
                            eventAggregator.GetEvent<SelectSetEvent>().Publish(set);
                        }
                    }
                },
                Owner = Application.Current.MainWindow,
                DialogStartupLocation = WindowStartupLocation.CenterOwner
            };

            RadWindow.Prompt(parameters);
        }

        private void AddSubset()
        {
            string title = "Set Name";
            var parameters = new DialogParameters
            {
                Header = "FontAgent",
                Content = title,
                Closed = (s, eo) =>
                {
                    if (eo.DialogResult != null)
                    {
                        if (eo.DialogResult.Value)
                        {
                            // The parent is read when the prompt closes, so it is whichever set is
                            // selected at that moment; with none, the new set goes to the top
                            // level with an empty parent GUID.
                            var parentGuid = (SelectedSet == null ? String.Empty : SelectedSet.Gid);
                            var set = new FaFontSet
                            {
                                SetName = (String.IsNullOrEmpty(eo.PromptResult) ? DateTime.Now.ToString() : eo.PromptResult),
                                SetType = (long)SetType.MyFontSet,
                                Gid = Guid.NewGuid().ToString().ToUpper(),
                                ParentGuid = parentGuid,
                                Created = DateTime.Now,
                                LastModified = DateTime.Now,
                                Owner = true
                            };

                            using (var context = new DataRepository<FaFontSet>())
                            {
                                context.Add(set);
                            }
                            // The subset is shown under the selected set only; Sets is still
                            // re-sorted, which orders the top level alone.
                            if (SelectedSet != null)
                                SelectedSet.Sets.Add(set);
                            else
                                Sets.Add(set);
                            Sets = new ObservableCollection<FaFontSet>(Sets.OrderBy(st => st.SetName));
                            eventAggregator.GetEvent<SelectSetEvent>().Publish(set);
                        }
                    }
                },
                Owner = Application.Current.MainWindow,
                DialogStartupLocation = WindowStartupLocation.CenterOwner
            };

            RadWindow.Prompt(parameters);
        }

        /// <summary>
        /// The payload tuple holds, in order, the shared sets added, updated and removed.
        /// </summary>
        private void OnSharedSetsChanged(Tuple<List<FaFontSet>, List<FaFontSet>, List<FaFontSet>> payload)
        {
            var addedSets = payload.Item1;
            var updatedSets = payload.Item2;
            var removedSets = payload.Item3;

            // Added sets and their descendants are flattened so that each can be placed by its
            // ParentGuid.
            var flattenedAddedSets = addedSets.Flatten(s => s.Sets).ToList();
            var flattenedCurrentSets = Sets.Flatten(s => s.Sets).ToList();

            foreach (FaFontSet addedSet in flattenedAddedSets)
            {
                // A parent found among the added sets takes precedence; failing that, an existing
                // shown set is used, and a set with neither goes to the top level.
                var parent = flattenedAddedSets.SingleOrDefault(s => s.Gid == addedSet.ParentGuid);
                if (parent != null)
                {
                    parent.Sets.Add(addedSet);
                }
                else
                {
                    var previousParent = flattenedCurrentSets.SingleOrDefault(s => s.Gid == addedSet.ParentGuid);
                    if (previousParent != null)
                        previousParent.Sets.Add(addedSet);
                    else
                        Sets.Add(addedSet);
                }
            }
            foreach (FaFontSet set in updatedSets)
            {
                // Single throws if an updated set is not already shown; only Name and IsShared are
                // copied onto the shown object.
                var dbSet = flattenedCurrentSets.Single(s => s.SetId == set.SetId);
                dbSet.Name = set.Name;
                dbSet.IsShared = set.IsShared;
            }
            foreach (FaFontSet set in removedSets)
            {
                var dbSet = flattenedCurrentSets.Single(s => s.SetId == set.SetId);
                // Removal goes by id through the tree search, so a removed set is found at any
                // depth.
                Remove(dbSet.SetId);
            }
        }

        private void OnCreateNewSetWithFonts(List<FaFont> fonts)
        {
            // An empty font list creates no set.
            if (fonts.Any())
            {
                using (FontAgentProEntities context = new EldalorEntityFactory().GetEntities())
                {
                    var set = new FaFontSet
                    {
                        SetType = (long)SetType.MyFontSet,
                        SetName = DateTime.Now.ToString(),
                        Gid = Guid.NewGuid().ToString().ToUpper(),
                        Created = DateTime.Now,
                        LastModified = DateTime.Now,
                        Owner = true
                    };

                    long fileSize = 0;
                    List<FaFont> entities = new List<FaFont>();
                    foreach (FaFont font in fonts)
                    {
                        // Each font is loaded with its files and sets into this context, so the
                        // new set links to tracked entities and no duplicates are inserted.
                        var entity = context.FaFonts
                            .Include("FaFontFiles")
                            .Include("FaFontSets")
                            .Single(f => f.FontId == font.FontId);
                        // The set's size is the sum of its fonts' sizes: fonts of 100 and 250 give
                        // 350.
                        fileSize += entity.FileSize;
                        set.FaFonts.Add(entity);
                        entities.Add(entity);
                    }
                    set.FileSize = fileSize;
                    context.FaFontSets.Add(set);
                    context.SaveChanges();
                    // The font service gets the reloaded entities, which now include the new set.
                    fontService.UpdateFonts(entities);

                    // The set is shown at the top level, but no selection event is published for
                    // it.
                    Sets.Add(set);
                    Sets = new ObservableCollection<FaFontSet>(Sets.OrderBy(st => st.SetName));
                }
            }
        }

        private void OnSetDropped(DragDropModel model)
        {
            using (FontAgentProEntities context = new EldalorEntityFactory().GetEntities())
            {
                // Both sets are reloaded into this context so the ParentGuid change is tracked and
                // saved.
                FaFontSet sourceSet = context.FaFontSets.Single(s => s.SetId == ((FaFontSet)model.Source).SetId);
                FaFontSet destSet = context.FaFontSets.Single(s => s.SetId == ((FaFontSet)model.Destination).SetId);
                // Dropping inside makes the source a child of the target; dropping before or after
                // makes it a sibling by taking the target's parent, which is empty for a top-level
                // target.
                if (model.DropPosition == Telerik.Windows.Controls.DropPosition.Inside)
                    sourceSet.ParentGuid = destSet.Gid;
                else
                    sourceSet.ParentGuid = destSet.ParentGuid;

                context.SaveChanges();
                // The listed set moves with its subsets: it leaves its old place and is added at
                // its new one, whose parent may be at any depth.
                var movedSet = (FaFontSet)model.Source;
                // The shown object gets the saved ParentGuid before it is taken out of and put
                // back into the tree.
                movedSet.ParentGuid = sourceSet.ParentGuid;
                Remove(movedSet.SetId);
                if (String.IsNullOrEmpty(sourceSet.ParentGuid))
                {
                    Sets.Add(movedSet);
                }
                else
                {
                    // Single throws if the new parent is not found among the shown sets.
                    var parent = Sets.Flatten(s => s.Sets).Single(s => s.Gid == sourceSet.ParentGuid);
                    parent.Sets.Add(movedSet);
                }
            }
        }

        private async Task OnFontDropped(DragDropModel model)
        {
			// The indeterminate progress bar runs until the copy and its continuation finish, then
			// IsBusy is cleared at the end.
			EldalorProgressBar.Instance.ShowIndeterminateProgressBar("Copying fonts...");
            FaFontSet destinationSet = null;
            // A drop outside any set creates a new set named from the drop model and copies the
            // fonts into it.
            if (model.DropPosition != Telerik.Windows.Controls.DropPosition.Inside)
            {
                using (FontAgentProEntities context = new EldalorEntityFactory().GetEntities())
                {
                    destinationSet = new FaFontSet
                    {
                        SetName = model.SetName,
                        SetType = (long)SetType.MyFontSet,
                        Gid = Guid.NewGuid().ToString().ToUpper(),
                        Created = DateTime.Now,
                        LastModified = DateTime.Now
                    };
                    // The new set is saved at once so it has a SetId for the background lookup
                    // below.
                    context.FaFontSets.Add(destinationSet);
                    context.SaveChanges();
                    Sets.Add(destinationSet);
                    Sets = new ObservableCollection<FaFontSet>(Sets.OrderBy(st => st.SetName));
                }
            }
            else
            {
                destinationSet = (FaFontSet)model.Destination;
            }

            // The database work runs off the UI thread with its own context.
            await  Task.Run(() =>
            {
                // The source list is copied so the background loop does not enumerate the drag
                // model's collection itself.
                var fonts = new List<FaFont>((IEnumerable<FaFont>)model.Source);
                List<FaFont> fontEntities = new List<FaFont>();
                long fileSize;
                using (FontAgentProEntities context = new EldalorEntityFactory().GetEntities())
                {
                    fileSize = 0;
                    var set = context.FaFontSets.Single(s => s.SetId == destinationSet.SetId);
                    fonts.ForEach(font =>
                    {
                        // Fonts already in the set are skipped: dropping fonts 1 and 2 (size 40)
                        // onto a set that has font 1 adds only font 2 and raises FileSize by 40.
                        if (set.FaFonts.Any(f => f.FontId == font.FontId) == false)
                        {
                            var entity = context.FaFonts
                                .Include("FaFontFiles")
                                .Include("FaFontSets")
                                .Include("FaTags")
                                .Single(f => f.FontId == font.FontId);
                            fontEntities.Add(entity);
                            set.FaFonts.Add(entity);
                            fileSize += entity.FileSize;
                            // The shown set's size is raised along with the stored total, so the
                            // view needs no reload.
                            destinationSet.FileSize += entity.FileSize;
                        }
                    });
                    // The newly added fonts' size is added to the stored total.
                    set.FileSize += fileSize;
                    context.SaveChanges();
                }

                return fontEntities;
            }).ContinueWith(t =>
            {
                // t.Result throws if the background task faulted, so this continuation fails in
                // that case.
                fontService.UpdateFonts(t.Result);
                destinationSet.RefreshIsActive();
                destinationSet.RefreshCount();
            }, syncContext);
            EldalorProgressBar.Instance.IsBusy = false;
        }
    }
}
