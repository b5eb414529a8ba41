using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalviRio;
using Newtonsoft.Json.Linq;

namespace ObriTo
{
    public partial class ToastPopUp_New
    {
        public ToastPopUp_New(string title) : this()
        {
            Title = title;
        }

        public ToastPopUp_New(string title, NotificationType notificationType) : this(title)
        {
        }

        /// <summary>
        /// A notice or a session toast of the suite's main window.
        /// </summary>
        public ToastPopUp_New(string title, string text, NotificationType notificationType, bool bCustomMessage, bool linux)
            : this(title, text, notificationType, false, Application.Current?.MainWindow as RemotePCSuit, bCustomMessage, linux)
        {
        }

        /// <summary>
        /// Puts the elements that InitializeComponent makes into the window: the title bar, the
        /// message and the connected viewers with the chat and whiteboard buttons, the host's
        /// whiteboard tools, and the tools' pop-ups.
        /// </summary>
        private void ArrangeToast()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            Topmost = true;
            ShowInTaskbar = false;
            Width = 370;
            Height = 200;
            Background = Brushes.White;
            foreach (KeyValuePair<Image, string> image in new Dictionary<Image, string> { { MinimizeIcon, "windowsminimize_button" }, { CloseIcon, "windows_close-btn" }, { LogoutArrow, "dropdown-icon" }, { ChatButton, "chat" }, { LessThanSymbol, "left-icon" }, { LogoSymbol, "logo" },
                { HostWhiteboardToolbarIcon, "whiteboard" }, { PressedHostWhiteboardToolbarIcon, "whiteboard" }, { Viewer1CloseButton, "endsession" }, { Viewer2CloseButton, "endsession" }, { HostToolbarClose, "windows_close-btn" } })
            {
                image.Key.Width = image.Key.Height = 20;
                image.Key.Margin = new Thickness(2);
                image.Key.Source = new BitmapImage(new Uri("/Resources/" + image.Value + ".png", UriKind.Relative));
            }
            MinimizeIcon.ToolTip = "Minimize";
            CloseIcon.ToolTip = HostToolbarClose.ToolTip = "Close";
            ChatButton.ToolTip = "Chat";
            HostWhiteboardToolbarIcon.ToolTip = PressedHostWhiteboardToolbarIcon.ToolTip = "Whiteboard";
            Viewer1CloseButton.ToolTip = Viewer2CloseButton.ToolTip = "End session";
            Viewer3ViewAllLabel.Text = "View all";
            PressedHostWhiteboardToolbarIcon.Visibility = Visibility.Collapsed;

            UsernameDisplayStack.Orientation = Orientation.Horizontal;
            UsernameDisplayStack.Children.Add(Dot);
            UsernameDisplayStack.Children.Add(UsernameForDisplayLabel);
            MenuItem accountMenu = new MenuItem { Header = LogoutArrow };
            SendErrorReportMenu.Header = "Send error report";
            AboutRemotePC1.Header = "About";
            logoutStripMenuItem.Header = "Logout";
            foreach (MenuItem item in new[] { SendErrorReportMenu, AboutRemotePC1, logoutStripMenuItem })
            {
                accountMenu.Items.Add(item);
            }
            LogoutMenu.Items.Add(accountMenu);
            StackPanel titleRight = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (UIElement element in new UIElement[] { UsernameDisplayStack, LogoutMenu, MinimizeIcon, CloseIcon })
            {
                titleRight.Children.Add(element);
            }
            ToastTitlebar.Children.Add(titleRight);
            ToastTitlebarBorder.Child = ToastTitlebar;

