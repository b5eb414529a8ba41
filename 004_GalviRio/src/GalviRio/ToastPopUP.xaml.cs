using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media;
using Newtonsoft.Json.Linq;

namespace GalviRio
{
    /// <summary>
    /// The host's session popup: who is connected to this computer, a button to end the sessions
    /// and a whiteboard to draw on, whose tools the viewer can choose. While the session
    /// reconnects the drawing is kept in WhiteBoardData.xaml, so a popup made again shows it.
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

        private static string WhiteBoardDataPath
        {
            get { return Path.Combine(RemotePCMainUI.GetInstance.GetApplicationConfigurationFilesPath(), "WhiteBoardData.xaml"); }
        }

        /// <summary>
        /// Keeps the drawing in WhiteBoardData.xaml while the session reconnects; the session's end
        /// deletes it.
        /// </summary>
        public void SaveWhiteBoardDrawing()
        {
            try
            {
                if (inkWhiteBoard.Strokes.Count > 0)
                    savedStrokes = inkWhiteBoard.Strokes.Clone();
                File.WriteAllText(WhiteBoardDataPath, XamlWriter.Save(new InkCanvas { Strokes = savedStrokes }));
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ToastPopUP - SaveWhiteBoardDrawing : " + ex.ToString());
            }
        }

        private void LoadWhiteBoardDrawing()
        {
            try
            {
                if (File.Exists(WhiteBoardDataPath))
                    savedStrokes = ((InkCanvas)XamlReader.Parse(File.ReadAllText(WhiteBoardDataPath))).Strokes;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ToastPopUP - LoadWhiteBoardDrawing : " + ex.ToString());
            }
        }

        /// <summary>
        /// Waits for the service's whiteboard event: the viewer chose a tool, which the service
        /// leaves in RPCWhiteboard.txt as the whiteboard data's JSON (RPCPaint's codes).
        /// </summary>
        internal static void WaitForWhiteBoardToolEvent()
        {
            using (EventWaitHandle toolEvent = new EventWaitHandle(false, EventResetMode.AutoReset, PredefinedGlobalEvents.GetInstance.EVENT_WHITEBOARD_FROM_SERVICE))
            {
                while (true)
                {
                    try
                    {
                        toolEvent.WaitOne();
                        string dataPath = Path.Combine(RemotePCMainUI.GetInstance.GetApplicationConfigurationFilesPath(), PredefinedElements.RPC_JSON_FILE_NAME);
                        if (!File.Exists(dataPath))
                            continue;
                        JObject data = JObject.Parse(File.ReadAllText(dataPath));
                        Application.Current?.Dispatcher.Invoke(new Action(() =>
                        {
                            RemotePCMainUI mainUI = RemotePCMainUI.GetInstance;
                            if (mainUI.HostToastPopUPObj == null)
                                mainUI.HostToastPopUPObj = new ToastPopUP();
                            mainUI.HostToastPopUPObj.ApplyViewerTool((string)data["tool"], (string)data["color"], (string)data["canvas"]);
                        }));
                    }
                    catch (ThreadAbortException)
                    {
                        return;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("E @ ToastPopUP - WaitForWhiteBoardToolEvent : " + ex.ToString());
                    }
                }
            }
        }

        /// <summary>Applies the viewer's tool code and colour to the whiteboard.</summary>
        public void ApplyViewerTool(string tool, string color, string canvas)
        {
            if (canvas == "0" || tool == "5")
            {
                btnCloseWhiteBoard_Click(null, null);
                return;
            }
            PopulateWhiteBoard();
            Show();
            DrawingAttributes attributes = inkWhiteBoard.DefaultDrawingAttributes.Clone();
            if (!string.IsNullOrEmpty(color))
            {
                try { attributes.Color = (Color)ColorConverter.ConvertFromString(color); }
                catch (FormatException) { Log.WriteLogFile("ToastPopUP - whiteboard colour not known : " + color); }
            }
            attributes.IsHighlighter = tool == "9";
            inkWhiteBoard.DefaultDrawingAttributes = attributes;
            switch (tool)
            {
                case "1": inkWhiteBoard.EditingMode = InkCanvasEditingMode.None; break;
                case "3": inkWhiteBoard.EditingMode = InkCanvasEditingMode.EraseByPoint; break;
                case "4": btnClearWhiteBoard_Click(null, null); break;
                case "6": OpenCapturePopUp(); break;
                case "10": inkWhiteBoard.EditingMode = InkCanvasEditingMode.Select; break;
                default: inkWhiteBoard.EditingMode = InkCanvasEditingMode.Ink; break;
            }
        }

        /// <summary>
        /// The viewer captures the whiteboard: the popup asks before the service saves the image,
        /// unless it was already confirmed for this session.
        /// </summary>
        private static void OpenCapturePopUp()
        {
            string machineID = ConfigurationIniFile.GetInstance.Read("Viewer", "ConnectedMachine");
            if (ConfigurationIniFile.GetInstance.Read("WhiteBoardCapturePopUp", machineID) == "1")
            {
                using (EventWaitHandle saveEvent = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.GetInstance.EVENT_SAVE_WB_MOBILE_IMAGE_FROM_SERVICE))
                    saveEvent.Set();
                return;
            }
            WhiteBoardCapturePopUp popUp = WhiteBoardCapturePopUp.GetInstance();
            popUp.Show();
            popUp.Activate();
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
            LoadWhiteBoardDrawing();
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
