/*
 * Attaches a faulted-only continuation that marks a task's exception as observed and, when asked,
 * logs each flattened inner exception as a warning.
 */
using System;
using System.Threading.Tasks;

using LanriLio.Util;

internal static class TaskExtensions2
{
    private static readonly Logger Log = Logger.GetInstance(ResourceStrings.Lookup(15230), ResourceStrings.Lookup(7670));

    public static void ObserveExceptions(this Task task, bool logExceptions = true)
    {
        task.ContinueWith(t => OnFaulted(t, logExceptions), TaskContinuationOptions.OnlyOnFaulted);
    }

    private static void OnFaulted(Task task, bool logExceptions)
    {
        // Reading Exception before the logExceptions check is what marks the fault observed, even
        // when nothing is logged.
        AggregateException exception = task.Exception;
        if (!logExceptions)
        {
            return;
        }

        AggregateException flattened = exception.Flatten();
        if (flattened.InnerExceptions != null)
        {
            foreach (Exception inner in flattened.InnerExceptions)
            {
                Log.Warning(inner);
            }
        }
        else
        {
            Log.Warning(string.Format(ResourceStrings.Lookup(15508), flattened));
        }
    }
}