            TextBoxShortDescription.TextWrapping = TextWrapping.Wrap;
            TextBoxShortDescription.Margin = new Thickness(6);
            ShowViewer1Toastpop.Child = Row(Viewer1, Viewer1CloseButton);
            ShowViewer2Toastpop.Child = Row(Viewer2, Viewer2CloseButton);
            Viewer3Border.Child = Viewer3;
            ShowViewerViewAllToastpop.Orientation = Orientation.Horizontal;
            ShowViewerViewAllToastpop.Children.Add(Viewer3Border);
            ShowViewerViewAllToastpop.Children.Add(Viewer3ViewAllLabel);
            StackPanel message = new StackPanel();
            foreach (UIElement element in new UIElement[] { TextBoxShortDescription, ShowViewer1Toastpop, ShowViewer2Toastpop, ShowViewerViewAllToastpop })
            {
                message.Children.Add(element);
            }
            MainGrid.Child = message;
            StackPanel side = new StackPanel();
            foreach (UIElement element in new UIElement[] { ChatButton, HostWhiteboardToolbarIcon, PressedHostWhiteboardToolbarIcon, LessThanSymbol, LogoSymbol })
            {
                side.Children.Add(element);
            }
            Sidebar.Child = side;
            DockPanel body = new DockPanel();
            DockPanel.SetDock(Sidebar, Dock.Right);
            body.Children.Add(Sidebar);
            body.Children.Add(MainGrid);
            ToastPopUpBorder.Child = body;

            PenHost.Content = "Pen";
            HighLighter.Content = "Highlighter";
            EraserHost.Content = "Eraser";
            AddText.Content = "Text";
            CursorHost.Content = "Cursor";
            Shape.Content = "Shape";
            RadioEditButton.Content = "Edit";
            ((ToggleButton)FillButton.Children[0]).Content = "Fill";
            SizeDropDownButton.Content = "Size";
            ColourDropDownButton.Content = "Colour";
            CaptureButton.Content = "Capture";
            ClearButton.Content = "Clear";
            opacitySlider.Maximum = 100;
            opacitySlider.Value = 100;
            opacitySlider.Minimum = 10;
            opacitySlider.Width = 80;
            foreach (RadioButton tool in new[] { PenHost, HighLighter, EraserHost, AddText, CursorHost, Shape, RadioEditButton })
            {
                tool.GroupName = "HostTools";
            }
            PenBorderHost.Child = PenHost;
            HighLighterBorder.Child = HighLighter;
            EraserBorderHost.Child = EraserHost;
            AddTextBorder.Child = AddText;
            CursorBorderHost.Child = CursorHost;
            ShapeBorder.Child = Shape;
            EditBorder.Child = RadioEditButton;
            SizeDropDownBorder.Child = SizeDropDownButton;
            ColorBorder.Child = ColourDropDownButton;
            CloseButtonGrid.Child = HostToolbarClose;
            OpacitySliderBorder.Child = opacitySlider;
            WrapPanel tools = new WrapPanel();
            foreach (UIElement element in new UIElement[] { CursorBorderHost, PenBorderHost, HighLighterBorder, EraserBorderHost, AddTextBorder, ShapeBorder, EditBorder, FillButton, OpacitySliderBorder, SizeDropDownBorder, ColorBorder, CaptureButton, ClearButton, CloseButtonGrid })
            {
                tools.Children.Add(element);
            }
            WBoardGrid.Child = tools;
            WBoardGrid.Visibility = Visibility.Collapsed;

            selectedColor = selectedColorHost = solidColorList[0].Color;
            thickness = thicknessHost = (int)sizeItemList[0].value;
            colorList.ItemsSource = solidColorList;
            colorList.ItemTemplate = ShapeTemplate(typeof(System.Windows.Shapes.Rectangle), true);
            SizeList.ItemsSource = sizeItemList;
            SizeList.ItemTemplate = ShapeTemplate(typeof(System.Windows.Shapes.Ellipse), false);
            ShapeList.ItemsSource = new[] { "Ellipse", "Rectangle", "Triangle", "Arrow", "Solid arrow", "Line", "Arrow head", "Pentagon", "Hexagon", "Star", "Rhombus", "Big O" };
            cmbFontFamily.ItemsSource = Fonts.SystemFontFamilies.Select(f => f.Source).OrderBy(f => f).ToList();
            cmbFontSize.ItemsSource = new[] { 10, 12, 14, 18, 24, 32, 48 };
            btnBold.Content = "B";
            btnItalic.Content = "I";
            btnUnderline.Content = "U";
            btnLeftAlign0.Content = "Left";
            btnCenterAlign1.Content = "Centre";
            btnRightAlign2.Content = "Right";
            foreach (UIElement element in new UIElement[] { cmbFontFamily, cmbFontSize, btnBold, btnItalic, btnUnderline, btnLeftAlign0, btnCenterAlign1, btnRightAlign2 })
            {
                AddTextToolBar.Items.Add(element);
            }
            ColorPopUpGrid.Children.Add(colorList);
            SizePopUpGrid.Children.Add(SizeList);
            ShapePopUpGrid.Children.Add(ShapeList);
            foreach (Popup popup in new[] { ColorPopUp, SizePopUp, TextFeaturePopUp, ShapePopUp })
            {
                popup.StaysOpen = false;
                popup.PlacementTarget = WBoardGrid;
                popup.Placement = PlacementMode.Top;
            }
            ColorPopUp.Child = ColorPopUpGrid;
            SizePopUp.Child = SizePopUpGrid;
            TextFeaturePopUp.Child = AddTextToolBar;
            ShapePopUp.Child = ShapePopUpGrid;

