// Stand-in of the vendor's linnCrashReport library: writes each crash report to the app's storage, records its time
// through IPersistence, hands the exception with the report to Sentry once AddSentryService was called, and gives
// the last report back.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using CyreTro.Xen;
using linnCrashReport.Interfaces;
using meldaTo;
using Sentry;

namespace linnCrashReport
{
    public class CrashReport : ICrashReport
    {
        private const string kFileName = "LastCrashReport.json";
        private readonly Dictionary<string, string> iDetails;
        private readonly IPersistence iPersistence;
        private readonly ILog iLog;
        private readonly Func<string> iLogText;
        private readonly IFileSystem iFileSystem;
        private bool iSentry;

        public CrashReport(string aInstallId, string aEmail, string aName, string aProduct, string aVersion, IPersistence aPersistence,
            ILog aLog, Func<string> aLogText, EReleaseQuality aQuality, INetworkInfo aNetworkInfo, ISystemExtendedInfo aSystemInfo,
            IFileSystem aFileSystem, IExceptionFormatter aExceptionFormatter, ICryptographyUtilities aCryptographyUtilities, IFrameworkRuntime aFrameworkRuntime)
        {
            iDetails = new Dictionary<string, string>
            {
                { "InstallId", aInstallId }, { "Email", aEmail }, { "Name", aName },
                { "Product", aProduct }, { "Version", aVersion }, { "Quality", aQuality.ToString() }
            };
            iPersistence = aPersistence;
            iLog = aLog;
            iLogText = aLogText;
            iFileSystem = aFileSystem;
        }

        public Func<IDictionary<string, string>> AdditionalLogs { get; set; }

        public void AddSentryService()
        {
            iSentry = true;
        }

        public void ReportException(Exception aException)
        {
            var time = DateTime.UtcNow;
            var report = JsonSerializer.Serialize(new Dictionary<string, object>
            {
                { "Details", iDetails }, { "Time", time }, { "Exception", aException.ToString() },
                { "Log", iLogText?.Invoke() }, { "AdditionalLogs", AdditionalLogs?.Invoke() }
            });
            // Written before returning: the process may be about to end.
            Task.Run(async () =>
            {
                var folder = await iFileSystem.CreateLocalApplicationStorage();
                var file = await folder.CreateFileAsync(kFileName, EFileSystemCollisionOption.ReplaceExisting);
                await file.WriteAllTextAsync(report);
            }).Wait();
            iPersistence.LastCrashDateTime = time;
            iLog.Write("Crash report written for " + aException.GetType().Name);
            if (iSentry)
            {
                SentrySdk.CaptureException(aException, scope => scope.AddAttachment(Encoding.UTF8.GetBytes(report), kFileName));
            }
        }

        public async Task<string> TryGetLastCrashReportData()
        {
            if (iPersistence.LastCrashDateTime == DateTime.MinValue)
            {
                return null;
            }
            var folder = await iFileSystem.CreateLocalApplicationStorage();
            var file = await folder.CreateFileAsync(kFileName, EFileSystemCollisionOption.OpenIfExists);
            var report = await file.ReadAllTextAsync();
            return report.Length == 0 ? null : report;
        }
    }
}
