/*
 * Turns ribbon toolbar actions into Prism event-aggregator messages, modal dialogs, shell calls or
 * direct file and process work. The constructor wires every DelegateCommand to a handler, copies
 * identity and server details from the settings service into the font usage service, and
 * subscribes to properties-pane selections. Most handlers only publish an event. Import, export
 * and sharing handlers first check registration permissions and show a Telerik alert when access
 * is denied. Sync stops the usage service, runs a server sync, pushes the results into the font
 * service and out as events, and restarts the usage service in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Eldalor.Core;
using Eldalor.Core.Constants;
using Eldalor.Core.Enums;
using Eldalor.Core.Events;
using Eldalor.Core.Helpers;
using Eldalor.Orm;
using Eldalor.Orm.EntityEnums;
using Eldalor.Properties;
using log4net;
using Microsoft.Practices.Unity;
using MainToolbarModule.Views;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using ServerContext;
using Telerik.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Threading.Tasks;

namespace MainToolbarModule.ViewModels
{
    /// <summary>
    /// View model behind the main ribbon; it holds no font data and sends almost all work to event
    /// subscribers, the shell or injected services.
    /// </summary>
    public class RibbonViewModel : ViewModelBase
    {
        /// <summary>
        /// Unity container used on demand to resolve dialog views and the shell, so each call gets
        /// whatever the container's registration for that type yields.
        /// </summary>
        protected readonly IUnityContainer container;
        /// <summary>
        /// Event aggregator used by nearly every handler; the ribbon never calls the font or set
        /// views directly.
        /// </summary>
        protected readonly IEventAggregator eventAggregator;
        protected readonly IRegionManager regionManager;
        /// <summary>
        /// Settings service that holds the pane-visibility flags, registration, credentials, server
        /// and last-sync time read and written below.
        /// </summary>
        protected readonly ISettingsService settingsService;
        /// <summary>
        /// Usage service that is given the user, registration and server in the constructor and is
        /// stopped and restarted around a sync.
        /// </summary>
        protected readonly IFontUsageService usageService;
        /// <summary>
        /// Font service that receives the added, updated and removed shared fonts after a
        /// successful sync.
        /// </summary>
        protected readonly IFontService fontService;

        /// <summary>
        /// Command properties bound from the ribbon XAML; each is assigned once in the constructor
        /// to the matching handler.
        /// </summary>
        public DelegateCommand ActivateCommand { get; set; }
        public DelegateCommand DeactivateCommand { get; set; }
        public DelegateCommand ImportCommand { get; set; }
        public DelegateCommand ExportFontsCommand { get; set; }
        public DelegateCommand NewSetCommand { get; set; }
        public DelegateCommand NewSubsetCommand { get; set; }
        public DelegateCommand NewSmartSetCommand { get; set; }
        public DelegateCommand NewSetFromSelectionCommand { get; set; }
        public DelegateCommand DeleteSetCommand { get; set; }
        public DelegateCommand SearchCommand { get; set; }
        /// <summary>
        /// Typed bool? so a three-state toggle can bind directly; the handler ignores the null,
        /// indeterminate state.
        /// </summary>
        public DelegateCommand<bool?> SelectAllFontsCommand { get; set; }
        public DelegateCommand CutCommand { get; set; }
        public DelegateCommand CopyCommand { get; set; }
        public DelegateCommand PasteCommand { get; set; }
        public DelegateCommand PageSetupCommand { get; set; }
        public DelegateCommand PrintCommand { get; set; }
        public DelegateCommand OptionsCommand { get; set; }
        public DelegateCommand UpdatesCommand { get; set; }
        public DelegateCommand HelpCommand { get; set; }
        public DelegateCommand AboutCommand { get; set; }
        public DelegateCommand ContactInsiderCommand { get; set; }
        public DelegateCommand OnlineSupportCommand { get; set; }
        public DelegateCommand PluginsCommand { get; set; }
        public DelegateCommand SelectAllCommand { get; set; }
        public DelegateCommand DeselectAllCommand { get; set; }
        public DelegateCommand RenameSetCommand { get; set; }
        public DelegateCommand OpenContainingFolderCommand { get; set; }
        public DelegateCommand RegisterCommand { get; set; }
        public DelegateCommand SyncCommand { get; set; }
        public DelegateCommand ScanSystemFontsCommand { get; set; }
        public DelegateCommand PreferencesCommand { get; set; }
        public DelegateCommand RemoveFromSetCommand { get; set; }
        public DelegateCommand TogglePropertiesVisibilityCommand { get; set; }
        public DelegateCommand ToggleSetsVisibilityCommand { get; set; }
        public DelegateCommand TogglePlayerVisibilityCommand { get; set; }
        public DelegateCommand ShareSetCommand { get; set; }
        public DelegateCommand UnshareSetCommand { get; set; }
        public DelegateCommand ShareFontsCommand { get; set; }
        public DelegateCommand UnshareFontsCommand { get; set; }
        public DelegateCommand<string> SelectPaneCommand { get; set; }
        public DelegateCommand<bool?> ExpandAllSetsCommand { get; set; }
        public DelegateCommand<bool?> StartupOnCommand { get; set; }
        public DelegateCommand RemoveSelectedFontsFromSetCommand { get; set; }
        public DelegateCommand DeleteSelectedFontsSetCommand { get; set; }
        public DelegateCommand ActivateSetCommand { get; set; }
        public DelegateCommand DeactivateSetCommand { get; set; }

        /// <summary>
        /// No backing field: reading and writing go straight to the settings service, and the
        /// change notification is raised after the write.
        /// </summary>
        public bool PlayerVisible
        {
            get => settingsService.PlayerVisible;

            set
            {
                settingsService.PlayerVisible = value;
                OnPropertyChanged(() => PlayerVisible);
            }
        }

        /// <summary>
        /// Same write-through pattern as PlayerVisible, backed by the settings service's
        /// SetsVisible flag.
        /// </summary>
        public bool SetsVisible
        {
            get => settingsService.SetsVisible;

            set
            {
                settingsService.SetsVisible = value;
                OnPropertyChanged(() => SetsVisible);
            }
        }

        /// <summary>
        /// Write-through flag stored in the settings service; this is separate from the local
        /// PropertiesVisibility below.
        /// </summary>
        public bool PropertiesVisible
        {
            get => settingsService.PropertiesVisible;

            set
            {
                settingsService.PropertiesVisible = value;
                OnPropertyChanged(() => PropertiesVisible);
            }
        }

        /// <summary>
        /// Local state, not persisted: true while the font properties pane is chosen, false for set
        /// properties; it starts as true.
        /// </summary>
        private bool propertiesVisibility = true;

        public bool PropertiesVisibility
        {
            get
            {
                return propertiesVisibility;
            }

            set
            {
                propertiesVisibility = value;
                OnPropertyChanged(() => PropertiesVisibility);
            }
        }

        /// <summary>
        /// Static logger named after the declaring type, found by reflection so the name follows
        /// the class.
        /// </summary>
        protected static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static bool BooleanTrue = true;
        public static bool BooleanFalse = false;

        /// <summary>
        /// Dependencies arrive by constructor injection through Unity; the second parameter is the
        /// settings service.
        /// </summary>
        public RibbonViewModel(IUnityContainer container, IEventAggregator eventAggregator, IRegionManager regionManager,
            ISettingsService service, IFontUsageService usageService, IFontService fontService)
        {
            this.container = container;
            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            settingsService = service;
            this.usageService = usageService;
            this.fontService = fontService;
            // Copies user, registration and server into the usage service once; later changes on
            // the settings service are not copied again here.
            this.usageService.User = service.User;
            this.usageService.Registration = service.SoftwareRegistration;
            this.usageService.Server = service.Server;

            // All commands are built without a can-execute delegate, so each stays enabled and the
            // handler itself checks permissions where needed.
            ActivateCommand = new DelegateCommand(OnActivate);
            DeactivateCommand = new DelegateCommand(OnDeactivate);
            ImportCommand = new DelegateCommand(OnImport);
            ExportFontsCommand = new DelegateCommand(OnExportFonts);
            NewSetCommand = new DelegateCommand(OnNewSet);
            NewSubsetCommand = new DelegateCommand(OnNewSubset);
            NewSmartSetCommand = new DelegateCommand(OnNewSmartSet);
            NewSetFromSelectionCommand = new DelegateCommand(OnNewSetFromSelection);
            DeleteSetCommand = new DelegateCommand(OnDeleteSet);
            SearchCommand = new DelegateCommand(OnSearch);
            SelectAllFontsCommand = new DelegateCommand<bool?>(OnSelectAllFonts);
            CutCommand = new DelegateCommand(OnCut);
            CopyCommand = new DelegateCommand(OnCopy);
            PasteCommand = new DelegateCommand(OnPaste);
            PageSetupCommand = new DelegateCommand(OnPageSetup);
            PrintCommand = new DelegateCommand(OnPrint);
            RegisterCommand = new DelegateCommand(OnRegister);
            HelpCommand = new DelegateCommand(OnHelp);
            AboutCommand = new DelegateCommand(OnAbout);
            ContactInsiderCommand = new DelegateCommand(OnContactInsider);
            OnlineSupportCommand = new DelegateCommand(OnOnlineSupport);
            PluginsCommand = new DelegateCommand(OnPlugins);
            RenameSetCommand = new DelegateCommand(OnRenameSet);
            RemoveFromSetCommand = new DelegateCommand(OnRemoveFromSet);
            OpenContainingFolderCommand = new DelegateCommand(OnOpenContainingFolder);
            SyncCommand = new DelegateCommand(OnSync);
            ShareSetCommand = new DelegateCommand(OnShareSet);
            UnshareSetCommand = new DelegateCommand(OnUnshareSet);
            ShareFontsCommand = new DelegateCommand(OnShareFonts);
            UnshareFontsCommand = new DelegateCommand(OnUnshareFonts);
            ScanSystemFontsCommand = new DelegateCommand(OnScanSystemFonts);
            PreferencesCommand = new DelegateCommand(OnPreferences);
            TogglePropertiesVisibilityCommand = new DelegateCommand(OnTogglePropertiesVisibility);
            ToggleSetsVisibilityCommand = new DelegateCommand(OnToggleSetsVisibility);
            TogglePlayerVisibilityCommand = new DelegateCommand(OnTogglePlayerVisibility);
            SelectPaneCommand = new DelegateCommand<string>(OnSelectPane);
            ExpandAllSetsCommand = new DelegateCommand<bool?>(OnExpandSets);
            StartupOnCommand = new DelegateCommand<bool?>(OnStartupOn);
            RemoveSelectedFontsFromSetCommand = new DelegateCommand(OnRemoveSelectedFontsFromSet);
            DeleteSelectedFontsSetCommand = new DelegateCommand(OnDeleteSelectedFontsSet);
            ActivateSetCommand = new DelegateCommand(OnActivateSet);
            DeactivateSetCommand = new DelegateCommand(OnDeactivateSet);

            // The filter lets only FontProperties and SetProperties through, and the handler runs
            // on the publishing thread. The false argument makes Prism hold the subscription by
            // weak reference, so it does not keep this view model alive.
            eventAggregator.GetEvent<PropertiesPaneSelectedEvent>().Subscribe(OnPropertiesPaneSelected,
                ThreadOption.PublisherThread, false, e => e == PaneType.FontProperties || e == PaneType.SetProperties);

            // The field is already true; assigning through the property also raises a change
            // notification for the initial state.
            PropertiesVisibility = true;
        }

        /// <summary>
        /// Activate and deactivate share one ActivateEvent, and subscribers tell them apart by the
        /// bool payload.
        /// </summary>
        private void OnActivate()
        {
            eventAggregator.GetEvent<ActivateEvent>().Publish(true);
        }

        private void OnDeactivate()
        {
            eventAggregator.GetEvent<ActivateEvent>().Publish(false);
        }

        /// <summary>
        /// Set activation works the same way through ActivateSetEvent, with true to activate and
        /// false to deactivate.
        /// </summary>
        private void OnActivateSet()
        {
            eventAggregator.GetEvent<ActivateSetEvent>().Publish(true);
        }

        private void OnDeactivateSet()
        {
            eventAggregator.GetEvent<ActivateSetEvent>().Publish(false);
        }

        /// <summary>
        /// Public, unlike most handlers. Any exception thrown inside, whether from the dialog, the
        /// permission check or publishing, is logged and not rethrown.
        /// </summary>
        public void OnImport()
        {
            try
            {
                if (settingsService.SoftwareRegistration.CanImportFonts)
                {
                    // A folder picker with multiselect, opened at the desktop, so the payload is
                    // one or more folder paths rather than font files.
                    var openFileDialog = new RadOpenFolderDialog
                    {
                        Header = "Import Fonts",
                        FileName = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                        RestoreDirectory = true,
                        InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                        Multiselect = true
                    };

                    // ShowDialog returns bool?; a cancelled or closed dialog returns false or
                    // null, and nothing is published.
                    if (openFileDialog.ShowDialog() == true)
                    {
                        eventAggregator.GetEvent<ImportEvent>().Publish(openFileDialog.FileNames);
                    }
                }
                else
                {
                    RadWindow.Alert(new DialogParameters
                    {
                        DialogStartupLocation = WindowStartupLocation.CenterOwner,
                        Content = "You do not have permission to import fonts",
                        Owner = Application.Current.MainWindow
                    });
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// Export uses the same CanImportFonts flag as import. It has no try/catch, so exceptions
        /// propagate to the caller.
        /// </summary>
        private void OnExportFonts()
        {
            if (settingsService.SoftwareRegistration.CanImportFonts)
            {
                eventAggregator.GetEvent<ExportFontsEvent>().Publish();
            }
            else
            {
                RadWindow.Alert(new DialogParameters
                {
                    DialogStartupLocation = WindowStartupLocation.CenterOwner,
                    Content = "You do not have permission to export fonts",
                    Owner = Application.Current.MainWindow
                });
            }
        }

        /// <summary>
        /// NewSetEvent is shared with OnNewSmartSet; the FaSetTypes payload tells plain sets from
        /// smart sets.
        /// </summary>
        private void OnNewSet()
        {
            eventAggregator.GetEvent<NewSetEvent>().Publish(FaSetTypes.Set);
        }

        /// <summary>
        /// Subsets use their own event but carry the plain Set type.
        /// </summary>
        private void OnNewSubset()
        {
            eventAggregator.GetEvent<NewSubsetEvent>().Publish(FaSetTypes.Set);
        }

        private void OnNewSmartSet()
        {
            eventAggregator.GetEvent<NewSetEvent>().Publish(FaSetTypes.SmartSet);
        }

        private void OnNewSetFromSelection()
        {
            eventAggregator.GetEvent<NewSetFromSelectionEvent>().Publish();
        }

        private void OnDeleteSet()
        {
            eventAggregator.GetEvent<DeleteSetEvent>().Publish();
        }

        private void OnSearch()
        {
        }

        /// <summary>
        /// A null value means the toggle is indeterminate; only true or false is forwarded.
        /// </summary>
        private void OnSelectAllFonts(bool? select)
        {
            if (select != null)
            {
                eventAggregator.GetEvent<SelectAllFontsEvent>().Publish(select.Value);
            }
        }

        private void OnCut()
        {
        }

        private void OnCopy()
        {
        }

        private void OnPaste()
        {
        }

        private void OnPageSetup()
        {
        }

        private void OnPrint()
        {
            eventAggregator.GetEvent<PrintEvent>().Publish();
        }

        private void OnRenameSet()
        {
            eventAggregator.GetEvent<RenameSetEvent>().Publish();
        }

        /// <summary>
        /// Publishes the same RemoveFontsFromSetEvent as OnRemoveSelectedFontsFromSet, so both
        /// commands lead to the same action.
        /// </summary>
        private void OnRemoveFromSet()
        {
            eventAggregator.GetEvent<RemoveFontsFromSetEvent>().Publish();
        }

        private void OnOpenContainingFolder()
        {
            eventAggregator.GetEvent<OpenContainingFolderEvent>().Publish();
        }

        /// <summary>
        /// Also called from OnSync and the share handlers when registration is missing or invalid.
        /// The owner is the shell cast with 'as', so it is null when the shell is not a
        /// ContentControl. ShowDialog blocks until the window closes.
        /// </summary>
        private void OnRegister()
        {
            var register = container.Resolve<RegisterView>();
            register.Owner = container.Resolve<IShell>() as ContentControl;
            register.ShowDialog();
        }

        /// <summary>
        /// Same modal pattern as OnRegister, using the preferences view.
        /// </summary>
        private void OnPreferences()
        {
            var preference = container.Resolve<PreferencesView>();
            preference.Owner = container.Resolve<IShell>() as ContentControl;
            preference.ShowDialog();
        }

        /// <summary>
        /// Process.Start with an address string opens it through the system's default handler. This
        /// handler and the next three differ only in the page they open.
        /// </summary>
        private void OnHelp()
        {
            Process.Start("https://docs.vendor.example/home");
        }

        private void OnAbout()
        {
            Process.Start("http://www.vendor.example");
        }

        private void OnContactInsider()
        {
            Process.Start("https://www.vendor.example/ask-us");
        }

        private void OnOnlineSupport()
        {
            Process.Start("https://www.vendor.example/support");
        }

        /// <summary>
        /// Copies plug-in files bundled in the Plugins folder under the application base directory
        /// into fixed program-files plug-in folders of other applications, overwriting existing
        /// files. Each target is handled only when its destination folder exists. The whole
        /// sequence shares one try, so the first failing copy, for example one without write
        /// access, skips the rest and is only logged.
        /// </summary>
        private void OnPlugins()
        {
            try
            {
                var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins");
                if (Directory.Exists(dir))
                {
                    // The source subfolder name matches the target application's folder name; the
                    // same variables are reused for the next target.
                    var src = Path.Combine(dir, "Adobe InDesign CC 2018");
                    var dest = @"C:\Program Files\Adobe\Adobe InDesign CC 2018\Plug-Ins";

                    // Only the destination is checked; if the source file is absent, File.Copy
                    // throws and the catch ends the whole method.
                    if (Directory.Exists(dest))
                    {
                        var destpln = Path.Combine(dest, "FontAgent.pln");
                        File.Copy(Path.Combine(src, "FontAgent.pln"), destpln, true);
                        FileSystemUtilities.DirectoryCopy(Path.Combine(src, "(FontAgent Resources)"),
                            Path.Combine(dest, "(FontAgent Resources)"), true);
                    }

                    src = Path.Combine(dir, "Adobe InDesign CC 2019");
                    dest = @"C:\Program Files\Adobe\Adobe InDesign CC 2019\Plug-Ins";

                    if (Directory.Exists(dest))
                    {
                        var destpln = Path.Combine(dest, "FontAgent.pln");
                        File.Copy(Path.Combine(src, "FontAgent.pln"), destpln, true);
                        FileSystemUtilities.DirectoryCopy(Path.Combine(src, "(FontAgent Resources)"),
                            Path.Combine(dest, "(FontAgent Resources)"), true);
                    }

                    // These two targets receive single plug-in files only, with no resources
                    // folder copied.
                    var illustratorFiles = Path.Combine(dir, "Illustrator InDesign CC 2018");
                    var illustratorDestination = @"C:\Program Files\Adobe\Adobe Illustrator CC 2018\Plug-Ins";
                    if (Directory.Exists(illustratorDestination))
                    {
                        File.Copy(Path.Combine(illustratorFiles, "FontAgent.aip"),
                            Path.Combine(illustratorDestination, "FontAgent.aip"), true);
                    }

                    var photoshopFiles = Path.Combine(dir, "Photoshop InDesign CC 2018");
                    var photoshopDestination = @"C:\Program Files\Adobe\Adobe Photoshop CC 2018\Plug-Ins";
                    if (Directory.Exists(photoshopDestination))
                    {
                        File.Copy(Path.Combine(photoshopFiles, "FontAgent.8li"),
                            Path.Combine(photoshopDestination, "FontAgent.8li"), true);

                        File.Copy(Path.Combine(photoshopFiles, "FontAgentHelper.8li"),
                            Path.Combine(photoshopDestination, "FontAgentHelper.8li"), true);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// The shell is resolved from the container on each call, and these three toggles are
        /// delegated to it.
        /// </summary>
        private void OnTogglePropertiesVisibility()
        {
            container.Resolve<IShell>().TogglePropertiesVisibility();
        }

        private void OnToggleSetsVisibility()
        {
            container.Resolve<IShell>().ToggleSetsVisibility();
        }

        private void OnTogglePlayerVisibility()
        {
            container.Resolve<IShell>().TogglePlayerVisibility();
        }

        private void OnScanSystemFonts()
        {
            eventAggregator.GetEvent<ScanSystemFontsEvent>().Publish();
        }

        /// <summary>
        /// async void, so exceptions not caught inside cannot reach the caller. Order: sharing
        /// permission, then registration, then the sync itself; the usage service is stopped only
        /// on the sync path and restarted in finally.
        /// </summary>
        protected async void OnSync()
        {
            // Holding Ctrl when the command fires asks for a full sync instead of an incremental
            // one.
            var fullSync = Keyboard.Modifiers == ModifierKeys.Control;

            if (!settingsService.AllowSharing)
            {
                RadWindow.Alert(new DialogParameters
                    {
                        DialogStartupLocation = WindowStartupLocation.CenterOwner,
                        Content = "You do not have permission to share sets and fonts.",
                        Owner = Application.Current.MainWindow
                    });
                return;
            }

            // With no registration at all, the register dialog opens instead and no sync runs.
            if (settingsService.SoftwareRegistration == null)
            {
                OnRegister();
            }
            else
            {
                // Stopped for the whole sync; the finally block restarts it whether the sync
                // succeeds or fails.
                usageService.Stop();

                EldalorProgressBar.Instance.BusyContent = Properties.Resources.SynchronizationStarted;
                EldalorProgressBar.Instance.IsBusy = true;
                EldalorProgressBar.Instance.IsIndeterminate = true;

                // Yields to the dispatcher for half a second after the busy indicator is set, so
                // the UI can update before sync work starts.
                await Task.Delay(500);

                try
                {
                    var s = settingsService.Server;
                    // A new Sharing instance is built for each sync; the added, updated and
                    // removed lists read below come from this sync only.
                    var sharing = new Sharing(s, settingsService, fontService);

                    await sharing.SyncWithServer(settingsService.User, settingsService.Password, fullSync);

                    // The tuple order is added, updated, removed, and subscribers must read the
                    // items in that order.
                    eventAggregator.GetEvent<SharedSetsChangedEvent>().Publish(new Tuple<List<FaFontSet>, List<FaFontSet>, List<FaFontSet>>(
                        sharing.AddedSharedSets, sharing.UpdatedSharedSets, sharing.RemovedSharedSets));

                    // Shared fonts are applied to the font service in the order add, update,
                    // remove, after sets have been announced.
                    fontService.AddFonts(sharing.AddedSharedFonts);
                    fontService.UpdateFonts(sharing.UpdatedSharedFonts);
                    fontService.RemoveFonts(sharing.RemovedSharedFonts);

                    // Stored as text with DateTime.Now.ToString(), so the format follows the
                    // current culture and local time.
                    settingsService.LastSynchronization = DateTime.Now.ToString();

                    // Switches the sets view to shared sets so the sync result is visible.
                    eventAggregator.GetEvent<SelectSetTypeEvent>().Publish(SetType.Shared);

                    // The busy indicator is cleared before the completion alert opens; the catch
                    // path clears it the same way before showing the error.
                    EldalorProgressBar.Instance.IsBusy = false;

                    RadWindow.Alert(new DialogParameters
                    {
                        Header = Properties.Resources.FontAgentHeader,
                        DialogStartupLocation = WindowStartupLocation.CenterOwner,
                        Content = Properties.Resources.SynchronizationComplete,
                        Owner = Application.Current.MainWindow
                    });
                }
                catch (Exception e)
                {
                    logger.Error(e);

                    EldalorProgressBar.Instance.IsBusy = false;

                    // The exception message is shown to the user as is, after it has been logged.
                    RadWindow.Alert(new DialogParameters
                    {
                        Header = Properties.Resources.FontAgentHeader,
                        DialogStartupLocation = WindowStartupLocation.CenterOwner,
                        Content = e.Message,
                        Owner = Application.Current.MainWindow
                    });
                }
                finally
                {
                    usageService.Start();
                }
            }
        }

        /// <summary>
        /// Checks CanUploadFonts and shows a denial alert as a side effect when it is false;
        /// callers must not show their own message.
        /// </summary>
        private bool IsSharingAllowed()
        {
            if (!settingsService.SoftwareRegistration.CanUploadFonts)
            {
                RadWindow.Alert(new DialogParameters
                {
                    DialogStartupLocation = WindowStartupLocation.CenterOwner,
                    Content = "You do not have permission to share fonts.",
                    Owner = Application.Current.MainWindow
                });

                return false;
            }

            return true;
        }

        /// <summary>
        /// All four share and unshare handlers check upload permission first, then registration
        /// validity. An invalid registration opens the register dialog and publishes nothing.
        /// </summary>
        private void OnShareSet()
        {
            if (IsSharingAllowed())
            {
                if (!settingsService.SoftwareRegistration.IsValid)
                {
                    OnRegister();
                    return;
                }

                // ShareEvent carries true to share and false to unshare; fonts use ShareFontsEvent
                // the same way.
                eventAggregator.GetEvent<ShareEvent>().Publish(true);
            }
        }

        private void OnUnshareSet()
        {
            if (IsSharingAllowed())
            {
                if (!settingsService.SoftwareRegistration.IsValid)
                {
                    OnRegister();
                    return;
                }

                eventAggregator.GetEvent<ShareEvent>().Publish(false);
            }
        }

        private void OnShareFonts()
        {
            if (IsSharingAllowed())
            {
                if (!settingsService.SoftwareRegistration.IsValid)
                {
                    OnRegister();
                    return;
                }

                eventAggregator.GetEvent<ShareFontsEvent>().Publish(true);
            }
        }

        private void OnUnshareFonts()
        {
            if (IsSharingAllowed())
            {
                if (!settingsService.SoftwareRegistration.IsValid)
                {
                    OnRegister();
                    return;
                }

                eventAggregator.GetEvent<ShareFontsEvent>().Publish(false);
            }
        }

        /// <summary>
        /// Maps the string command parameter to a PaneType. Matching is exact and case-sensitive; a
        /// null or unknown string matches no case and does nothing.
        /// </summary>
        private void OnSelectPane(string pane)
        {
            switch (pane)
            {
                case "list":
                    eventAggregator.GetEvent<SelectPaneEvent>().Publish(PaneType.List);
                    break;
                case "table":
                    eventAggregator.GetEvent<SelectPaneEvent>().Publish(PaneType.Table);
                    break;
                case "tile":
                    eventAggregator.GetEvent<SelectPaneEvent>().Publish(PaneType.Tile);
                    break;
                case "player":
                    eventAggregator.GetEvent<SelectPaneEvent>().Publish(PaneType.Player);
                    break;
                case "compare":
                    eventAggregator.GetEvent<SelectPaneEvent>().Publish(PaneType.Compare);
                    break;
                case "glyphs":
                    eventAggregator.GetEvent<SelectPaneEvent>().Publish(PaneType.Glyphs);
                    break;
                case "font properties":
                    // Local visibility is set before publishing, so it is already updated when
                    // subscribers run; OnPropertiesPaneSelected later sets the same value again if
                    // that event is also raised.
                    PropertiesVisibility = true;
                    eventAggregator.GetEvent<SelectPaneEvent>().Publish(PaneType.FontProperties);
                    break;
                case "set properties":
                    PropertiesVisibility = false;
                    eventAggregator.GetEvent<SelectPaneEvent>().Publish(PaneType.SetProperties);
                    break;
            }
        }

        /// <summary>
        /// A null, indeterminate value is ignored; otherwise the bool asks subscribers to expand
        /// (true) or collapse (false) all sets.
        /// </summary>
        private void OnExpandSets(bool? expand)
        {
            if (expand != null)
            {
                eventAggregator.GetEvent<ExpandSetsEvent>().Publish(expand.Value);
            }
        }

        /// <summary>
        /// Same null guard; the bool payload is forwarded unchanged as StartupSetOnEvent.
        /// </summary>
        private void OnStartupOn(bool? on)
        {
            if (on != null)
            {
                eventAggregator.GetEvent<StartupSetOnEvent>().Publish(on.Value);
            }
        }

        private void OnRemoveSelectedFontsFromSet()
        {
            eventAggregator.GetEvent<RemoveFontsFromSetEvent>().Publish();
        }

        /// <summary>
        /// Despite its name, this publishes DeleteFontsEvent, the same message any delete-fonts
        /// subscriber receives.
        /// </summary>
        private void OnDeleteSelectedFontsSet()
        {
            eventAggregator.GetEvent<DeleteFontsEvent>().Publish();
        }

        /// <summary>
        /// The subscription filter sends only the two properties pane types here, so FontProperties
        /// gives true and SetProperties gives false, matching OnSelectPane.
        /// </summary>
        private void OnPropertiesPaneSelected(PaneType type)
        {
            PropertiesVisibility = type == PaneType.FontProperties;
        }
    }
}