            ToastStackPanel.Children.Add(ToastTitlebarBorder);
            ToastStackPanel.Children.Add(ToastPopUpBorder);
            ToastStackPanel.Children.Add(WBoardGrid);
            MainToastPopupGrid.Children.Add(ToastStackPanel);
        }

        private static DockPanel Row(TextBlock name, Image closeButton)
        {
            DockPanel row = new DockPanel();
            DockPanel.SetDock(closeButton, Dock.Right);
            row.Children.Add(closeButton);
            row.Children.Add(name);
            return row;
        }

        /// <summary>A list item drawn as a shape: its fill the item (a colour) or black, its size the item's diameter or 16.</summary>
        private static DataTemplate ShapeTemplate(Type shapeType, bool fillIsItem)
        {
            FrameworkElementFactory shape = new FrameworkElementFactory(shapeType);
            if (fillIsItem)
            {
                shape.SetBinding(System.Windows.Shapes.Shape.FillProperty, new Binding());
                shape.SetValue(WidthProperty, 16.0);
                shape.SetValue(HeightProperty, 16.0);
            }
            else
            {
                shape.SetValue(System.Windows.Shapes.Shape.FillProperty, Brushes.Black);
                shape.SetBinding(WidthProperty, new Binding("diameter"));
                shape.SetBinding(HeightProperty, new Binding("diameter"));
            }
            return new DataTemplate { VisualTree = shape };
        }

        /// <summary>
        /// Puts the toast at the bottom right of the work area.
        /// </summary>
        public void AdjustWindow()
        {
            Left = SystemParameters.WorkArea.Right - ActualWidth - 4;
            Top = SystemParameters.WorkArea.Bottom - ActualHeight - 4;
        }

