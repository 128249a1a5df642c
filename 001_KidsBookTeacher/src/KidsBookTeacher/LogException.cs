using System;
using System.Threading.Tasks;

namespace KidsBookTeacher
{
    public static class LogException
    {
        public static void LogExceptions(this Task task)
        {
            // Runs only when the task faults. Reading t.Exception marks the fault as observed, so
            // it is not reported as unobserved; each exception is written to the debug output.
            task.ContinueWith(
                t =>
                {
                    foreach (var exception in t.Exception.Flatten().InnerExceptions)
                    {
                        System.Diagnostics.Debug.WriteLine(exception);
                    }
                },
                TaskContinuationOptions.OnlyOnFaulted);
        }

    }
}
