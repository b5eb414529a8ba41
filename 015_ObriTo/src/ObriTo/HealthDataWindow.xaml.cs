/*
 * Shows a host's static health report once, then every second on the UI thread moves all the live
 * reports queued so far into the live box. The queue is the caller's own object, passed by
 * reference. The timer stops when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace ObriTo
{
    /// <summary>
    /// Health data of a host in session: the last static report, and the live reports as the
    /// viewer queues them.
    /// </summary>
    public partial class HealthDataWindow : Window
    {
        private readonly Queue<_Jqueue> reports;
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        public HealthDataWindow(string hostDesc, ref Queue<_Jqueue> jsonQueue, string staticData, char osType)
        {
            InitializeComponent();
            Title = string.IsNullOrEmpty(hostDesc) ? App.ProductName : hostDesc;
            MessageText.Text = staticData;
            reports = jsonQueue;
            timer.Tick += (s, e) =>
            {
                // Locks the queue object itself, so a writer that locks the same queue cannot
                // enqueue while a tick is draining it; each tick empties the queue completely.
                lock (reports)
                {
                    while (reports.Count > 0)
                    {
                        live.AppendText(reports.Dequeue().m_json + Environment.NewLine);
                    }
                }
            };
            timer.Start();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // A running DispatcherTimer stays referenced by the dispatcher. Without Stop, the
            // closed window would stay alive and keep draining the queue.
            timer.Stop();
        }
    }
}