        private void Refresh(UIElement element)
        {
            element.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() => { }));
        }

        public string GetClassicAndPerfConnectedViewersCount()
        {
            return (rpcSuit ?? RPC)?.GetClassicAndPerfConnectedViewersCount() ?? "0";
        }

        /// <summary>
        /// Shows the viewers connected to this computer in the toast's rows.
        /// </summary>
        public void RefreshConnectedMachineList()
        {
            RefreshConnectedMachineList(null, EventArgs.Empty);
        }

        private void RefreshConnectedMachineList(object sender, EventArgs e)
        {
            string[] viewers = ((rpcSuit ?? RPC)?.GetClassicAndPerfConnectedViewersList() ?? string.Empty).Split(new[] { '|', ',' }, StringSplitOptions.RemoveEmptyEntries);
            Viewer1.Text = viewers.Length > 0 ? viewers[0] : string.Empty;
            Viewer2.Text = viewers.Length > 1 ? viewers[1] : string.Empty;
            Viewer3.Text = viewers.Length > 2 ? "+" + (viewers.Length - 2) : string.Empty;
            ConnectedViewerListData = viewers.Select(v => new ConnectedViewerMachineModel { ViewerName = v }).ToList();
        }

        #region Service events
        private void WaitForOpenWhiteBoardEvent()
        {
            WaitForGlobalEvent(PredefinedGlobalEvents.GetInstance.EVENT_OPEN_WHITE_BOARD_EVENT, () => ShowHideToggleButton.IsChecked = true);
        }

        private void WaitEndSessionEvent()
        {
            WaitForGlobalEvent(PredefinedGlobalEvents.GetInstance.EVENT_END_SESSION_EVENT, Close);
        }

        private void ViewerWhiteBoardReadEvent()
        {
            WaitForGlobalEvent(PredefinedGlobalEvents.GetInstance.EVENT_WHITEBOARD_FROM_SERVICE, ReadViewerWhiteBoard);
        }

        private bool isToastClosed;

        /// <summary>
        /// Runs the action on the toast's thread each time the service sets the event, until the
        /// toast closes.
        /// </summary>
        private void WaitForGlobalEvent(string eventName, Action action)
        {
            Thread.CurrentThread.IsBackground = true;
            using (EventWaitHandle signal = new EventWaitHandle(false, EventResetMode.AutoReset, eventName))
            {
                while (!isToastClosed)
                {
                    try
                    {
                        if (signal.WaitOne(1000) && !isToastClosed)
                        {
                            Dispatcher.Invoke(action);
                        }
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception @ ToastPopUp_New " + eventName + " [" + ex.ToString() + "]");
                    }
                }
            }
        }

        /// <summary>
        /// Applies what the viewer chose on its whiteboard, which the service leaves in
        /// RPCWhiteboard.txt as the whiteboard data's JSON: RPCPaint's tool and shape codes, the
        /// colour, and whether the canvas shows ("1") or hides ("0").
        /// </summary>
        private void ReadViewerWhiteBoard()
        {
            if (!File.Exists(json.path))
            {
                return;
            }
            JObject data = JObject.Parse(File.ReadAllText(json.path));
            string toolCode = (string)data["tool"];
            string shapeCode = (string)data["shape"];
            string color = (string)data["color"];
            if (!string.IsNullOrEmpty(shapeCode))
            {
                shape = shapeCode;
            }
            if (!string.IsNullOrEmpty(color))
            {
                try
                {
                    selectedColor = (Color)ColorConverter.ConvertFromString(color);
                }
                catch (FormatException)
                {
                    RPCSuiteLog.WriteLogFile("Whiteboard colour not known: " + color);
                }
            }
            if ((string)data["canvas"] == "0" || toolCode == "5")
            {
                ShowHideToggleButton.IsChecked = false;
                return;
            }
            ShowHideToggleButton.IsChecked = true;
            switch (toolCode)
            {
                case "1": SelectTool("Cursor"); break;
                case "2": SelectTool("Pen"); break;
                case "3": SelectTool("Eraser"); break;
                case "4": Clear_Click(null, null); break;
                case "6": Capture_Click(null, null); break;
                case "7": SelectTool("AddText"); break;
                case "8": SelectTool("Shape"); break;
                case "9": SelectTool("HighLighter"); break;
                case "10": SelectTool("EditCursor"); break;
                default: DrawClickHost(); break;
            }
        }

        /// <summary>
        /// Starts the whiteboard for a session (the number tells which caller started it).
        /// </summary>
        private void Initialize(int caller)
        {
            RPCSuiteLog.WriteLogFile("Whiteboard initialised (" + caller + ")");
            DrawClickHost();
        }
        #endregion

        #region Window
        private void Window_Loaded(object sender, RoutedEventArgs e) { SizeToContent = SizeToContent.Height; AdjustWindow(); }
        private void ToastPopUpNew_Window_SizeChanged(object sender, SizeChangedEventArgs e) { AdjustWindow(); }
        private void ToastPopUpNew_Window_LocationChanged(object sender, EventArgs e) { }
        private void ToastPopUpNew_Window_MouseEnter(object sender, MouseEventArgs e) { Timer?.Stop(); }
        private void ToastPopUpNew_Window_MouseLeave(object sender, MouseEventArgs e) { Timer?.Start(); }
        private void ToastPopUpNew_Window_Closed(object sender, EventArgs e) { Timer?.Stop(); isToastClosed = true; Whiteboard?.Close(); }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsVisible && e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        private void MinimizeIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) { WindowState = WindowState.Minimized; }
        private void CloseIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) { Close(); }
        private void Image_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e) { Close(); }
        private void HostToolbarClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) { ShowHideToggleButton.IsChecked = false; }
        private void AboutRemotePC_Click(object sender, RoutedEventArgs e) { ObriTo.Common.CommonUtilityFunctions.AboutCalvaBex(this); }

        /// <summary>
        /// The logo and arrow fold the toast to its title row and back.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainToastPopupGrid.Visibility = MainToastPopupGrid.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        // Clickable images and buttons show the hand cursor while the mouse is over them.
        private void PopUp_MouseEnter(object sender, MouseEventArgs e) { ((FrameworkElement)sender).Cursor = Cursors.Hand; }
        private void PopUp_MouseLeave(object sender, MouseEventArgs e) { ((FrameworkElement)sender).Cursor = null; }
        private void CloseIcon_MouseEnter_1(object sender, MouseEventArgs e) { PopUp_MouseEnter(sender, e); }
        private void CloseIcon_MouseLeave_1(object sender, MouseEventArgs e) { PopUp_MouseLeave(sender, e); }
        private void MinimizeIcon_MouseEnter(object sender, MouseEventArgs e) { PopUp_MouseEnter(sender, e); }
        private void MinimizeIcon_MouseLeave(object sender, MouseEventArgs e) { PopUp_MouseLeave(sender, e); }
        private void LogoSymbol_MouseEnter(object sender, MouseEventArgs e) { PopUp_MouseEnter(sender, e); }
        private void LogoSymbol_MouseLeave(object sender, MouseEventArgs e) { PopUp_MouseLeave(sender, e); }
        private void Viewer1CloseButton_MouseEnter(object sender, MouseEventArgs e) { PopUp_MouseEnter(sender, e); }
        private void Viewer1CloseButton_MouseLeave(object sender, MouseEventArgs e) { PopUp_MouseLeave(sender, e); }
        private void Viewer2CloseButton_MouseEnter(object sender, MouseEventArgs e) { PopUp_MouseEnter(sender, e); }
        private void Viewer2CloseButton_MouseLeave(object sender, MouseEventArgs e) { PopUp_MouseLeave(sender, e); }
        private void Viewer3ViewAllLabel_MouseEnter(object sender, MouseEventArgs e) { PopUp_MouseEnter(sender, e); }
        private void Viewer3ViewAllLabel_MouseLeave(object sender, MouseEventArgs e) { PopUp_MouseLeave(sender, e); }
        #endregion

        #region Viewers
        private void Viewer1CloseButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) { DisconnectViewer(Viewer1.Text); }
        private void Viewer2CloseButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) { DisconnectViewer(Viewer2.Text); }

        /// <summary>
        /// Ends the session through the main window, which subscribes CloseConnectionEvent.
        /// </summary>
        private void DisconnectViewer(string viewerName)
        {
            if (string.IsNullOrEmpty(viewerName))
            {
                return;
            }
            CloseConnectionEvent?.Invoke(this, EventArgs.Empty);
        }

        private void Viewer3ViewAllLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DisplayConnectedViewerWindow list = DisplayConnectedViewerWindow.Instance;
            list.Viewers.ItemsSource = ConnectedViewerListData.Select(v => v.ViewerName).ToList();
            list.Show();
            list.Activate();
        }

        private void ChatButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StartChatEvent?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Whiteboard tools
        private InkCanvas Ink
        {
            get
            {
                if (Whiteboard == null)
                {
                    Whiteboard = new WhiteboardCanvas(this);
                }
                return Whiteboard.InkCanvas;
            }
        }

        private void WhiteBoardButton_Click(object sender, MouseButtonEventArgs e)
        {
            ShowHideToggleButton.IsChecked = ShowHideToggleButton.IsChecked != true;
        }

        private void ShowHideToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            WBoardGrid.Visibility = Visibility.Visible;
            Whiteboard = Whiteboard ?? new WhiteboardCanvas(this);
            Whiteboard.Visibility = Whiteboard.InkCanvas.Visibility = Visibility.Visible;
            Activate();
        }

        private void ShowHideToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            WBoardGrid.Visibility = Visibility.Collapsed;
            if (Whiteboard != null)
            {
                Whiteboard.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Applies the current tool, colour, width and opacity to the ink canvas.
        /// </summary>
        private void DrawClickHost()
        {
            InkCanvas ink = Ink;
            ink.EditingMode = style == "Eraser" ? InkCanvasEditingMode.EraseByPoint : style == "EditCursor" ? InkCanvasEditingMode.Select : style == "Cursor" || style == "AddText" || style == "Shape" ? InkCanvasEditingMode.None : InkCanvasEditingMode.Ink;
            Color color = selectedColor;
            color.A = (byte)(255 * Math.Max(0.1, Math.Min(1, ShapeOpacity)));
            ink.DefaultDrawingAttributes = new DrawingAttributes
            {
                Color = color,
                Width = Math.Max(1, thickness),
                Height = Math.Max(1, thickness),
                IsHighlighter = style == "HighLighter"
            };
        }

        private void SelectTool(string tool)
        {
            style = tool;
            DrawClickHost();
        }

        private void PenHost_Click(object sender, RoutedEventArgs e) { SelectTool("Pen"); }
        private void HighLighter_Click(object sender, RoutedEventArgs e) { SelectTool("HighLighter"); }
        private void EraserHost_Click(object sender, RoutedEventArgs e) { SelectTool("Eraser"); }
        private void CursorHost_Click(object sender, RoutedEventArgs e) { SelectTool("Cursor"); }
        private void AddText_Click(object sender, RoutedEventArgs e) { SelectTool("AddText"); TextFeaturePopUp.IsOpen = true; }
        private void ColorDropDownButton_Click(object sender, RoutedEventArgs e) { ColorPopUp.IsOpen = !ColorPopUp.IsOpen; }
        private void SizeDropDownButton_Click(object sender, RoutedEventArgs e) { SizePopUp.IsOpen = !SizePopUp.IsOpen; }

        private void colorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ListBox)sender).SelectedItem is SolidColorBrush brush)
            {
                selectedColor = selectedColorHost = brush.Color;
                DrawClickHost();
            }
        }

        private void SizeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ListBox)sender).SelectedItem is SizeItem size)
            {
                thickness = thicknessHost = (int)size.value;
                DrawClickHost();
            }
        }

        private void ShapeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            shape = ((ListBox)sender).SelectedIndex.ToString();
            SelectTool("Shape");
        }

        private void opacitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ShapeOpacity = ShapeOpacityHost = e.NewValue > 1 ? e.NewValue / 100 : e.NewValue;
            DrawClickHost();
        }

        private void FillShape_Checked(object sender, RoutedEventArgs e) { fillShape = fillShapeHost = true; }
        private void FillShape_Unchecked(object sender, RoutedEventArgs e) { fillShape = fillShapeHost = false; }

        private void btnAlign_Click(object sender, RoutedEventArgs e)
        {
            tAlignment = sender == btnCenterAlign1 || sender == btnCenterAlign11 ? "1" : sender == btnRightAlign2 || sender == btnRightAlign22 ? "2" : "0";
        }

        private void btnBold_Click(object sender, RoutedEventArgs e) { TextStyleChanged(); }
        private void btnItalic_Click(object sender, RoutedEventArgs e) { TextStyleChanged(); }
        private void btnUnderline_Click(object sender, RoutedEventArgs e) { TextStyleChanged(); }

        private void cmbFontFamily_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            tFont = ((ComboBox)sender).SelectedItem?.ToString() ?? tFont;
        }

        private void cmbFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int size;
            if (int.TryParse(((ComboBox)sender).SelectedItem?.ToString(), out size))
            {
                tSize = size;
            }
        }

        private void TextStyleChanged()
        {
            tBold = tBoldHost = btnBold.IsChecked == true;
            tItalic = tItalicHost = btnItalic.IsChecked == true;
            tUnderline = tUnderlineHost = btnUnderline.IsChecked == true;
            SelectTool("AddText");
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            Ink.Strokes.Clear();
            Ink.Children.Clear();
            Objects.Clear();
        }

        /// <summary>
        /// Path data of the shapes that no X class draws, by RPCPaint's ShapeType code (triangle,
        /// arrow head, pentagon, hexagon, star, rhombus, big O), in a 100 x 100 box.
        /// </summary>
        private static readonly Dictionary<int, string> CustomShapeData = new Dictionary<int, string>
        {
            { 2, "M50,0 L100,100 L0,100 Z" },
            { 6, "M0,0 L100,50 L0,100 Z" },
            { 7, "M50,0 L100,38 L81,100 L19,100 L0,38 Z" },
            { 8, "M25,0 L75,0 L100,50 L75,100 L25,100 L0,50 Z" },
            { 9, "M50,0 L61,35 L98,35 L68,57 L79,91 L50,70 L21,91 L32,57 L2,35 L39,35 Z" },
            { 10, "M50,0 L100,50 L50,100 L0,50 Z" },
            { 11, "M0,50 A50,50 0 1 1 100,50 A50,50 0 1 1 0,50 Z M20,50 A30,30 0 1 0 80,50 A30,30 0 1 0 20,50 Z" }
        };

        private XShape drawingShape;

        /// <summary>
        /// With the Shape tool, a press on the whiteboard starts the chosen shape (ShapeType code in
        /// shape): 0 ellipse, 1 rectangle, 3 and 4 arrows, 5 line, the others from their path data.
        /// With the text tool, a press off the text boxes puts a new one there in the text settings.
        /// </summary>
        internal void StartShape(Point point)
        {
            if (style == "AddText" && !Ink.Children.OfType<TextBox>().Any(t => t.IsMouseOver))
            {
                selectedTextBox = new TextBox { FontFamily = new FontFamily(tFont), FontSize = tSize, FontWeight = tBold ? FontWeights.Bold : FontWeights.Normal, FontStyle = tItalic ? FontStyles.Italic : FontStyles.Normal,
                    TextDecorations = tUnderline ? TextDecorations.Underline : null, TextAlignment = tAlignment == "1" ? TextAlignment.Center : tAlignment == "2" ? TextAlignment.Right : TextAlignment.Left,
                    Foreground = new SolidColorBrush(selectedColor), MinWidth = 100 };
                selectedTextBox.Loaded += (s, e) => ((TextBox)s).Focus();
                InkCanvas.SetLeft(selectedTextBox, point.X);
                InkCanvas.SetTop(selectedTextBox, point.Y);
                Ink.Children.Add(selectedTextBox);
            }
            if (style != "Shape")
            {
                return;
            }
            int code;
            int.TryParse(shape, out code);
            IShape created;
            switch (code)
            {
                case 0: created = new XEllipse(this); break;
                case 1: created = new XRectangle(this); break;
                case 3:
                case 4: created = new XArrow(this); break;
                case 5: created = new XLine(this); break;
                default: created = new XCustom(this, CustomShapeData.ContainsKey(code) ? CustomShapeData[code] : CustomShapeData[2]); break;
            }
            IsDrawEnded = false;
            drawingShape = (XShape)created;
            created.Create(point);
        }

        internal void UpdateShape(Point point)
        {
            (drawingShape as IShape)?.Update(point);
        }

        /// <summary>
        /// Ends the shape being drawn and keeps it in Objects by its id.
        /// </summary>
        internal void EndShape()
        {
            if (drawingShape == null)
            {
                return;
            }
            if (drawingShape is XArrow arrow)
            {
                arrow.Finish();
            }
            else if (drawingShape is XLine line)
            {
                line.Finish();
            }
            else
            {
                drawingShape.Finish();
            }
            Objects[drawingShape.Id] = drawingShape;
            drawingShape = null;
        }

        /// <summary>
        /// Saves the whiteboard as a PNG in the user's pictures.
        /// </summary>
        private void Capture_Click(object sender, RoutedEventArgs e)
        {
            InkCanvas ink = Ink;
            RenderTargetBitmap bitmap = new RenderTargetBitmap(Math.Max(1, (int)ink.ActualWidth), Math.Max(1, (int)ink.ActualHeight), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(ink);
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "Whiteboard_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png");
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (FileStream file = File.Create(path))
            {
                encoder.Save(file);
            }
            wcp = new WhiteboardCapturePopUp(path);
            wcp.Show();
        }
        #endregion
    }
}
