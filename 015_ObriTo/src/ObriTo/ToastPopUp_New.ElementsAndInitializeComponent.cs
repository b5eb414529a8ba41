/*
 * Builds this window's controls in code rather than from markup. The fields hold every named
 * element, and InitializeComponent creates each one and subscribes its event handlers. Only
 * MainToastPopupGrid is set as the window's Content here. There are two parallel drawing toolbars:
 * the host set and a second set whose names end in 1. Their tool buttons get separate handlers,
 * while both sets share the hover, opacity, colour, size, font and shape handlers. Every field
 * stays null until InitializeComponent has run, so any code that reads these fields must run after
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using InkCanvasEditingMode = System.Windows.Controls.InkCanvasEditingMode;
using Cursors = System.Windows.Input.Cursors;
using System.Timers;
using ObriTo;
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using MessageBox = System.Windows.MessageBox;
using Image = System.Windows.Controls.Image;
using Color = System.Windows.Media.Color;
using Control = System.Windows.Controls.Control;
using ComboBox = System.Windows.Controls.ComboBox;
using Button = System.Windows.Controls.Button;
using System.Windows.Media.Effects;
using System.Drawing;
using System.Web.Script.Serialization;
using System.Windows.Interop;




namespace ObriTo
{
    public partial class ToastPopUp_New : Window
    {
        /// <summary>
        /// Refers to this same window; it is set at the start of InitializeComponent so that the
        /// window events can be subscribed through it.
        /// </summary>
        internal ToastPopUp_New ToastPopUpNew_Window;
        internal Grid MainToastPopupGrid;
        internal StackPanel ToastStackPanel;
        internal Grid ExtraSpace;
        internal Border ToastTitlebarBorder;
        internal Grid ToastTitlebar;
        internal Image MinimizeIcon;
        internal Image CloseIcon;
        internal StackPanel UsernameDisplayStack;
        internal Ellipse Dot;
        internal TextBlock UsernameForDisplayLabel;
        internal Menu LogoutMenu;
        internal Image LogoutArrow;
        internal MenuItem SendErrorReportMenu;
        internal MenuItem AboutRemotePC1;
        internal MenuItem logoutStripMenuItem;
        internal Border WhiteBoardGridBorder;
        internal Grid WhiteBoardGrid;
        internal Grid MainGridHost;
        internal Grid ShowHideGrid;
        /// <summary>
        /// Its Checked and Unchecked events go to the same handlers as ShowHideToggleButton1, so
        /// either toolbar's toggle has the same effect.
        /// </summary>
        internal ToggleButton ShowHideToggleButton;
        internal Grid AllToolsGridHost;
        internal Grid ToolsGridHost;
        internal Grid ToolGridHost;
        internal RadioButton PenHost;
        internal Border PenBorderHost;
        internal RadioButton HighLighter;
        internal Border HighLighterBorder;
        internal RadioButton EraserHost;
        internal Border EraserBorderHost;
        internal Border GrayLine1;
        internal RadioButton AddText;
        internal Border AddTextBorder;
        internal Border GrayLine2;
        internal RadioButton CursorHost;
        internal Border CursorBorderHost;
        internal Grid ShapeGrid;
        internal RadioButton Shape;
        internal Border ShapeBorder;
        /// <summary>
        /// Its only child is a fill toggle held in a local variable, so that toggle can be reached
        /// only through FillButton.Children.
        /// </summary>
        internal StackPanel FillButton;
        internal StackPanel OpacitySliderStackPanel;
        internal Border OpacitySliderBorder;
        /// <summary>
        /// Shares opacitySlider_ValueChanged with opacitySlider1, so the handler must work out from
        /// the sender which toolbar's slider moved.
        /// </summary>
        internal Slider opacitySlider;
        internal TextBox textBoxOpacity;
        internal TextBlock percentage;
        internal Border ShapeAndColourBorder;
        internal Button SizeDropDownButton;
        internal Border SizeDropDownBorder;
        internal Button ColourDropDownButton;
        internal Border ColorBorder;
        internal Border PenDropDownButtonBr;
        internal Grid ButtonGrid;
        internal RadioButton RadioEditButton;
        internal Border EditBorder;
        /// <summary>
        /// Capture_Click and Clear_Click also serve CaptureButton1 and ClearButton1, so both
        /// toolbars capture and clear through the same code.
        /// </summary>
        internal Button CaptureButton;
        internal Button ClearButton;
        internal Border CloseButtonGrid;
        internal Image HostToolbarClose;
        internal Border ToastPopUpBorder;
        internal Border MainGrid;
        internal TextBlock TextBoxShortDescription;
        internal Border ShowViewer1Toastpop;
        internal TextBlock Viewer1;
        internal Image Viewer1CloseButton;
        internal Border ShowViewer2Toastpop;
        internal TextBlock Viewer2;
        internal Image Viewer2CloseButton;
        internal StackPanel ShowViewerViewAllToastpop;
        internal Border Viewer3Border;
        /// <summary>
        /// Clicks on Viewer3 and on Viewer3ViewAllLabel both go to
        /// Viewer3ViewAllLabel_MouseLeftButtonDown, but only the label gets the hover handlers.
        /// </summary>
        internal TextBlock Viewer3;
        internal TextBlock Viewer3ViewAllLabel;
        internal Border Sidebar;
        /// <summary>
        /// Its hover handlers are Viewer1CloseButton's, so changing those handlers also changes the
        /// hover behaviour of the chat and whiteboard icons.
        /// </summary>
        internal Image ChatButton;
        /// <summary>
        /// LessThanSymbol and LogoSymbol share one click handler, Image_MouseLeftButtonDown.
        /// </summary>
        internal Image LessThanSymbol;
        internal Image LogoSymbol;
        /// <summary>
        /// Both this icon and the pressed icon below route clicks to WhiteBoardButton_Click, so
        /// showing either one gives the same action.
        /// </summary>
        internal Image HostWhiteboardToolbarIcon;
        internal Image PressedHostWhiteboardToolbarIcon;
        internal Popup ColorPopUp;
        internal Grid ColorPopUpGrid;
        /// <summary>
        /// Its SelectionChanged handler is shared with ColorList1, and the same pairing holds for
        /// the size, font and shape lists.
        /// </summary>
        internal ListBox colorList;
        internal Popup SizePopUp;
        internal Grid SizePopUpGrid;
        internal ListBox SizeList;
        internal Popup TextFeaturePopUp;
        internal ToolBar AddTextToolBar;
        internal ComboBox cmbFontFamily;
        internal ComboBox cmbFontSize;
        internal ToggleButton btnBold;
        internal ToggleButton btnItalic;
        internal ToggleButton btnUnderline;
        internal ToggleButton btnLeftAlign0;
        /// <summary>
        /// btnLeftAlign0, btnCenterAlign1 and btnRightAlign2 all use btnAlign_Click, so the handler
        /// tells them apart by sender. The second toolbar's three align buttons use it too.
        /// </summary>
        internal ToggleButton btnCenterAlign1;
        internal ToggleButton btnRightAlign2;
        internal Popup ShapePopUp;
        internal Grid ShapePopUpGrid;
        internal ListBox ShapeList;
        /// <summary>
        /// Starts the second toolbar's elements, which mirror the host set above and are paired
        /// with it field by field.
        /// </summary>
        internal Border WBoardGrid;
        internal Grid HeaderGrid;
        internal Image RemotePCLogo;
        internal TextBlock TrayHost;
        internal Image Close1;
        internal Grid ShowHideGrid1;
        internal ToggleButton ShowHideToggleButton1;
        internal Grid AllToolsGrid;
        internal Grid ToolsGrid;
        internal Grid ToolGrid;
        internal RadioButton Pen;
        internal Border PenBorder;
        internal RadioButton HighLighter1;
        internal Border HighLighterBorder1;
        internal RadioButton Eraser;
        internal Border EraserBorder;
        internal Border GrayLine11;
        internal RadioButton AddText1;
        internal Border AddTextBorder1;
        internal Border GrayLine21;
        /// <summary>
        /// The new modifier hides the window's inherited Cursor property. Inside this class, Cursor
        /// means this RadioButton, so the mouse cursor must be set through base.Cursor.
        /// </summary>
        internal new RadioButton Cursor;
        internal Border CursorBorder;
        internal Grid ShapeGrid1;
        internal RadioButton Shape1;
        internal Border ShapeBorder1;
        internal StackPanel FillButton1;
        internal StackPanel OpacitySliderStackPanel1;
        internal Border OpacitySliderBorder1;
        internal Slider opacitySlider1;
        internal TextBox textBoxOpacity1;
        internal TextBlock percentage1;
        internal Grid ColourGrid1;
        internal Button SizeDropDownButton1;
        internal Border SizeDropDownBorder1;
        internal Button ColourDropDownButton1;
        internal Border ColorBorder1;
        internal Border PenDropDownButtonBr1;
        internal Grid ButtonGrid1;
        internal RadioButton RadioEditButton1;
        internal Border EditBorder1;
        internal Button CaptureButton1;
        internal Button ClearButton1;
        internal Popup ColorPopUp1;
        internal Grid ColorPopUpGrid1;
        internal ListBox ColorList1;
        internal Popup SizePopUp1;
        internal Grid SizePopUpGrid1;
        internal ListBox SizeList1;
        internal Popup TextFeaturePopUp1;
        internal ToolBar AddTextToolBar1;
        internal ComboBox cmbFontFamily1;
        internal ComboBox cmbFontSize1;
        internal ToggleButton btnBold1;
        internal ToggleButton btnItalic1;
        internal ToggleButton btnUnderline1;
        internal ToggleButton btnLeftAlign00;
        internal ToggleButton btnCenterAlign11;
        internal ToggleButton btnRightAlign22;
        internal Popup ShapePopUp1;
        internal Grid ShapePopUpGrid1;
        internal ListBox ShapeList1;

        /// <summary>
        /// Creates each element and subscribes its handlers in the same step. Any later change to
        /// Value or IsChecked on these controls will therefore raise ValueChanged or Checked into
        /// those handlers. The window-level events are subscribed first, before any child element
        /// exists.
        /// </summary>
        public void InitializeComponent()
        {
            ToastPopUpNew_Window = this;
            ToastPopUpNew_Window.Loaded += Window_Loaded;
            ToastPopUpNew_Window.Closed += ToastPopUpNew_Window_Closed;
            ToastPopUpNew_Window.SizeChanged += ToastPopUpNew_Window_SizeChanged;
            ToastPopUpNew_Window.LocationChanged += ToastPopUpNew_Window_LocationChanged;
            ToastPopUpNew_Window.MouseEnter += ToastPopUpNew_Window_MouseEnter;
            ToastPopUpNew_Window.MouseLeave += ToastPopUpNew_Window_MouseLeave;
            ToastPopUpNew_Window.MouseLeftButtonDown += Window_MouseLeftButtonDown;

            MainToastPopupGrid = new Grid();
            Content = MainToastPopupGrid;
            ToastStackPanel = new StackPanel();
            ExtraSpace = new Grid();
            ToastTitlebarBorder = new Border();
            ToastTitlebar = new Grid();

            MinimizeIcon = new Image();
            MinimizeIcon.MouseEnter += MinimizeIcon_MouseEnter;
            MinimizeIcon.MouseLeave += MinimizeIcon_MouseLeave;
            MinimizeIcon.MouseLeftButtonDown += MinimizeIcon_MouseLeftButtonDown;

            CloseIcon = new Image();
            CloseIcon.MouseEnter += CloseIcon_MouseEnter_1;
            CloseIcon.MouseLeave += CloseIcon_MouseLeave_1;
            CloseIcon.MouseLeftButtonDown += CloseIcon_MouseLeftButtonDown;

            UsernameDisplayStack = new StackPanel();
            UsernameDisplayStack.MouseEnter += UsernameDisplayStack_MouseEnter;
            Dot = new Ellipse();
            UsernameForDisplayLabel = new TextBlock();

            LogoutMenu = new Menu();
            LogoutMenu.MouseEnter += LogoutMenu_MouseEnter;
            LogoutMenu.MouseLeave += LogoutMenu_MouseLeave;

            LogoutArrow = new Image();
            LogoutArrow.MouseEnter += LogoutArrow_MouseEnter;
            LogoutArrow.MouseLeave += LogoutArrow_MouseLeave;

            SendErrorReportMenu = new MenuItem();
            SendErrorReportMenu.Click += SendErrorReportMenu_Click;
            AboutRemotePC1 = new MenuItem();
            AboutRemotePC1.Click += AboutRemotePC_Click;
            logoutStripMenuItem = new MenuItem();
            logoutStripMenuItem.Click += LogoutMenuItem_Click;

            WhiteBoardGridBorder = new Border();
            WhiteBoardGrid = new Grid();
            MainGridHost = new Grid();
            ShowHideGrid = new Grid();

            ShowHideToggleButton = new ToggleButton();
            ShowHideToggleButton.Checked += ShowHideToggleButton_Checked;
            ShowHideToggleButton.Unchecked += ShowHideToggleButton_Unchecked;
            ShowHideToggleButton.MouseEnter += PopUp_MouseEnter;
            ShowHideToggleButton.MouseLeave += PopUp_MouseLeave;

            AllToolsGridHost = new Grid();
            ToolsGridHost = new Grid();
            ToolGridHost = new Grid();

            PenHost = new RadioButton();
            PenHost.MouseEnter += PopUp_MouseEnter;
            PenHost.MouseLeave += PopUp_MouseLeave;
            PenHost.Click += PenHost_Click;
            PenBorderHost = new Border();

            HighLighter = new RadioButton();
            HighLighter.Click += HighLighter_Click;
            HighLighter.MouseEnter += PopUp_MouseEnter;
            HighLighter.MouseLeave += PopUp_MouseLeave;
            HighLighterBorder = new Border();

            EraserHost = new RadioButton();
            EraserHost.Click += EraserHost_Click;
            EraserHost.MouseEnter += PopUp_MouseEnter;
            EraserHost.MouseLeave += PopUp_MouseLeave;
            EraserBorderHost = new Border();

            GrayLine1 = new Border();

            AddText = new RadioButton();
            AddText.Click += AddText_Click;
            AddText.MouseEnter += PopUp_MouseEnter;
            AddText.MouseLeave += PopUp_MouseLeave;
            AddTextBorder = new Border();

            GrayLine2 = new Border();

            CursorHost = new RadioButton();
            CursorHost.MouseEnter += PopUp_MouseEnter;
            CursorHost.MouseLeave += PopUp_MouseLeave;
            CursorHost.Click += CursorHost_Click;
            CursorBorderHost = new Border();

            ShapeGrid = new Grid();
            Shape = new RadioButton();
            Shape.Click += Shape_Click;
            Shape.MouseEnter += PopUp_MouseEnter;
            Shape.MouseLeave += PopUp_MouseLeave;
            ShapeBorder = new Border();

            FillButton = new StackPanel();
            ToggleButton fillShapeToggle = new ToggleButton();
            fillShapeToggle.MouseEnter += PopUp_MouseEnter;
            fillShapeToggle.MouseLeave += PopUp_MouseLeave;
            fillShapeToggle.Checked += FillShape_Checked;
            fillShapeToggle.Unchecked += FillShape_Unchecked;
            FillButton.Children.Add(fillShapeToggle);

            OpacitySliderStackPanel = new StackPanel();
            OpacitySliderBorder = new Border();
            opacitySlider = new Slider();
            opacitySlider.ValueChanged += opacitySlider_ValueChanged;
            opacitySlider.MouseEnter += PopUp_MouseEnter;
            opacitySlider.MouseLeave += PopUp_MouseLeave;
            textBoxOpacity = new TextBox();
            percentage = new TextBlock();

            ShapeAndColourBorder = new Border();

            SizeDropDownButton = new Button();
            SizeDropDownButton.Click += SizeDropDownButton_Click;
            SizeDropDownButton.MouseEnter += PopUp_MouseEnter;
            SizeDropDownButton.MouseLeave += PopUp_MouseLeave;
            SizeDropDownBorder = new Border();

            ColourDropDownButton = new Button();
            ColourDropDownButton.Click += ColorDropDownButton_Click;
            ColourDropDownButton.MouseEnter += PopUp_MouseEnter;
            ColourDropDownButton.MouseLeave += PopUp_MouseLeave;
            ColorBorder = new Border();

            PenDropDownButtonBr = new Border();
            ButtonGrid = new Grid();

            RadioEditButton = new RadioButton();
            RadioEditButton.Click += EditButton_Click;
            RadioEditButton.MouseEnter += PopUp_MouseEnter;
            RadioEditButton.MouseLeave += PopUp_MouseLeave;
            EditBorder = new Border();

            CaptureButton = new Button();
            CaptureButton.Click += Capture_Click;
            CaptureButton.MouseEnter += PopUp_MouseEnter;
            CaptureButton.MouseLeave += PopUp_MouseLeave;

            ClearButton = new Button();
            ClearButton.Click += Clear_Click;
            ClearButton.MouseEnter += PopUp_MouseEnter;
            ClearButton.MouseLeave += PopUp_MouseLeave;

            CloseButtonGrid = new Border();
            HostToolbarClose = new Image();
            HostToolbarClose.MouseEnter += PopUp_MouseEnter;
            HostToolbarClose.MouseLeave += PopUp_MouseLeave;
            HostToolbarClose.MouseLeftButtonDown += HostToolbarClose_MouseLeftButtonDown;

            ToastPopUpBorder = new Border();
            MainGrid = new Border();
            TextBoxShortDescription = new TextBlock();

            ShowViewer1Toastpop = new Border();
            Viewer1 = new TextBlock();
            Viewer1CloseButton = new Image();
            Viewer1CloseButton.MouseLeftButtonDown += Viewer1CloseButton_MouseLeftButtonDown;
            Viewer1CloseButton.MouseEnter += Viewer1CloseButton_MouseEnter;
            Viewer1CloseButton.MouseLeave += Viewer1CloseButton_MouseLeave;

            ShowViewer2Toastpop = new Border();
            Viewer2 = new TextBlock();
            Viewer2CloseButton = new Image();
            Viewer2CloseButton.MouseLeftButtonDown += Viewer2CloseButton_MouseLeftButtonDown;
            Viewer2CloseButton.MouseEnter += Viewer2CloseButton_MouseEnter;
            Viewer2CloseButton.MouseLeave += Viewer2CloseButton_MouseLeave;

            ShowViewerViewAllToastpop = new StackPanel();
            Viewer3Border = new Border();
            Viewer3 = new TextBlock();
            Viewer3.MouseLeftButtonDown += Viewer3ViewAllLabel_MouseLeftButtonDown;
            Viewer3ViewAllLabel = new TextBlock();
            Viewer3ViewAllLabel.MouseEnter += Viewer3ViewAllLabel_MouseEnter;
            Viewer3ViewAllLabel.MouseLeave += Viewer3ViewAllLabel_MouseLeave;
            Viewer3ViewAllLabel.MouseLeftButtonDown += Viewer3ViewAllLabel_MouseLeftButtonDown;

            Sidebar = new Border();
            ChatButton = new Image();
            ChatButton.MouseLeftButtonDown += ChatButton_MouseLeftButtonDown;
            ChatButton.MouseEnter += Viewer1CloseButton_MouseEnter;
            ChatButton.MouseLeave += Viewer1CloseButton_MouseLeave;

            LessThanSymbol = new Image();
            LessThanSymbol.MouseLeftButtonDown += Image_MouseLeftButtonDown;

            LogoSymbol = new Image();
            LogoSymbol.MouseLeftButtonDown += Image_MouseLeftButtonDown;
            LogoSymbol.MouseEnter += LogoSymbol_MouseEnter;
            LogoSymbol.MouseLeave += LogoSymbol_MouseLeave;

            HostWhiteboardToolbarIcon = new Image();
            HostWhiteboardToolbarIcon.MouseLeftButtonDown += WhiteBoardButton_Click;
            HostWhiteboardToolbarIcon.MouseEnter += Viewer1CloseButton_MouseEnter;
            HostWhiteboardToolbarIcon.MouseLeave += Viewer1CloseButton_MouseLeave;

            PressedHostWhiteboardToolbarIcon = new Image();
            PressedHostWhiteboardToolbarIcon.MouseLeftButtonDown += WhiteBoardButton_Click;
            PressedHostWhiteboardToolbarIcon.MouseEnter += Viewer1CloseButton_MouseEnter;
            PressedHostWhiteboardToolbarIcon.MouseLeave += Viewer1CloseButton_MouseLeave;

            ColorPopUp = new Popup();
            ColorPopUp.MouseEnter += PopUp_MouseEnter;
            ColorPopUp.MouseLeave += PopUp_MouseLeave;
            ColorPopUpGrid = new Grid();
            colorList = new ListBox();
            colorList.SelectionChanged += colorList_SelectionChanged;

            SizePopUp = new Popup();
            SizePopUp.MouseEnter += PopUp_MouseEnter;
            SizePopUp.MouseLeave += PopUp_MouseLeave;
            SizePopUpGrid = new Grid();
            SizeList = new ListBox();
            SizeList.SelectionChanged += SizeList_SelectionChanged;

            TextFeaturePopUp = new Popup();
            TextFeaturePopUp.MouseEnter += PopUp_MouseEnter;
            TextFeaturePopUp.MouseLeave += PopUp_MouseLeave;
            AddTextToolBar = new ToolBar();
            cmbFontFamily = new ComboBox();
            cmbFontFamily.SelectionChanged += cmbFontFamily_SelectionChanged;
            cmbFontSize = new ComboBox();
            cmbFontSize.SelectionChanged += cmbFontSize_SelectionChanged;
            btnBold = new ToggleButton();
            btnBold.Click += btnBold_Click;
            btnItalic = new ToggleButton();
            btnItalic.Click += btnItalic_Click;
            btnUnderline = new ToggleButton();
            btnUnderline.Click += btnUnderline_Click;
            btnLeftAlign0 = new ToggleButton();
            btnLeftAlign0.Click += btnAlign_Click;
            btnCenterAlign1 = new ToggleButton();
            btnCenterAlign1.Click += btnAlign_Click;
            btnRightAlign2 = new ToggleButton();
            btnRightAlign2.Click += btnAlign_Click;

            ShapePopUp = new Popup();
            ShapePopUp.MouseEnter += PopUp_MouseEnter;
            ShapePopUpGrid = new Grid();
            ShapeList = new ListBox();
            ShapeList.SelectionChanged += ShapeList_SelectionChanged;

            WBoardGrid = new Border();
            HeaderGrid = new Grid();
            RemotePCLogo = new Image();
            TrayHost = new TextBlock();

            Close1 = new Image();
            Close1.MouseLeftButtonDown += Image_MouseLeftButtonDown_1;
            Close1.MouseEnter += PopUp_MouseEnter;
            Close1.MouseLeave += PopUp_MouseLeave;

            ShowHideGrid1 = new Grid();
            ShowHideToggleButton1 = new ToggleButton();
            ShowHideToggleButton1.MouseEnter += PopUp_MouseEnter;
            ShowHideToggleButton1.MouseLeave += PopUp_MouseLeave;
            ShowHideToggleButton1.Checked += ShowHideToggleButton_Checked;
            ShowHideToggleButton1.Unchecked += ShowHideToggleButton_Unchecked;

            AllToolsGrid = new Grid();
            ToolsGrid = new Grid();
            ToolGrid = new Grid();

            Pen = new RadioButton();
            Pen.MouseEnter += PopUp_MouseEnter;
            Pen.MouseLeave += PopUp_MouseLeave;
            Pen.Click += PenHost_Click1;
            PenBorder = new Border();

            HighLighter1 = new RadioButton();
            HighLighter1.Click += HighLighter_Click1;
            HighLighter1.MouseEnter += PopUp_MouseEnter;
            HighLighter1.MouseLeave += PopUp_MouseLeave;
            HighLighterBorder1 = new Border();

            Eraser = new RadioButton();
            Eraser.Click += EraserHost_Click1;
            Eraser.MouseEnter += PopUp_MouseEnter;
            Eraser.MouseLeave += PopUp_MouseLeave;
            EraserBorder = new Border();

            GrayLine11 = new Border();

            AddText1 = new RadioButton();
            AddText1.Click += AddText_Click1;
            AddText1.MouseEnter += PopUp_MouseEnter;
            AddText1.MouseLeave += PopUp_MouseLeave;
            AddTextBorder1 = new Border();

            GrayLine21 = new Border();

            Cursor = new RadioButton();
            Cursor.Click += CursorHost_Click1;
            Cursor.MouseEnter += PopUp_MouseEnter;
            Cursor.MouseLeave += PopUp_MouseLeave;
            CursorBorder = new Border();

            ShapeGrid1 = new Grid();
            Shape1 = new RadioButton();
            Shape1.Click += Shape_Click1;
            Shape1.MouseEnter += PopUp_MouseEnter;
            Shape1.MouseLeave += PopUp_MouseLeave;
            ShapeBorder1 = new Border();

            FillButton1 = new StackPanel();
            ToggleButton fillShapeToggle1 = new ToggleButton();
            fillShapeToggle1.MouseEnter += PopUp_MouseEnter;
            fillShapeToggle1.MouseLeave += PopUp_MouseLeave;
            fillShapeToggle1.Checked += FillShape_Checked;
            fillShapeToggle1.Unchecked += FillShape_Unchecked;
            FillButton1.Children.Add(fillShapeToggle1);

            OpacitySliderStackPanel1 = new StackPanel();
            OpacitySliderBorder1 = new Border();
            opacitySlider1 = new Slider();
            opacitySlider1.ValueChanged += opacitySlider_ValueChanged;
            opacitySlider1.MouseEnter += PopUp_MouseEnter;
            opacitySlider1.MouseLeave += PopUp_MouseLeave;
            textBoxOpacity1 = new TextBox();
            percentage1 = new TextBlock();

            ColourGrid1 = new Grid();

            SizeDropDownButton1 = new Button();
            SizeDropDownButton1.Click += SizeDropDownButton_Click1;
            SizeDropDownButton1.MouseEnter += PopUp_MouseEnter;
            SizeDropDownButton1.MouseLeave += PopUp_MouseLeave;
            SizeDropDownBorder1 = new Border();

            ColourDropDownButton1 = new Button();
            ColourDropDownButton1.Click += ColorDropDownButton_Click1;
            ColourDropDownButton1.MouseEnter += PopUp_MouseEnter;
            ColourDropDownButton1.MouseLeave += PopUp_MouseLeave;
            ColorBorder1 = new Border();

            PenDropDownButtonBr1 = new Border();
            ButtonGrid1 = new Grid();

            RadioEditButton1 = new RadioButton();
            RadioEditButton1.Click += EditButton_Click1;
            RadioEditButton1.MouseEnter += PopUp_MouseEnter;
            RadioEditButton1.MouseLeave += PopUp_MouseLeave;
            EditBorder1 = new Border();

            CaptureButton1 = new Button();
            CaptureButton1.Click += Capture_Click;
            CaptureButton1.MouseEnter += PopUp_MouseEnter;
            CaptureButton1.MouseLeave += PopUp_MouseLeave;

            ClearButton1 = new Button();
            ClearButton1.Click += Clear_Click;
            ClearButton1.MouseEnter += PopUp_MouseEnter;
            ClearButton1.MouseLeave += PopUp_MouseLeave;

            ColorPopUp1 = new Popup();
            ColorPopUp1.MouseEnter += PopUp_MouseEnter;
            ColorPopUp1.MouseLeave += PopUp_MouseLeave;
            ColorPopUpGrid1 = new Grid();
            ColorList1 = new ListBox();
            ColorList1.SelectionChanged += colorList_SelectionChanged;

            SizePopUp1 = new Popup();
            SizePopUp1.MouseEnter += PopUp_MouseEnter;
            SizePopUp1.MouseLeave += PopUp_MouseLeave;
            SizePopUpGrid1 = new Grid();
            SizeList1 = new ListBox();
            SizeList1.SelectionChanged += SizeList_SelectionChanged;

            TextFeaturePopUp1 = new Popup();
            TextFeaturePopUp1.MouseEnter += PopUp_MouseEnter;
            TextFeaturePopUp1.MouseLeave += PopUp_MouseLeave;
            AddTextToolBar1 = new ToolBar();
            cmbFontFamily1 = new ComboBox();
            cmbFontFamily1.SelectionChanged += cmbFontFamily_SelectionChanged;
            cmbFontSize1 = new ComboBox();
            cmbFontSize1.SelectionChanged += cmbFontSize_SelectionChanged;
            btnBold1 = new ToggleButton();
            btnBold1.Click += btnBold_Click;
            btnItalic1 = new ToggleButton();
            btnItalic1.Click += btnItalic_Click;
            btnUnderline1 = new ToggleButton();
            btnUnderline1.Click += btnUnderline_Click;
            btnLeftAlign00 = new ToggleButton();
            btnLeftAlign00.Click += btnAlign_Click;
            btnCenterAlign11 = new ToggleButton();
            btnCenterAlign11.Click += btnAlign_Click;
            btnRightAlign22 = new ToggleButton();
            btnRightAlign22.Click += btnAlign_Click;

            ShapePopUp1 = new Popup();
            ShapePopUp1.MouseEnter += PopUp_MouseEnter;
            ShapePopUpGrid1 = new Grid();
            ShapeList1 = new ListBox();
            ShapeList1.SelectionChanged += ShapeList_SelectionChanged;
        }
    }
}
