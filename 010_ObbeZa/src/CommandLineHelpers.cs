using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Threading;

namespace ObbeZa
{
    /// <summary>
    /// The commands typed in the command-line viewer, newest last. CurrentIndex -1 means "not
    /// browsing": the next GetPrevious starts from the newest entry.
    /// </summary>
    public class CommandHistory
    {
        private readonly List<string> commands = new List<string>();

        public int CurrentIndex { get; set; } = -1;
        public string CurrentCommand { get; set; } = string.Empty;

        public void AddCommandHistory(string command)
        {
            if (string.IsNullOrWhiteSpace(command))
                return;
            commands.Remove(command);
            commands.Add(command);
        }

        public string GetPrevious()
        {
            if (commands.Count == 0)
                return CurrentCommand;
            CurrentIndex = CurrentIndex < 0 ? commands.Count - 1 : Math.Max(0, CurrentIndex - 1);
            return CurrentCommand = commands[CurrentIndex];
        }

        public string GetNext()
        {
            if (CurrentIndex < 0)
                return string.Empty;
            if (CurrentIndex >= commands.Count - 1)
            {
                CurrentIndex = -1;
                return CurrentCommand = string.Empty;
            }
            return CurrentCommand = commands[++CurrentIndex];
        }

        /// <summary>Earlier commands that start with the typed text, newest first.</summary>
        public List<string> GetFilteredCommands(string text)
        {
            return commands.Where(c => c.StartsWith(text ?? string.Empty, StringComparison.OrdinalIgnoreCase)).Reverse().ToList();
        }
    }

    /// <summary>
    /// The last maxLines lines of the legacy console's output, each wrapped at the console's width,
    /// plus the partial line not yet ended by a newline.
    /// </summary>
    public class CircularBuffer
    {
        private readonly int maxLines;
        private int maxWidth;
        private readonly Queue<string> lines = new Queue<string>();
        private readonly StringBuilder partialLine = new StringBuilder();

        public CircularBuffer(int maxLines, int maxWidth)
        {
            this.maxLines = maxLines;
            this.maxWidth = maxWidth;
        }

        public void SetMaxWidth(int width)
        {
            if (width > 0)
                maxWidth = width;
        }

        public string GetAllLines() => string.Join("\n", lines);

        public string GetPartialLine() => partialLine.ToString();

        public void Clear()
        {
            lines.Clear();
            partialLine.Clear();
        }
    }

    /// <summary>
    /// Runs at most one action per interval on the dispatcher that created it: the last action
    /// handed in during an interval runs when the interval ends.
    /// </summary>
    public class ThrottleDispatcher
    {
        private readonly DispatcherTimer timer;
        private Action pending;

        public ThrottleDispatcher(TimeSpan interval)
        {
            timer = new DispatcherTimer(interval, DispatcherPriority.Background, (s, e) =>
            {
                timer.Stop();
                Action action = pending;
                pending = null;
                action?.Invoke();
            }, Dispatcher.CurrentDispatcher);
        }

        public void Throttle(Action action)
        {
            pending = action;
            if (!timer.IsEnabled)
                timer.Start();
        }
    }

    /// <summary>Whether a dropped command-line session reconnects to the host.</summary>
    public enum CmdReconnect
    {
        Reconnect
    }

    /// <summary>A remote drive's icon in the path box, kept per drive path.</summary>
    public class RemoteDriveInfo
    {
        public byte[] IconBytes { get; set; }
        public string FullPath { get; set; }
    }
}
