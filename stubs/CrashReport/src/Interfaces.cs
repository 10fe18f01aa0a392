// Stand-in of the vendor's linnCrashReport library: the interfaces 005 and 018 call.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace linnCrashReport.Interfaces
{
    public interface ICrashReport
    {
        Func<IDictionary<string, string>> AdditionalLogs { get; set; }
        void AddSentryService();
        void ReportException(Exception aException);
        Task<string> TryGetLastCrashReportData();
    }

    // Where the app keeps what the crash reporter must remember between runs.
    public interface IPersistence
    {
        DateTime LastCrashDateTime { get; set; }
    }
}
