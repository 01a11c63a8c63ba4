// Stand-in for Microsoft.AppCenter.Crashes (App Center is not served here): a tracked error is
// written to the app's log (Serilog's static Log.Logger, which the app's LogService sets up).
using System;
using System.Threading;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception)
        {
            // The app's log lines carry these properties (LogService's output template).
            Serilog.Log.Logger
                .ForContext("ClassName", nameof(Crashes))
                .ForContext("MemberName", nameof(TrackError))
                .ForContext("ThreadID", Thread.CurrentThread.ManagedThreadId)
                .Error(exception, "Tracked error {Error}",
                    exception.GetType().Name + ":" + exception.Message + Environment.NewLine + exception.StackTrace);
        }
    }
}
