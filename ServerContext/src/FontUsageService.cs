/*
 * Sends the locally stored font usage rows to the server on a timer and deletes them only after
 * the server accepts them. Server, User and Registration must be set before a report runs, and a
 * missing or invalid registration turns each report into a no-op. Report wraps UpdateFontUsage so
 * that a failure on the timer thread is logged and the next tick tries again with the rows still
 * stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Eldalor.Orm;
using Eldalor.Properties;
using log4net;
using ServerContext.ServerObjects;

namespace ServerContext
{
    /// <summary>
    /// Reports the stored font usage rows to the server once an hour while started, and deletes
    /// the rows the server has accepted.
    /// </summary>
    public class FontUsageService : IFontUsageService
    {
        protected static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly TimeSpan ReportInterval = TimeSpan.FromHours(1);
        private Timer timer;

        public string Server { get; set; }
        public string User { get; set; }
        public SoftwareRegistration Registration { get; set; }

        /// <summary>
        /// Reports at once, then every interval until stopped.
        /// </summary>
        public void Start()
        {
            // Stopping first means that calling Start twice leaves a single timer.
            Stop();
            // A due time of zero fires the first report right away on a thread-pool thread.
            timer = new Timer(async state => await Report(), null, TimeSpan.Zero, ReportInterval);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        public async Task UpdateFontUsage()
        {
            if (Registration == null || !Registration.IsValid)
            {
                return;
            }

            List<FaFontUsage> usages;
            using (var db = new EldalorEntityFactory().GetEntities())
            {
                // The rows are read without tracking and the context is closed before the upload,
                // so no database connection stays open while waiting on the server.
                usages = db.Set<FaFontUsage>().AsNoTracking().ToList();
            }

            if (!usages.Any())
            {
                return;
            }

            var context = ServerDataContext.GetInstance(Server);
            var accepted = await context.UpdateFontUsage(User, usages.Select(u => new FAFontUsage(u)).ToList());
            if (accepted)
            {
                // Only the rows that were sent are passed for deletion, so rows written during the
                // upload remain for the next report.
                new SqliteUtilities { ConnectionString = "Data Source=" + EldalorEntityFactory.DatabasePath }.DeleteFontUsage(usages);
            }
        }

        private async Task Report()
        {
            try
            {
                await UpdateFontUsage();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
    }
}
