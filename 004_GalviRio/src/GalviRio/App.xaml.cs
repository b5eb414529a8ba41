using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace GalviRio
{
    /// <summary>
    /// The viewer's application: process-wide state shared by the main window and its helpers.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>Released once for each host-list JSON queued by CQJson; the list reader waits on it.</summary>
        public static Semaphore semaphore = new Semaphore(0, int.MaxValue);

        /// <summary>Set while "Send To" files wait for a host to be picked.</summary>
        public static bool isSendTo = false;

        /// <summary>Counters of the SendToFiles{n}.json files not yet handled.</summary>
        public static Queue<int> SendToCounterQueue = new Queue<int>();

        /// <summary>The host list last read from the service's file.</summary>
        public static string LastReadHostList = string.Empty;

        /// <summary>
        /// The first instance's side of SetUIOpenEvent: creates the open event and brings the window
        /// up each time another start sets it.
        /// </summary>
        static void WaitForUIOpenEvent()
        {
            try
            {
                using (EventWaitHandle openEvent = new EventWaitHandle(false, EventResetMode.AutoReset, PredefinedGlobalEvents.GetInstance.EVENT_OPEN_SUITE))
                {
                    while (openEvent.WaitOne())
                    {
                        Log.WriteLogFile("Open event received : " + PredefinedGlobalEvents.GetInstance.EVENT_OPEN_SUITE);
                        Current?.Dispatcher.Invoke(() => RemotePCMainUI.GetInstance.OpenMainUI(false));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ WaitForUIOpenEvent [" + ex.ToString() + "]");
            }
        }

        /// <summary>Asks the running viewer to show its window, through the suite's open event.</summary>
        public static void SetUIOpenEvent()
        {
            try
            {
                if (EventWaitHandle.TryOpenExisting(PredefinedGlobalEvents.GetInstance.EVENT_OPEN_SUITE, out EventWaitHandle openEvent))
                {
                    using (openEvent)
                    {
                        openEvent.Set();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Ex @ SetUIOpenEvent [" + ex.ToString() + "]");
            }
        }
    }
}
