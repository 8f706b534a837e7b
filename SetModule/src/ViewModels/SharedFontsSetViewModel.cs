/*
 * Shows the one shared font set and, when the synchronize setting is on, runs a timed server
 * synchronization. The constructor loads the set and may call AutoSyncStart. AutoSyncStart works
 * out the wait until the next due time from the stored last synchronization, frequency and
 * interval, then starts Run on a worker task. Run repeats on the interval, each round publishing
 * SyncWithServerEvent directly or first asking the user on the UI thread.
 */
using Eldalor.Core;
using Eldalor.Core.Events;
using Eldalor.Orm;
using static Eldalor.Orm.EntityEnums;
using Unity;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telerik.Windows.Controls;

namespace SetModule.ViewModels
{
    public class SharedFontsSetViewModel : SetListViewModelBase
    {
        #region Constructor
        private CancellationTokenSource tokenSource;
        protected override SetType SetType => SetType.SharedFontsSet;
        public SharedFontsSetViewModel(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator, Eldalor.Properties.ISettingsService settingsService, IFontImporterService importService, IFontService fontService)
            : base(container, regionManager, eventAggregator, settingsService, importService, fontService)
        {
            using (var context = new EldalorEntityFactory().GetEntities())
            {
                // Single throws unless exactly one set row has the shared type; AsNoTracking
                // leaves the entity detached from the disposed context.
                var sharedFontSet = context.FaFontSets.AsNoTracking().Single(s => s.SetType == (int)SetType.SharedFontsSet);
                Sets = new System.Collections.ObjectModel.ObservableCollection<FaFontSet>(new List<FaFontSet> { sharedFontSet });
            }
            if (settingsService.Synchronize)
            {
                AutoSyncStart();
            }
        }
        #endregion

        #region Protected methods

        protected override void OnSharingCompleted(Tuple<bool, object> sharing)
        {
            base.OnSharingCompleted(sharing);
            // The constructor fills Sets with the one shared set, so First is that set.
            Sets.First().RefreshCount();
        }
        #endregion

        #region Public methods
        public void AutoSyncStart()
        {
            // Only the newest source is kept, so calling this again without AutoSyncStop leaves
            // the earlier loop on a token AutoSyncStop can no longer reach.
            tokenSource = new CancellationTokenSource();

            if (string.IsNullOrEmpty(settingsService.LastSynchronization))
            {
                // An empty value is seeded with now, so a first start waits a full span.
                settingsService.LastSynchronization = DateTime.Now.ToString();
            }

            if (settingsService.Frequency < 1)
            {
                settingsService.Frequency = 1;
            }

            // "days" in any case gives Frequency × 24 hours, and any other value gives Frequency
            // hours; e.g. Frequency 2 with "Days" is 48 hours.
            TimeSpan syncSpan = settingsService.Interval.ToLower() == "days" ?
                new TimeSpan(settingsService.Frequency * 24, 0, 0) :
                new TimeSpan(settingsService.Frequency, 0, 0);

            var next = DateTime.Parse(settingsService.LastSynchronization).Add(syncSpan);
            var syncNextSpan = next - DateTime.Now;
            // This start's own token, so a later start does not hand its token to this loop.
            var token = tokenSource.Token;

            Task.Run(async () => 
            {
                // The wait is clamped between 120000 ms and int.MaxValue ms, the longest
                // Task.Delay accepts; e.g. an overdue sync waits two minutes, and one due in 5
                // hours waits 18,000,000 ms.
                await Task.Delay(TimeSpan.FromMilliseconds(Math.Min(Math.Max(syncNextSpan.TotalMilliseconds, 120000), int.MaxValue)), token);
                await Run(syncSpan, token); 
            });
        }

        /// <summary>
        /// Cancelling ends the initial wait before Run starts, or breaks the loop in Run at its
        /// next delay.
        /// </summary>
        public void AutoSyncStop()
        {            
            if (tokenSource != null)
            {
                tokenSource.Cancel();
            }
        }

        public async Task Run(TimeSpan interval, CancellationToken cancellationToken)
        {
            // True while a question is open, so an unanswered one is not asked again.
            var asking = false;
            while (true)
            {
                try
                {
                    // Invoke runs the block synchronously on the UI thread, where the dialog is
                    // built and its Closed callback runs, so asking is only touched on that
                    // thread.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        // With warnings on and a question still open, this round does nothing.
                        if (settingsService.ShowWarning && !asking)
                        {
                            asking = true;
                            DialogParameters parameter = new DialogParameters
                            {
                                Header = Properties.Resources.FontAgentHeader,
                                Content = "Do you want to continue with scheduled synchronization?",
                                Closed = (se, eo) =>
                                {
                                    asking = false;
                                    // No result counts as declining, and declining records now as
                                    // the last synchronization instead of syncing.
                                    if (eo.DialogResult ?? false)
                                    {
                                        eventAggregator.GetEvent<SyncWithServerEvent>().Publish();
                                    }
                                    else
                                    {
                                        settingsService.LastSynchronization = DateTime.Now.ToString();
                                    }
                                },
                                Owner = System.Windows.Application.Current.MainWindow,
                                DialogStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
                            };
                            RadWindow.Confirm(parameter);
                        }
                        else if (!settingsService.ShowWarning)
                        {
                            eventAggregator.GetEvent<SyncWithServerEvent>().Publish();
                        }                        
                    });
                    // The first round runs straight after the initial wait; cancelling here throws
                    // OperationCanceledException and ends the loop.
                    await Task.Delay(interval, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }
        #endregion
    }
}
