using System;
using System.Timers;
using System.Windows;
using System.Windows.Threading;

namespace GalviRio
{
  /// <summary>
  /// Dispatcher to avoid using the same dispatcher time for non UI thread
  /// </summary>
  public class NonUIDebounceDispatcher
  {
    /// <summary>
    /// Same debounce as DebounceDispatcher, but the action runs on a thread-pool thread rather than
    /// a UI dispatcher.
    /// </summary>
    private System.Threading.Timer timer;
    private DateTime timerStarted { get; set; } = DateTime.UtcNow.AddYears(-1);

    /// <summary>
    /// Debounces code by resetting the timer until the time elapses
    /// </summary>
    /// <param name="interval"></param>
    /// <param name="action"></param>
    /// <param name="param"></param>
    public void Debounce(int interval, Action<object> action, object param = null)
    {
      // Disposing the previous timer cancels its pending callback, restarting the countdown.
      timer?.Dispose();
      timer = null;

      // timer is recreated for each event and effectively
      // resets the timeout. Action only fires after timeout has fully
      // elapsed without other events firing in between
      timer = new System.Threading.Timer(_ =>
      {
        timer?.Dispose();
        timer = null;
          // Timeout.Infinite as the period makes this a one-shot timer that fires once after
          // interval milliseconds.
          action.Invoke(param);
      }, null, interval, System.Threading.Timeout.Infinite);
    }
  }
}
