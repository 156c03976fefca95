/*
 * Runs a blocking call on a worker thread while the calling thread keeps the activity responsive.
 * The caller polls every 100 ms, pumps messages, nudges Progress and watches for an abort request.
 * An exception from the call is captured on the worker and rethrown on the caller after the thread
 * ends, so callers can wrap Execute in an ordinary try/catch.
 */
using System;
using System.Threading;
using BelveNex.Plugins;
using BelveNex.Plugins.Runtime;

namespace BelveNex.Plugins.Amazon.Runtime
{
    public class ThreadExecution
    {
        public delegate void Function();
        public static void Execute(Function function, ActivityRuntime activityRuntime)
        {
            bool threadEnded = false;
            Exception threadException = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    function();
                }
                catch (Exception ex)
                {
                    threadException = ex;
                }
                finally
                {
                    threadEnded = true;
                }
            });

            thread.Start();
            // Progress climbs by one per pass until it reaches 80. For example, a step that set
            // Progress to 30 reaches 80 after 50 passes (about 5 s) and then holds there until the
            // call returns.
            while (!threadEnded)
            {
                Thread.Sleep(100);
                activityRuntime.PumpMessages();
                if (activityRuntime.Progress < 80)
                {
                    activityRuntime.Progress++;
                }
                // On abort the worker is stopped and AmAbortException is thrown, so the exception
                // captured from the worker is never reported.
                if (activityRuntime.IsTaskAborting)
                {
                    thread.Abort();
                    throw new AmAbortException();
                }
            }

            if (threadException != null)
            {
                throw threadException;
            }
        }
    }
}
