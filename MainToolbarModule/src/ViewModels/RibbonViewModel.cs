/*
 * Turns ribbon clicks into Prism event-aggregator messages for other modules, or into direct
 * actions such as opening dialogs, launching web pages, installing plug-ins and syncing with the
 * sharing server. Each command is created once in the constructor and bound to a handler. Most
 * handlers only publish an event, some after a registration permission check that shows an alert
 * instead. The pane-visibility properties read and write straight through to the settings service,
 * so any other reader of that service sees the same values. The sync path stops usage logging,
 * runs a Sharing sync, pushes the added, updated and removed sets and fonts onward, and restarts
 * logging in a finally block, while server-change and sync events from elsewhere feed back into
 * the same handlers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using Eldalor.Core;
using static Eldalor.Core.Enums;
using Eldalor.Core.Events;
using Eldalor.Properties;
using Eldalor.Orm;
using static Eldalor.Orm.EntityEnums;
using ServerContext;
using System.Threading.Tasks;
using System.Windows.Controls;
using Unity;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Telerik.Windows.Controls;
using System.Reflection;
using log4net;
using System.Windows.Input;
using Authentication;
using Eldalor.Core.Plugins;
using Eldalor.UI;
using MainToolbarModule.Views;

namespace MainToolbarModule.ViewModels
{
    /// <summary>
    /// The viewmodel for telerik's ribbon view
    /// </summary>
    public class RibbonViewModel : ViewModelBase
    {
        /// <summary>
        /// ActivateCommand publishes ActivateEvent with true and DeactivateCommand publishes the
        /// same event with false, so one subscriber handles both directions.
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
        /// Bound to a three-state toggle; a null parameter publishes nothing.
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

        /// <summary>
        /// Expects one of the exact lowercase keys matched in OnSelectPane; any other string is
        /// ignored.
        /// </summary>
        public DelegateCommand<string> SelectPaneCommand { get; set; }

        public DelegateCommand<bool?> ExpandAllSetsCommand { get; set; }

        public DelegateCommand<bool?> StartupOnCommand { get; set; }

        public DelegateCommand RemoveSelectedFontsFromSetCommand { get; set; }

        public DelegateCommand DeleteSelectedFontsSetCommand { get; set; }

        public DelegateCommand ActivateSetCommand { get; set; }

        public DelegateCommand DeactivateSetCommand { get; set; }

        /// <summary>
        /// These three properties have no backing field and pass reads and writes to the settings
        /// service. PropertyChanged is raised only by the setter, so a change made directly on the
        /// settings service does not refresh bindings here.
        /// </summary>
        public bool PlayerVisible
        {
            get => settingsService.PlayerVisible;
            set { settingsService.PlayerVisible = value; OnPropertyChanged(() => PlayerVisible); }
        }

        public bool SetsVisible
        {
            get => settingsService.SetsVisible;
            set { settingsService.SetsVisible = value; OnPropertyChanged(() => SetsVisible); }
        }

        public bool PropertiesVisible
        {
            get => settingsService.PropertiesVisible;
            set { settingsService.PropertiesVisible = value; OnPropertyChanged(() => PropertiesVisible); }
        }

        /// <summary>
        /// Local state, unlike PropertiesVisible: true while font properties is the chosen
        /// properties pane, false for set properties. OnSelectPane and OnPropertiesPaneSelected set
        /// it.
        /// </summary>
        private bool propertiesVisibility = true;
        public bool PropertiesVisibility { get => propertiesVisibility; set { propertiesVisibility = value; OnPropertyChanged(() => PropertiesVisibility); } }

        public static bool BooleanTrue = true;
        public static bool BooleanFalse = false;

        protected readonly IUnityContainer container;
        protected readonly IEventAggregator eventAggregator;
        protected readonly IRegionManager regionManager;
        protected readonly ISettingsService settingsService;
        protected readonly IFontUsageService usageService;
        protected readonly IFontService fontService;
        protected readonly IOidcService oidcService;
        /// <summary>
        /// One logger shared by every instance, named after the declaring type found through
        /// reflection when the static field is initialised.
        /// </summary>
        protected static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public RibbonViewModel(IUnityContainer container,
            IEventAggregator eventAggregator,
            IRegionManager regionManager,
            ISettingsService service,
            IFontUsageService usageService,
            IFontService fontService,
            IOidcService oidcService)
        {
            this.container = container;
            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            this.settingsService = service;
            this.usageService = usageService;
            this.fontService = fontService;
            this.oidcService = oidcService;

            // set information required for usage logging
            this.usageService.User = service.User;
            // These are copied once, at construction; OnServerChanged repeats the same three
            // assignments later so logging follows a new sign-in.
            this.usageService.Registration = service.SoftwareRegistration;
            this.usageService.Server = service.Server;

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

            // Delivered on the UI thread because the handler sets a bound property. The filter
            // drops every pane type except the two properties panes, so OnPropertiesPaneSelected
            // only ever receives FontProperties or SetProperties.
            eventAggregator.GetEvent<PropertiesPaneSelectedEvent>().Subscribe(
                OnPropertiesPaneSelected,
                ThreadOption.UIThread, false,
                e => e == PaneType.FontProperties || e == PaneType.SetProperties);
            // The schedule in the shared fonts set asks for the same sync as the Sync button, and
            // a new sign-in hands usage logging the new server and registration.
            eventAggregator.GetEvent<SyncWithServerEvent>().Subscribe(OnSync);
            // The payload carries only the server; OnServerChanged reads the user and registration
            // from the settings service.
            eventAggregator.GetEvent<ServerChangedEvent>().Subscribe(OnServerChanged);

            // The field already starts true, but assigning through the property raises
            // PropertyChanged once at construction.
            PropertiesVisibility = true;
        }

        private void OnActivate()
        {
            eventAggregator.GetEvent<ActivateEvent>().Publish(true);
        }

        private void OnDeactivate()
        {
            eventAggregator.GetEvent<ActivateEvent>().Publish(false);
        }

        private void OnActivateSet()
        {
            eventAggregator.GetEvent<ActivateSetEvent>().Publish(true);
        }

        private void OnDeactivateSet()
        {
            eventAggregator.GetEvent<ActivateSetEvent>().Publish(false);
        }

        /// <summary>
        /// Checks CanImportFonts before any dialog appears. On OK the selected folder paths become
        /// the ImportEvent payload. Any exception is logged and swallowed with no alert to the
        /// user.
        /// </summary>
        public void OnImport()
        {
            try
            {
                if (settingsService.SoftwareRegistration.CanImportFonts)
                {
                    // A multi-select folder picker that starts on the desktop, with both FileName
                    // and InitialDirectory set to the desktop path.
                    var openfile = new RadOpenFolderDialog
                    {
                        Header = "Import Fonts",
                        FileName = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                        RestoreDirectory = true,
                        InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                        Multiselect = true
                    };
                    
                    // ShowDialog returns bool?, so comparing with true treats a cancel (false) and
                    // a null result alike: nothing is published.
                    if (openfile.ShowDialog() == true)
                        eventAggregator.GetEvent<ImportEvent>().Publish(openfile.FileNames);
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
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Unlike OnImport this has no try/catch, so an exception here reaches whatever invoked the
        /// command.
        /// </summary>
        private void OnExportFonts()
        {
            if (settingsService.SoftwareRegistration.CanExportFonts)
                eventAggregator.GetEvent<ExportFontsEvent>().Publish();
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
        /// NewSetEvent carries the set type as a uint. NewSetCommand and NewSmartSetCommand share
        /// this event and differ only in payload (MyFontSet versus SmartSet), while a subset uses
        /// its own NewSubsetEvent.
        /// </summary>
        private void OnNewSet()
        {
            eventAggregator.GetEvent<NewSetEvent>().Publish((uint)SetType.MyFontSet);
        }

        private void OnNewSubset()
        {
            eventAggregator.GetEvent<NewSubsetEvent>().Publish((uint)SetType.MyFontSet);
        }

        private void OnNewSmartSet()
        {
            eventAggregator.GetEvent<NewSetEvent>().Publish((uint)SetType.SmartSet);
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
        /// A null from the toggle publishes nothing; true and false are forwarded as they are.
        /// </summary>
        private void OnSelectAllFonts(bool? select)
        {
            if (select.HasValue)
                eventAggregator.GetEvent<SelectAllFontsEvent>().Publish(select.Value);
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
        /// RemoveFromSetCommand and RemoveSelectedFontsFromSetCommand both publish
        /// RemoveFontsFromSetEvent with no payload, so subscribers cannot tell them apart.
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
        /// Owner is set to the shell only when the shell resolves as a ContentControl, because the
        /// as-cast yields null otherwise. ShowDialog blocks, so OnSync and the share handlers that
        /// call this return only after the window closes.
        /// </summary>
        private void OnRegister()
        {
            var registerView = container.Resolve<RegisterView>();
            registerView.Owner = container.Resolve<IShell>() as ContentControl;
            registerView.ShowDialog();
        }

        private void OnPreferences()
        {
            var preferencesView = container.Resolve<PreferencesView>();
            preferencesView.Owner = container.Resolve<IShell>() as ContentControl;
            preferencesView.ShowDialog();
        }

        /// <summary>
        /// Each of these four handlers passes a fixed web address to Process.Start and does nothing
        /// else.
        /// </summary>
        private void OnHelp()
        {
            Process.Start("https://www.vendor.example/links/win/v10/docs");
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
        /// The handler is async void and can be re-entered while it awaits, so this flag makes a
        /// second click during an install return at once. The finally block clears it on every
        /// path, including the early returns.
        /// </summary>
        private bool installingPlugins;
        private async void OnPlugins()
        {
            if (installingPlugins)
                return;

            installingPlugins = true;
            try
            {
                // When Load finds no plug-ins, a message is shown and the method returns without
                // trying an install; the finally block still clears the flag.
                if (PluginInstaller.Load().Count == 0)
                {
                    ShowPluginOutcome("This build of FontAgent does not include any plug-ins.");
                    return;
                }

                // RunElevated runs on a thread-pool thread to keep the UI responsive. The await
                // resumes on the UI thread, so the alert and the flag reset happen there. A null
                // outcome ends silently with no message.
                var outcome = await Task.Run(() => PluginInstaller.RunElevated(true));
                if (outcome == null)
                    return;
                ShowPluginOutcome(PluginInstaller.Describe(outcome));
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                ShowPluginOutcome("The plug-ins could not be installed: " + ex.Message);
            }
            finally
            {
                installingPlugins = false;
            }
        }

        /// <summary>
        /// Shared alert helper, centred over the main window; it is static because it uses no
        /// instance state.
        /// </summary>
        private static void ShowPluginOutcome(string message)
        {
            RadWindow.Alert(new DialogParameters
            {
                DialogStartupLocation = WindowStartupLocation.CenterOwner,
                Content = message,
                Owner = Application.Current.MainWindow
            });
        }

        /// <summary>
        /// The shell is resolved from the container on every click, and the toggle is done by the
        /// shell rather than through the PropertiesVisible property.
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
        /// Runs for both the ribbon SyncCommand and SyncWithServerEvent. Holding Ctrl alone
        /// requests a full sync. The key state is read before any await, but for an event-driven
        /// sync it still reflects whatever keys happen to be down at that moment.
        /// </summary>
        protected async void OnSync()
        {
            var fullSync = Keyboard.Modifiers == ModifierKeys.Control;

            // Checks run in order: the sharing permission first, then registration validity. With
            // an invalid registration the register dialog opens and the method returns without
            // syncing, even after that dialog closes.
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

            if (!settingsService.SoftwareRegistration.IsValid)
            {
                OnRegister();
                return;
            }

            // Both early returns happen before this line, so Stop is always paired with the Start
            // in the finally block, whether the sync succeeds or throws.
            usageService.Stop();
            EldalorProgressBar.Instance.BusyContent = Properties.Resources.SynchronizationStarted;
            EldalorProgressBar.Instance.IsBusy = true;
            EldalorProgressBar.Instance.IsIndeterminate = true;

            // Yields to the dispatcher for 500 ms so the busy overlay can appear before the sync
            // work begins.
            await Task.Delay(500);

            try
            {
                // A new Sharing object is created for each sync; its result lists are read only
                // after SyncWithServer completes.
                var sh = new Sharing(settingsService.Server, settingsService, fontService);
                await sh.SyncWithServer(settingsService.User, settingsService.Password, fullSync);
                // Sets go out as one tuple in the order added, updated, removed. Fonts are then
                // applied to the font service in the same add, update, remove order.
                eventAggregator.GetEvent<SharedSetsChangedEvent>().Publish(new Tuple<List<FaFontSet>, List<FaFontSet>, List<FaFontSet>>(sh.AddedSharedSets, sh.UpdatedSharedSets, sh.RemovedSharedSets));
                fontService.AddFonts(sh.AddedSharedFonts);
                fontService.UpdateFonts(sh.UpdatedSharedFonts);
                fontService.RemoveFonts(sh.RemovedSharedFonts);
                // Stored as DateTime.Now.ToString(), which is local time in the current culture's
                // format, so any reader must parse it with that same culture.
                settingsService.LastSynchronization = DateTime.Now.ToString();
                // After a successful sync, the view switches to the All Fonts set.
                eventAggregator.GetEvent<SelectSetTypeEvent>().Publish(SetType.AllFontsSet);
                // The busy indicator is cleared before the alert on both the success and the error
                // path, so it does not cover the message.
                EldalorProgressBar.Instance.IsBusy = false;
                RadWindow.Alert(new DialogParameters
                {
                    Header = Properties.Resources.FontAgentHeader,
                    DialogStartupLocation = WindowStartupLocation.CenterOwner,
                    Content = Properties.Resources.SynchronizationComplete,
                    Owner = Application.Current.MainWindow
                });
            }
            catch (Exception ex)
            {
                // The raw exception message is shown to the user as the alert content.
                logger.Error(ex);
                EldalorProgressBar.Instance.IsBusy = false;
                RadWindow.Alert(new DialogParameters
                {
                    Header = Properties.Resources.FontAgentHeader,
                    DialogStartupLocation = WindowStartupLocation.CenterOwner,
                    Content = ex.Message,
                    Owner = Application.Current.MainWindow
                });
            }
            finally
            {
                usageService.Start();
            }
        }

        /// <summary>
        /// Tests only CanUploadFonts, showing an alert and returning false when it is missing. The
        /// four share handlers use it; OnSync instead checks AllowSharing.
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
        /// Order matters: upload permission first, then registration validity. An invalid
        /// registration opens the register dialog instead of publishing. ShareEvent true shares the
        /// set and false unshares it.
        /// </summary>
        private void OnShareSet()
        {
            if (IsSharingAllowed())
            {
                if (!settingsService.SoftwareRegistration.IsValid)
                    OnRegister();
                else
                    eventAggregator.GetEvent<ShareEvent>().Publish(true);
            }
        }

        private void OnUnshareSet()
        {
            if (IsSharingAllowed())
            {
                if (!settingsService.SoftwareRegistration.IsValid)
                    OnRegister();
                else
                    eventAggregator.GetEvent<ShareEvent>().Publish(false);
            }
        }

        /// <summary>
        /// Same checks as the set handlers, but publishes ShareFontsEvent, where true shares and
        /// false unshares the selected fonts.
        /// </summary>
        private void OnShareFonts()
        {
            if (IsSharingAllowed())
            {
                if (!settingsService.SoftwareRegistration.IsValid)
                    OnRegister();
                else
                    eventAggregator.GetEvent<ShareFontsEvent>().Publish(true);
            }
        }

        private void OnUnshareFonts()
        {
            if (IsSharingAllowed())
            {
                if (!settingsService.SoftwareRegistration.IsValid)
                    OnRegister();
                else
                    eventAggregator.GetEvent<ShareFontsEvent>().Publish(false);
            }
        }

        /// <summary>
        /// The match is exact and case-sensitive, and a null or unknown key matches no case, so
        /// nothing happens. For example, "font properties" sets PropertiesVisibility to true before
        /// publishing, so the bound ribbon state changes before subscribers react.
        /// </summary>
        private void OnSelectPane(string pane)
        {
            switch (pane)
            {
                case "list":
                    eventAggregator.GetEvent<SelectPaneEvent>().Publish(PaneType.FontList);
                    break;
                case "table":
                    eventAggregator.GetEvent<SelectPaneEvent>().Publish(PaneType.FontTable);
                    break;
                case "tile":
                    eventAggregator.GetEvent<SelectPaneEvent>().Publish(PaneType.FontTile);
                    break;
                case "player":
                    eventAggregator.GetEvent<SelectPaneEvent>().Publish(PaneType.FontPlayer);
                    break;
                case "compare":
                    eventAggregator.GetEvent<SelectPaneEvent>().Publish(PaneType.FontCompare);
                    break;
                case "glyphs":
                    eventAggregator.GetEvent<SelectPaneEvent>().Publish(PaneType.FontGlyph);
                    break;
                case "font properties":
                    PropertiesVisibility = true;
                    eventAggregator.GetEvent<SelectPaneEvent>().Publish(PaneType.FontProperties);
                    break;
                case "set properties":
                    PropertiesVisibility = false;
                    eventAggregator.GetEvent<SelectPaneEvent>().Publish(PaneType.SetProperties);
                    break;
            }
        }

        private void OnExpandSets(bool? expand)
        {
            if (expand.HasValue)
                eventAggregator.GetEvent<ExpandSetsEvent>().Publish(expand.Value);
        }

        /// <summary>
        /// A null from the toggle publishes nothing; otherwise the value goes out as
        /// StartupSetOnEvent.
        /// </summary>
        private void OnStartupOn(bool? on)
        {
            if (on.HasValue)
                eventAggregator.GetEvent<StartupSetOnEvent>().Publish(on.Value);
        }

        private void OnRemoveSelectedFontsFromSet()
        {
            eventAggregator.GetEvent<RemoveFontsFromSetEvent>().Publish();
        }

        /// <summary>
        /// Publishes DeleteFontsEvent with no payload; subscribers decide which fonts are selected.
        /// </summary>
        private void OnDeleteSelectedFontsSet()
        {
            eventAggregator.GetEvent<DeleteFontsEvent>().Publish();
        }

        /// <summary>
        /// The subscription filter allows only the two properties panes here, so SetProperties
        /// yields false and FontProperties yields true.
        /// </summary>
        private void OnPropertiesPaneSelected(PaneType type)
        {
            PropertiesVisibility = type == PaneType.FontProperties;
        }

        /// <summary>
        /// The server comes from the event, while the user and registration are re-read from the
        /// settings service, which should already hold the new sign-in.
        /// </summary>
        private void OnServerChanged(string server)
        {
            usageService.User = settingsService.User;
            usageService.Registration = settingsService.SoftwareRegistration;
            usageService.Server = server;
        }
    }
}
