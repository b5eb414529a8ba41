using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace ObriTo
{
    /// <summary>
    /// A note on this host's screen, opened when the service reports that a connected viewer
    /// leaves a note; the viewers in session see it on the remote screen. It closes itself when
    /// none of its viewers is connected any more.
    /// </summary>
    public partial class StickyNote : Window
    {
        /// <summary>The open note, or null; there is one note for all viewers.</summary>
        public static StickyNote Instance { get; private set; }

        private readonly List<string> viewerNames = new List<string>();

        /// <summary>The viewer the note was opened for.</summary>
        public string StickycomputerName { get; }

        /// <summary>Raised when the note closes.</summary>
        public event EventHandler closeStickyNote;

        public StickyNote(string viewerName)
        {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();
            Instance = this;
            StickycomputerName = viewerName;
            AddViewer(viewerName);
            Left = SystemParameters.WorkArea.Right - Width - 20;
            Top = SystemParameters.WorkArea.Top + 20;
        }

        public void AddViewer(string viewerName)
        {
            if (!string.IsNullOrEmpty(viewerName) && !viewerNames.Contains(viewerName))
            {
                viewerNames.Add(viewerName);
            }
            ShowViewers();
            Activate();
        }

        /// <summary>Keeps only the viewers still connected; with none left the note closes.</summary>
        public void RemoveViewer(IEnumerable<string> connectedViewerNames)
        {
            try
            {
                viewerNames.RemoveAll(name => connectedViewerNames == null || !connectedViewerNames.Contains(name));
                if (viewerNames.Count == 0)
                {
                    Close();
                }
                else
                {
                    ShowViewers();
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("StickyNote : E @ RemoveViewer : " + ex.ToString());
            }
        }

        private void ShowViewers()
        {
            txtViewers.Text = "Note for " + string.Join(", ", viewerNames);
        }

        public void StartEditing() { txtNote.IsReadOnly = false; txtNote.Focus(); }
        public void StopEditing() { txtNote.IsReadOnly = true; }

        private void Window_Closed(object sender, EventArgs e)
        {
            Instance = null;
            closeStickyNote?.Invoke(this, EventArgs.Empty);
        }
    }
}
