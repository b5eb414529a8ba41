using System;
using System.Windows.Threading;

namespace GalviRio
{
  /// <summary>
  /// Dispatcher to avoid using the same dispatcher time
  /// </summary>
  public class DebounceDispatcher
  {
    /// <summary>
    /// Cleared before each new timer and again when it fires, so at most one pending action exists
    /// per instance.
    /// </summary>
    private DispatcherTimer timer;
    private DateTime timerStarted { get; set; } = DateTime.UtcNow.AddYears(-1);

    /// <summary>
    /// Debounces code by resetting the timer until the time elapses
    /// </summary>
    /// <param name="interval"></param>
    /// <param name="action"></param>
    /// <param name="param"></param>
    /// <param name="priority"></param>
    /// <param name="disp"></param>
    public void Debounce(int interval, Action<object> action,
        object param = null,
        DispatcherPriority priority = DispatcherPriority.ApplicationIdle,
        Dispatcher disp = null)
    {
      // kill pending timer and pending ticks
      timer?.Stop();
      // Stopping alone leaves the old timer referenced; clearing it lets the old tick handler see
      // null and do nothing.
      timer = null;

      // Without an explicit dispatcher the timer is bound to the calling thread's dispatcher, so
      // the action runs on that thread.
      if (disp == null)
        disp = Dispatcher.CurrentDispatcher;

      // timer is recreated for each event and effectively
      // resets the timeout. Action only fires after timeout has fully
      // elapsed without other events firing in between
      timer = new DispatcherTimer(TimeSpan.FromMilliseconds(interval), priority, (s, e) =>
      {
        // A tick already queued for a replaced timer arrives here after timer was cleared and is
        // ignored.
        if (timer == null)
          return;

        timer?.Stop();
        timer = null;
        // Runs once per quiet period; a call every 100 ms with interval 300 fires only after the
        // calls stop.
        action.Invoke(param);
      }, disp);

      timer.Start();
    }
  }
}
