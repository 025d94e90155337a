/*
 * Pumps the current thread's dispatcher in a nested frame until queued work above Background
 * priority has run, then returns to the caller.
 */
using System.Windows.Threading;
using System.Diagnostics;

namespace Utils.Extensions
{
    public static class DispatcherExtensions
    {
        public static void DoEvents(this Dispatcher dispatcher)
        {
            Trace.WriteLine("Starting push frame...");
            DispatcherFrame frame = new DispatcherFrame();
            // This runs only after higher-priority items have been processed. Clearing Continue
            // then makes PushFrame below return.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(parameter =>
            {
                Trace.WriteLine("Scheduling exit frame...");
                frame.Continue = false;
                return null;
            }), null);

            Dispatcher.PushFrame(frame);
        }
    }
}
