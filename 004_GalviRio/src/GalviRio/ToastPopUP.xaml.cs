using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Ink;

namespace GalviRio
{
    /// <summary>
    /// The host's session popup: who is connected to this computer, a button to end the sessions
    /// and a whiteboard to draw on. The drawing is kept across a reconnection.
    /// </summary>
    public partial class ToastPopUP : Window
    {
        /// <summary>Set while the whiteboard opened from the tray menu is showing.</summary>
        public bool bIsTrayWBOpened;

        /// <summary>Set while the user keeps the popup folded (tgbtnShowHide unchecked).</summary>
        public bool IsHide { get; set; }

        private StrokeCollection savedStrokes = new StrokeCollection();

        public ToastPopUP()
        {
            InitializeComponent();
            txtTitle.Text = Properties.strings.String_InSession;
            btnWhiteBoard.Content = Properties.strings.String_Whiteboard;
            btnEndSession.Content = Properties.strings.String_EndSession;
        }

        /// <summary>Lists the viewers connected to this computer.</summary>
        public void PopulateToastPopup(List<ConnectedViewerInfoClass> allConnectedViewerDetails)
        {
            var viewers = allConnectedViewerDetails ?? new List<ConnectedViewerInfoClass>();
            lstConnectedViewers.ItemsSource = viewers.Where(v => v != null).ToList();
        }

        /// <summary>Opens the whiteboard, as the tray menu asks.</summary>
        public void PopulateWhiteBoard()
        {
            bIsTrayWBOpened = true;
            brdWhiteBoard.Visibility = Visibility.Visible;
            RetainWhiteBoardDrawing();
        }

        /// <summary>Puts back the drawing saved before the session was re-established.</summary>
        public void RetainWhiteBoardDrawing()
        {
            if (savedStrokes.Count > 0 && inkWhiteBoard.Strokes.Count == 0)
                inkWhiteBoard.Strokes = savedStrokes.Clone();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Rect area = SystemParameters.WorkArea;
            Left = area.Right - ActualWidth;
            Top = area.Bottom - ActualHeight;
        }

        private void tgbtnShowHide_Checked(object sender, RoutedEventArgs e)
        {
            IsHide = false;
            if (spDetails != null) spDetails.Visibility = Visibility.Visible;
        }

        private void tgbtnShowHide_Unchecked(object sender, RoutedEventArgs e)
        {
            IsHide = true;
            if (spDetails != null) spDetails.Visibility = Visibility.Collapsed;
        }

        private void btnWhiteBoard_Click(object sender, RoutedEventArgs e)
        {
            PopulateWhiteBoard();
        }

        private void btnEndSession_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Log.WriteLogFile("ToastPopUP - End Session");
                RemotePCMainUI.GetInstance.CloseAllConnectedSessionHosts();
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ToastPopUP - btnEndSession_Click : " + ex.ToString());
            }
        }

        private void btnClearWhiteBoard_Click(object sender, RoutedEventArgs e)
        {
            inkWhiteBoard.Strokes.Clear();
            savedStrokes.Clear();
        }

        private void btnCloseWhiteBoard_Click(object sender, RoutedEventArgs e)
        {
            savedStrokes = inkWhiteBoard.Strokes.Clone();
            bIsTrayWBOpened = false;
            brdWhiteBoard.Visibility = Visibility.Collapsed;
        }

        /// <summary>A closed window cannot be shown again, so the main window drops its reference to it.</summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            savedStrokes = inkWhiteBoard.Strokes.Clone();
            bIsTrayWBOpened = false;
            if (RemotePCMainUI.GetInstance.HostToastPopUPObj == this)
                RemotePCMainUI.GetInstance.HostToastPopUPObj = null;
            if (RemotePCMainUI.GetInstance.HideToastPopUpObj == this)
                RemotePCMainUI.GetInstance.HideToastPopUpObj = null;
        }
    }
}
