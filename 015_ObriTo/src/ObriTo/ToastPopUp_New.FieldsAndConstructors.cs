/*
 * Builds a small window that sits in the bottom-right corner of the desktop working area and also
 * holds the drawing settings a whiteboard uses: default tool, shape, opacity, font, colors, pen
 * and eraser sizes, and shape icons. Each constructor sets the window width, moves the window into
 * the corner and fills its description text from plain text, inline runs or group messages read
 * from RPCSettings.ini. Each constructor then checks the background STA threads for
 * WaitForOpenWhiteBoardEvent and WaitEndSessionEvent, and all but the text-and-type overload also
 * check the thread for ViewerWhiteBoardReadEvent. A new thread is started only when the stored one
 * is null or has finished. The text-and-type overload can also start a 10-second timer that
 * refreshes the connected-machine list while other viewers are connected.
 */
namespace ObriTo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization.Json;
    using System.Threading;
    using System.Web;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// The name suggests its origin from Windows Phone, akin to 
    /// the standard "tile" but floated on the bottom-right corner.
    /// </summary>
    public partial class ToastPopUp_New : Window
    {
        /// <summary>
        /// Holds the class name as a string taken from typeof, so the value follows the type if the
        /// class is renamed.
        /// </summary>
        private readonly string name = typeof(ToastPopUp_New).Name;
        /// <summary>
        /// volatile only makes each read of this reference see the latest write. It adds no locking
        /// by itself, so any mutual exclusion comes from code that locks on this object.
        /// </summary>
        private volatile object lockObject = new object();

        /// <summary>
        /// The Global\ prefix is the Windows form for kernel object names that are visible across
        /// all sessions. This field only builds that name string.
        /// </summary>
        private string WhiteBoardToolEvent = @"Global\" + "WH_RPCWhiteboardToolEvent";
        private string cursor = string.Empty; //Default cursor.Set Selected Tool       
        /// <summary>
        /// Starts as an empty string, not null, so no tool counts as chosen until something assigns
        /// it.
        /// </summary>
        private string toolSelected = string.Empty;
        //Setting structure 
        private IniFile ini = new IniFile("RPCSettings.ini");
        /// <summary>
        /// Reads and writes RPCWhiteboard.txt through the same IniFile type used for
        /// RPCSettings.ini, so that file is handled through IniFile in the same way as the settings
        /// file.
        /// </summary>
        private IniFile json = new IniFile("RPCWhiteboard.txt");

        //Design Panel properties
        private DisplayConnectedViewerWindow launchWindow = DisplayConnectedViewerWindow.Instance;
        /// <summary>
        /// This is a list of pairs rather than a dictionary, so the same key may appear more than
        /// once and insertion order is kept.
        /// </summary>
        public List<KeyValuePair<string, string>> MachineListDict = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Starts as an empty list, so readers can enumerate it before any viewer has been added.
        /// </summary>
        private List<ConnectedViewerMachineModel> _ConnectedViewerListData = new List<ConnectedViewerMachineModel>();
        //value set of Dimensional Objects
        public string style = "Cursor";
        /// <summary>
        /// The Host fields repeat the defaults of the common values below: shape "0", opacity 1,
        /// alignment "0", Arial and size 18. Changing one set does not change the other.
        /// </summary>
        public string shapeHost = "0";
        /// <summary>
        /// WPF opacity runs from 0 to 1, so 1 draws shapes fully opaque.
        /// </summary>
        public double ShapeOpacityHost = 1;
        public string tAlignmentHost = "0";
        public string tFontHost = "Arial";
        public int tSizeHost = 18;
        //common values
        public string tool = "0";
        public string shape = "0";
        /// <summary>
        /// Drawn objects are keyed by a string. Dictionary.Add throws on a repeated key, while the
        /// indexer silently replaces the old entry.
        /// </summary>
        public Dictionary<string, XShape> Objects = new Dictionary<string, XShape>();
        /// <summary>
        /// Starts true, so no drawing counts as in progress before the first stroke begins.
        /// </summary>
        public bool IsDrawEnded = true;
        public double ShapeOpacity = 1;
        public string tAlignment = "0"; /// 0- left, 1-center, 2-right
        public string tFont = "Arial";
        public int tSize = 18;
        //end of design panel properties

        List<SolidColorBrush> solidColorList = new List<SolidColorBrush> { (SolidColorBrush)new BrushConverter().ConvertFrom("#FF0000"), //red
            (SolidColorBrush)new BrushConverter().ConvertFrom("#FF7D00"), //orange
            (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFF00"), //yellow
             (SolidColorBrush)new BrushConverter().ConvertFrom("#7DFF00"), //yellow-green
            (SolidColorBrush)new BrushConverter().ConvertFrom("#00FF00"), //lime
             (SolidColorBrush)new BrushConverter().ConvertFrom("#00FF7D"), //lime-green
        (SolidColorBrush)new BrushConverter().ConvertFrom("#00FFFF"), //aqua
         (SolidColorBrush)new BrushConverter().ConvertFrom("#007DFF"), //dodger blue
        (SolidColorBrush)new BrushConverter().ConvertFrom("#0000FF"), //blue
         (SolidColorBrush)new BrushConverter().ConvertFrom("#7D00FF"),  //violet
         (SolidColorBrush)new BrushConverter().ConvertFrom("#FF00FF"),  //magenta
        (SolidColorBrush)new BrushConverter().ConvertFrom("#FF007D"),  //crimson
        (SolidColorBrush)new BrushConverter().ConvertFrom("#000000"), //black
        (SolidColorBrush)new BrushConverter().ConvertFrom("#555555"),
         (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF")
        };
        //Color Dimensions
        List<SizeItem> sizeItemList = new List<SizeItem>{
            new SizeItem{diameter=3,margin=10,value=2},new SizeItem{diameter=5,margin=9,value=4},
            new SizeItem{diameter=8, margin=8,value=6},new SizeItem{diameter=10,margin=7,value=8},
            new SizeItem{diameter=12,margin=6,value=10},new SizeItem{diameter=13,margin=5,value=12}
        };
        /// <summary>
        /// Holds twelve icon paths in a fixed order. Inserting or removing an entry shifts the
        /// index of every later icon.
        /// </summary>
        List<String> ShapeItemListPNG = new List<String> {@"\Resources\NewWhiteBoard\circle.png",@"\Resources\NewWhiteBoard\square.png",
            @"\Resources\NewWhiteBoard\triangle.png", @"\Resources\NewWhiteBoard\arrow-02.png", @"\Resources\NewWhiteBoard\arrow.png",
            @"\Resources\NewWhiteBoard\line.png", @"\Resources\NewWhiteBoard\triangle-03.png", @"\Resources\NewWhiteBoard\pentagon.png",
            @"\Resources\NewWhiteBoard\hexagon.png", @"\Resources\NewWhiteBoard\star.png", @"\Resources\NewWhiteBoard\diamond.png",@"\Resources\NewWhiteBoard\shape.png"
        };

        /// <summary>
        /// Uses the same six diameter and margin pairs as the pen sizes, but maps them to 5 through
        /// 30 in steps of 5, where the pen uses 2 through 12 in steps of 2.
        /// </summary>
        List<SizeItem> eraserSizeItemList = new List<SizeItem>{
            new SizeItem{diameter=3,margin=10, value=5},new SizeItem{diameter=5,margin=9, value=10},
            new SizeItem{diameter=8,margin=8,value=15},new SizeItem{diameter=10,margin=7,value=20},
            new SizeItem{diameter=12,margin=6,value=25},new SizeItem{diameter=13,margin=5,value=30}
        };

        /// <summary>
        /// Parameterless constructor. It loads the layout, arranges the toast, pins the window to
        /// the corner, creates the canvas if needed and then checks all three worker threads in
        /// turn.
        /// </summary>
        public ToastPopUp_New()
        {
            // Runs before the positioning below, so that Width and Height come from the loaded
            // layout when the corner position is computed.
            InitializeComponent();
            ArrangeToast();
            // WorkArea is the desktop minus the taskbar. Subtracting the window size from its
            // right and bottom edges pins the window to the corner: with a 1920 by 1040 work area
            // and a 370 wide window, Left is 1920 - 370 = 1550.
            var desktopWorkingArea = System.Windows.SystemParameters.WorkArea;
            this.Left = desktopWorkingArea.Right - this.Width;
            this.Top = desktopWorkingArea.Bottom - this.Height;
            // This constructor does not assign workleftArea, so CollapsedLeft is whatever
            // workleftArea already holds plus 300.
            this.CollapsedLeft = this.workleftArea + 300;
            // Screenleft and ScreenTop record the same on-screen corner position as Left and Top
            // at this moment.
            this.Screenleft = desktopWorkingArea.Right - this.Width;
            this.ScreenTop = desktopWorkingArea.Bottom - this.Height;

            // The canvas is created only when Whiteboard is still null, and it receives this
            // window in its constructor.
            if (Whiteboard == null)
            {
                Whiteboard = new WhiteboardCanvas(this);
            }
            // Every worker thread below follows one rule. A new thread replaces the stored one
            // only when it is null or no longer alive, so a thread that is still running is left
            // alone and never started twice.
            try
            {
                if (WhiteBoardToolThread != null)
                {
                    if (!WhiteBoardToolThread.IsAlive)
                    {
                        WhiteBoardToolThread = new Thread(new ThreadStart(ViewerWhiteBoardReadEvent));
                        // SetApartmentState must be called before Start, because it cannot be
                        // changed once the thread runs. STA is the apartment WPF needs on any
                        // thread that creates or owns UI objects.
                        WhiteBoardToolThread.SetApartmentState(ApartmentState.STA);
                        WhiteBoardToolThread.Start();
                        // Initialize runs only on a branch that has just started a new tool
                        // thread, and each branch passes its own number.
                        Initialize(1);
                    }
                }
                else
                {
                    WhiteBoardToolThread = new Thread(new ThreadStart(ViewerWhiteBoardReadEvent));
                    WhiteBoardToolThread.SetApartmentState(ApartmentState.STA);
                    WhiteBoardToolThread.Start();
                    Initialize(2);
                }
            }
            catch (Exception)
            {
            }

            // Exceptions from starting the tool thread or from Initialize are dropped by the empty
            // catch above without logging, so construction continues with the next thread.
            try
            {
                // Applies the same null-or-finished check to the thread that runs
                // WaitForOpenWhiteBoardEvent. Failures here are written to the suite log instead
                // of being dropped.
                if (WhiteBoardEventThread != null)
                {
                    if (!WhiteBoardEventThread.IsAlive)
                    {
                        WhiteBoardEventThread = new Thread(new ThreadStart(WaitForOpenWhiteBoardEvent));
                        WhiteBoardEventThread.SetApartmentState(ApartmentState.STA);
                        WhiteBoardEventThread.Start();
                    }
                }
                else
                {
                    WhiteBoardEventThread = new Thread(new ThreadStart(WaitForOpenWhiteBoardEvent));
                    WhiteBoardEventThread.SetApartmentState(ApartmentState.STA);
                    WhiteBoardEventThread.Start();
                }


            }
            catch (Exception ex1)
            {
                RPCSuiteLog.WriteLogFile("Exception @ WhiteBoardEventThread -ToastPopUp_New [" + ex1.ToString() + "]");
            }

            try
            {
                // The third worker, WaitEndSessionEvent, is started under the same rule and has
                // its own try block, so a failure here does not undo the two threads already
                // started.
                if (EndSessionEventThread != null)
                {
                    if (!EndSessionEventThread.IsAlive)
                    {
                        EndSessionEventThread = new Thread(new ThreadStart(WaitEndSessionEvent));
                        EndSessionEventThread.SetApartmentState(ApartmentState.STA);
                        EndSessionEventThread.Start();
                    }
                }
                else
                {
                    EndSessionEventThread = new Thread(new ThreadStart(WaitEndSessionEvent));
                    EndSessionEventThread.SetApartmentState(ApartmentState.STA);
                    EndSessionEventThread.Start();
                }
            }
            catch (Exception ex1)
            {
                RPCSuiteLog.WriteLogFile("Exception @ EndSessionEventThread - ToastPopUp_New [" + ex1.ToString() + "]");
            }
        }

        /// <summary>
        /// Text-and-type overload. It chains to the title and notification type constructor, then
        /// shows a group message, a remote-access message or a custom message and may start a
        /// refresh timer. Unlike the other overloads it never starts the tool thread or calls
        /// Initialize.
        /// </summary>
        public ToastPopUp_New(string title, string text, NotificationType notificationType, RemotePCSuit MainUI, bool isManyToOne = false, bool bCustomMessage = false, bool linux = false)
            : this(title, notificationType)
        {
            this.rpcSuit = MainUI;
            if (Whiteboard == null)
            {
                Whiteboard = new WhiteboardCanvas(this);
            }
            // Width is set before the position is computed, so Left uses 370: with a 1366 wide
            // work area, Left becomes 1366 - 370 = 996.
            this.Width = 370;
            wcp = null;
            // Writes the raw toast text to RPCSettings.ini through ini.Write, with
            // "WhiteBoardCapturePopUp" and "0" as the other arguments.
            ini.Write("WhiteBoardCapturePopUp", "0", text);
            Rect desktopWorkingArea = System.Windows.SystemParameters.WorkArea;
            // The chained assignment gives workleftArea and Left the same corner value. This
            // overload does not set CollapsedLeft.
            this.Left = this.workleftArea = desktopWorkingArea.Right - this.Width;
            this.Top = desktopWorkingArea.Bottom - this.Height;
            // The non-custom branch further down overwrites this text, so the text set here, or a
            // group message from the switch, stays visible only when bCustomMessage is true.
            TextBoxShortDescription.Text = text;

            // Shortened names go to Text and full names to ToolTip. All four start empty, so a
            // missing ini entry gives blank names rather than null.
            string oldGroupName = string.Empty;
            string newGroupName = string.Empty;
            //Code Fix - A locally scoped variable 'oldGroupName' must be reassigned within a switch case block
            string fullOldGroupName = string.Empty;
            string fullNewGroupName = string.Empty;

            // Matches the exact text. Any other value, such as a viewer name, skips all three
            // cases and leaves the ini keys untouched.
            switch (text)
            {
                case "Group Create":

                    oldGroupName = ini.Read("Old Group Name", "Group Name");
                    // UrlDecode turns %20 and + back into spaces and restores other escaped
                    // characters before the name is measured or shown.
                    oldGroupName = HttpUtility.UrlDecode(oldGroupName);
                    if (!String.IsNullOrEmpty(oldGroupName))
                    {
                        fullOldGroupName = oldGroupName;
                        // A name longer than 10 characters is cut to its first 7 plus three dots,
                        // which keeps the result at 10. For example, "Engineering Team" (16
                        // characters) shows as "Enginee..." while the tooltip keeps the full name.
                        if (oldGroupName.Length > 10)
                            oldGroupName = oldGroupName.Substring(0, 7) + "...";

                        TextBoxShortDescription.ToolTip = ObriTo.Properties.strings.Strings_GroupName + " " + fullOldGroupName + " " + ObriTo.Properties.strings.Strings_GroupCreate + ".";
                        TextBoxShortDescription.Text = ObriTo.Properties.strings.Strings_GroupName + " " + oldGroupName + " " + ObriTo.Properties.strings.Strings_GroupCreate + ".";
                    }
                    // The key is deleted whether or not a name was found, so a later toast cannot
                    // show the same group again.
                    ini.DeleteKey("Old Group Name", "Group Name");

                    break;

                // The new name is read only when the old name is non-empty. If the old name is
                // empty, both names stay blank, but Text and ToolTip are still set, which gives a
                // message with empty name slots.
                case "Group Rename":

                    oldGroupName = ini.Read("Old Group Name", "Group Name");
                    oldGroupName = HttpUtility.UrlDecode(oldGroupName);
                    if (!String.IsNullOrEmpty(oldGroupName))
                    {
                        fullOldGroupName = oldGroupName;
                        if (oldGroupName.Length > 10)
                            oldGroupName = oldGroupName.Substring(0, 7) + "...";

                        newGroupName = ini.Read("New Group Name", "Group Name");
                        newGroupName = HttpUtility.UrlDecode(newGroupName);
                        if (!String.IsNullOrEmpty(newGroupName))
                        {
                            fullNewGroupName = newGroupName;
                            if (newGroupName.Length > 10)
                                newGroupName = newGroupName.Substring(0, 7) + "...";
                        }
                    }
                    TextBoxShortDescription.ToolTip = ObriTo.Properties.strings.Strings_Group + " " + fullOldGroupName + " " + ObriTo.Properties.strings.Strings_GroupRename + " " + fullNewGroupName + ".";
                    TextBoxShortDescription.Text = ObriTo.Properties.strings.Strings_Group + " " + oldGroupName + " " + ObriTo.Properties.strings.Strings_GroupRename + " " + newGroupName + ".";
                    // Both rename keys are removed, including the new-name key when it was never
                    // read because the old name was empty.
                    ini.DeleteKey("Old Group Name", "Group Name");
                    ini.DeleteKey("New Group Name", "Group Name");
                    break;

                // Delete always sets Text and ToolTip, using empty names when the ini file has
                // none.
                case "Group Delete":

                    oldGroupName = ini.Read("Old Group Name", "Group Name");
                    oldGroupName = HttpUtility.UrlDecode(oldGroupName);
                    if (!String.IsNullOrEmpty(oldGroupName))
                    {
                        fullOldGroupName = oldGroupName;
                        if (oldGroupName.Length > 10)
                            oldGroupName = oldGroupName.Substring(0, 7) + "...";
                    }

                    TextBoxShortDescription.ToolTip = ObriTo.Properties.strings.Strings_Group + " " + fullOldGroupName + " " + ObriTo.Properties.strings.String_HasBeenDeleted + ".";
                    TextBoxShortDescription.Text = ObriTo.Properties.strings.Strings_Group + " " + oldGroupName + " " + ObriTo.Properties.strings.String_HasBeenDeleted + ".";
                    ini.DeleteKey("Old Group Name", "Group Name");

                    break;

            }


            //adding for many to one
            if (isManyToOne)
            {// Check one other manytoone user or not
                // The viewer count comes back as a string. The timer starts only when that string
                // is neither empty nor "0".
                try
                {
                    string otherManyToOneConnection = this.GetClassicAndPerfConnectedViewersCount();
                    if (otherManyToOneConnection != "0" && !string.IsNullOrEmpty(otherManyToOneConnection))
                    {
                        // If (ClassicViewer + Perf.Viewer + RPC.Web > 0)
                        // Show toast
                        try
                        {
                            // The list refreshes once at once, with a null sender and null args,
                            // and then every 10 seconds. DispatcherTimer ticks on the dispatcher
                            // of the thread that created it, so the handler runs on that UI
                            // thread.
                            RefreshConnectedMachineList(null, null);
                            Timer = new System.Windows.Threading.DispatcherTimer();
                            Timer.Interval = TimeSpan.FromSeconds(10);
                            Timer.Tick += RefreshConnectedMachineList;
                            Timer.Start();
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception in running timer: " + ex.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ Refreshconnected list toast popup: " + ex.ToString());
                }
            }


            // A custom message keeps the text set earlier, centers it vertically, hides the
            // sidebar and narrows the grid to 370 to match the window width.
            if (bCustomMessage)
            {
                TextBoxShortDescription.VerticalAlignment = VerticalAlignment.Center;
                Sidebar.Visibility = Visibility.Collapsed;
                MainGrid.Width = 370;
            }
            else
            {
                string viewerConnectedString = text;
                // After trimming, the value "@RPCWeb" is replaced by a fixed localized string. The
                // ToolTip is left as it was, either empty or set by the group switch.
                if (viewerConnectedString.Trim() == "@RPCWeb")
                {
                    TextBoxShortDescription.Text = ObriTo.Properties.strings.String_RemotelyAccessedViaRPCViewerLite;
                }
                else
                {
                    // A viewer name longer than 13 characters becomes its first 11 plus two dots,
                    // 13 in total. For example, "WORKSTATION-0042" (16 characters) shows as
                    // "WORKSTATION..".
                    if (viewerConnectedString.Length > 13)
                    {
                        viewerConnectedString = viewerConnectedString.Substring(0, 11) + "..";
                    }
                    TextBoxShortDescription.Text = ObriTo.Properties.strings.String_RemotelyAccessedBy + " " + viewerConnectedString;
                    // The tooltip always shows the untruncated text after the localized prefix.
                    TextBoxShortDescription.ToolTip = ObriTo.Properties.strings.String_RemotelyAccessedBy + " " + text;
                }

                // The sidebar is shown for every non-custom message, including the "@RPCWeb" case.
                Sidebar.Visibility = Visibility.Visible;
            }

            try
            {
                // Only the open-whiteboard and end-session threads are checked here, under the
                // same null-or-finished rule as in the other constructors.
                if (WhiteBoardEventThread != null)
                {
                    if (!WhiteBoardEventThread.IsAlive)
                    {
                        WhiteBoardEventThread = new Thread(new ThreadStart(WaitForOpenWhiteBoardEvent));
                        WhiteBoardEventThread.SetApartmentState(ApartmentState.STA);
                        WhiteBoardEventThread.Start();
                    }
                }
                else
                {
                    WhiteBoardEventThread = new Thread(new ThreadStart(WaitForOpenWhiteBoardEvent));
                    WhiteBoardEventThread.SetApartmentState(ApartmentState.STA);
                    WhiteBoardEventThread.Start();
                }
            }
            catch (Exception ex1)
            {
                RPCSuiteLog.WriteLogFile("Exception @ WhiteBoardEventThread -ToastPopUp_New [" + ex1.ToString() + "]");
            }

            try
            {
                if (EndSessionEventThread != null)
                {
                    if (!EndSessionEventThread.IsAlive)
                    {
                        EndSessionEventThread = new Thread(new ThreadStart(WaitEndSessionEvent));
                        EndSessionEventThread.SetApartmentState(ApartmentState.STA);
                        EndSessionEventThread.Start();
                    }
                }
                else
                {
                    EndSessionEventThread = new Thread(new ThreadStart(WaitEndSessionEvent));
                    EndSessionEventThread.SetApartmentState(ApartmentState.STA);
                    EndSessionEventThread.Start();
                }

                // The username lookup shares a try block with the end-session thread, so an
                // exception while starting that thread also skips the avatar letter.
                string username = ini.Read("Username", "DesktopIconClick");
                if (!string.IsNullOrEmpty(username))
                {
                    // The IsNullOrEmpty check ensures Substring(0, 1) has at least one character.
                    // The label shows that first character uppercased and the tooltip the full
                    // name, so "operator" shows O.
                    UsernameForDisplayLabel.Text = username.Substring(0, 1).ToUpper();
                    UsernameForDisplayLabel.ToolTip = username;
                }
            }
            catch (Exception ex1)
            {
                RPCSuiteLog.WriteLogFile("Exception @ EndSessionEventThread - ToastPopUp_New [" + ex1.ToString() + "]");
            }
        }

        /// <summary>
        /// Inline-text overload with a hyperlink. It chains to the title-only constructor, uses a
        /// 300 wide window, appends the given inlines, sets up the hyperlink button and checks all
        /// three worker threads.
        /// </summary>
        public ToastPopUp_New(string title, List<Inline> textInlines, string hyperlinkText, ImageSource imageSource, object hyperlinkObjectForRaisedEvent = null)
            : this(title)
        {
            // A width of 300 places Left 300 units in from the right edge of the work area, and
            // CollapsedLeft below adds the same 300.
            this.Width = 300;


            //Hide the left symbol for custom window
            LessThanSymbol.Visibility = Visibility.Collapsed;
            LogoSymbol.Visibility = Visibility.Collapsed;

            var desktopWorkingArea = System.Windows.SystemParameters.WorkArea;
            this.Left = desktopWorkingArea.Right - this.Width;
            this.Top = desktopWorkingArea.Bottom - this.Height;
            // This overload does not assign workleftArea before this line, so CollapsedLeft is its
            // current value plus the 300 width.
            this.CollapsedLeft = this.workleftArea + 300;
            this.Screenleft = desktopWorkingArea.Right - this.Width;
            this.ScreenTop = desktopWorkingArea.Bottom - this.Height;

            if (Whiteboard == null)
            {
                Whiteboard = new WhiteboardCanvas(this);
            }
            // AddRange appends, so any inline content already in the description stays ahead of
            // the new runs.
            TextBoxShortDescription.Inlines.AddRange(textInlines);
            // SetHyperLinkButton receives only the link text. The object stored next defaults to
            // null when the caller passes none.
            SetHyperLinkButton(hyperlinkText);
            this.HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;

            try
            {
                // Initialize receives 3 when a finished tool thread is replaced and 4 when no
                // thread was stored.
                if (WhiteBoardToolThread != null)
                {
                    if (!WhiteBoardToolThread.IsAlive)
                    {
                        WhiteBoardToolThread = new Thread(new ThreadStart(ViewerWhiteBoardReadEvent));
                        WhiteBoardToolThread.SetApartmentState(ApartmentState.STA);
                        WhiteBoardToolThread.Start();
                        Initialize(3);
                    }
                }
                else
                {
                    WhiteBoardToolThread = new Thread(new ThreadStart(ViewerWhiteBoardReadEvent));
                    WhiteBoardToolThread.SetApartmentState(ApartmentState.STA);
                    WhiteBoardToolThread.Start();
                    Initialize(4);
                }
            }
            catch (Exception)
            {
            }

            try
            {
                if (WhiteBoardEventThread != null)
                {
                    if (!WhiteBoardEventThread.IsAlive)
                    {
                        WhiteBoardEventThread = new Thread(new ThreadStart(WaitForOpenWhiteBoardEvent));
                        WhiteBoardEventThread.SetApartmentState(ApartmentState.STA);
                        WhiteBoardEventThread.Start();
                    }
                }
                else
                {
                    WhiteBoardEventThread = new Thread(new ThreadStart(WaitForOpenWhiteBoardEvent));
                    WhiteBoardEventThread.SetApartmentState(ApartmentState.STA);
                    WhiteBoardEventThread.Start();
                }


            }
            catch (Exception ex1)
            {
                RPCSuiteLog.WriteLogFile("Exception @ WhiteBoardEventThread -ToastPopUp_New [" + ex1.ToString() + "]");
            }

            try
            {
                if (EndSessionEventThread != null)
                {
                    if (!EndSessionEventThread.IsAlive)
                    {
                        EndSessionEventThread = new Thread(new ThreadStart(WaitEndSessionEvent));
                        EndSessionEventThread.SetApartmentState(ApartmentState.STA);
                        EndSessionEventThread.Start();
                    }
                }
                else
                {
                    EndSessionEventThread = new Thread(new ThreadStart(WaitEndSessionEvent));
                    EndSessionEventThread.SetApartmentState(ApartmentState.STA);
                    EndSessionEventThread.Start();
                }

                // Builds the same first-letter avatar as the other overloads and skips it when the
                // ini value is missing or empty.
                string username = ini.Read("Username", "DesktopIconClick");
                if (!string.IsNullOrEmpty(username))
                {
                    UsernameForDisplayLabel.Text = username.Substring(0, 1).ToUpper();
                    UsernameForDisplayLabel.ToolTip = username;
                }
            }
            catch (Exception ex1)
            {
                RPCSuiteLog.WriteLogFile("Exception @ EndSessionEventThread - ToastPopUp_New [" + ex1.ToString() + "]");
            }
        }

        /// <summary>
        /// Inline-text overload with a notification type. It matches the image inline overload, but
        /// chains to the title and type constructor and keeps a 370 width.
        /// </summary>
        public ToastPopUp_New(string title, List<Inline> textInlines, string hyperlinkText, NotificationType notificationType, object hyperlinkObjectForRaisedEvent = null)
            : this(title, notificationType)
        {
            this.Width = 370;


            //Hide the left symbol for custom window
            LessThanSymbol.Visibility = Visibility.Collapsed;
            LogoSymbol.Visibility = Visibility.Collapsed;

            var desktopWorkingArea = System.Windows.SystemParameters.WorkArea;
            this.Left = desktopWorkingArea.Right - this.Width;
            this.Top = desktopWorkingArea.Bottom - this.Height;
            // 300 + 70 equals the 370 window width, so CollapsedLeft lies one full window width to
            // the right of workleftArea. workleftArea is not assigned in this overload.
            this.CollapsedLeft = this.workleftArea + 300 + 70;
            this.Screenleft = desktopWorkingArea.Right - this.Width;
            this.ScreenTop = desktopWorkingArea.Bottom - this.Height;
            if (Whiteboard == null)
            {
                Whiteboard = new WhiteboardCanvas(this);
            }
            // Here the hyperlink object is stored before the inlines and the button are set, the
            // reverse of the order used in the other hyperlink overloads.
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
            TextBoxShortDescription.Inlines.AddRange(textInlines);
            SetHyperLinkButton(hyperlinkText);

            try
            {
                // Initialize receives 5 when a finished tool thread is replaced and 6 when no
                // thread was stored.
                if (WhiteBoardToolThread != null)
                {
                    if (!WhiteBoardToolThread.IsAlive)
                    {
                        WhiteBoardToolThread = new Thread(new ThreadStart(ViewerWhiteBoardReadEvent));
                        WhiteBoardToolThread.SetApartmentState(ApartmentState.STA);
                        WhiteBoardToolThread.Start();
                        Initialize(5);
                    }
                }
                else
                {
                    WhiteBoardToolThread = new Thread(new ThreadStart(ViewerWhiteBoardReadEvent));
                    WhiteBoardToolThread.SetApartmentState(ApartmentState.STA);
                    WhiteBoardToolThread.Start();
                    Initialize(6);
                }
            }
            catch (Exception)
            {
            }

            try
            {
                if (WhiteBoardEventThread != null)
                {
                    if (!WhiteBoardEventThread.IsAlive)
                    {
                        WhiteBoardEventThread = new Thread(new ThreadStart(WaitForOpenWhiteBoardEvent));
                        WhiteBoardEventThread.SetApartmentState(ApartmentState.STA);
                        WhiteBoardEventThread.Start();
                    }
                }
                else
                {
                    WhiteBoardEventThread = new Thread(new ThreadStart(WaitForOpenWhiteBoardEvent));
                    WhiteBoardEventThread.SetApartmentState(ApartmentState.STA);
                    WhiteBoardEventThread.Start();
                }


            }
            catch (Exception ex1)
            {
                RPCSuiteLog.WriteLogFile("Exception @ WhiteBoardEventThread -ToastPopUp_New [" + ex1.ToString() + "]");
            }

            try
            {
                if (EndSessionEventThread != null)
                {
                    if (!EndSessionEventThread.IsAlive)
                    {
                        EndSessionEventThread = new Thread(new ThreadStart(WaitEndSessionEvent));
                        EndSessionEventThread.SetApartmentState(ApartmentState.STA);
                        EndSessionEventThread.Start();
                    }
                }
                else
                {
                    EndSessionEventThread = new Thread(new ThreadStart(WaitEndSessionEvent));
                    EndSessionEventThread.SetApartmentState(ApartmentState.STA);
                    EndSessionEventThread.Start();
                }

                // Like the other overloads, this reads the username from the "DesktopIconClick"
                // section and shows only its uppercased first character.
                string username = ini.Read("Username", "DesktopIconClick");
                if (!string.IsNullOrEmpty(username))
                {
                    UsernameForDisplayLabel.Text = username.Substring(0, 1).ToUpper();
                    UsernameForDisplayLabel.ToolTip = username;
                }
            }
            catch (Exception ex1)
            {
                RPCSuiteLog.WriteLogFile("Exception @ EndSessionEventThread - ToastPopUp_New [" + ex1.ToString() + "]");
            }
        }

        /// <summary>
        /// Plain-text overload with a hyperlink. It chains to the title-only constructor and sets
        /// Text instead of inlines, with a width of 370.
        /// </summary>
        public ToastPopUp_New(string title, string text, string hyperlinkText, System.Drawing.Bitmap imageSource, object hyperlinkObjectForRaisedEvent = null)
            : this(title)
        {
            this.Width = 370;


            //Hide the left symbol for custom window
            LessThanSymbol.Visibility = Visibility.Collapsed;
            LogoSymbol.Visibility = Visibility.Collapsed;

            var desktopWorkingArea = System.Windows.SystemParameters.WorkArea;
            this.Left = desktopWorkingArea.Right - this.Width;
            this.Top = desktopWorkingArea.Bottom - this.Height;
            // CollapsedLeft is workleftArea plus the 370 width. workleftArea is not assigned in
            // this overload.
            this.CollapsedLeft = this.workleftArea + 370;
            this.Screenleft = desktopWorkingArea.Right - this.Width;
            this.ScreenTop = desktopWorkingArea.Bottom - this.Height;
            if (Whiteboard == null)
            {
                Whiteboard = new WhiteboardCanvas(this);
            }
            // Assigning Text replaces any inline content the description already holds.
            TextBoxShortDescription.Text = text;
            SetHyperLinkButton(hyperlinkText);
            this.HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;

            try
            {
                // Initialize receives 7 when a finished tool thread is replaced and 8 when no
                // thread was stored.
                if (WhiteBoardToolThread != null)
                {
                    if (!WhiteBoardToolThread.IsAlive)
                    {
                        WhiteBoardToolThread = new Thread(new ThreadStart(ViewerWhiteBoardReadEvent));
                        WhiteBoardToolThread.SetApartmentState(ApartmentState.STA);
                        WhiteBoardToolThread.Start();
                        Initialize(7);
                    }
                }
                else
                {
                    WhiteBoardToolThread = new Thread(new ThreadStart(ViewerWhiteBoardReadEvent));
                    WhiteBoardToolThread.SetApartmentState(ApartmentState.STA);
                    WhiteBoardToolThread.Start();
                    Initialize(8);
                }
            }
            catch (Exception)
            {
            }

            try
            {
                if (WhiteBoardEventThread != null)
                {
                    if (!WhiteBoardEventThread.IsAlive)
                    {
                        WhiteBoardEventThread = new Thread(new ThreadStart(WaitForOpenWhiteBoardEvent));
                        WhiteBoardEventThread.SetApartmentState(ApartmentState.STA);
                        WhiteBoardEventThread.Start();
                    }
                }
                else
                {
                    WhiteBoardEventThread = new Thread(new ThreadStart(WaitForOpenWhiteBoardEvent));
                    WhiteBoardEventThread.SetApartmentState(ApartmentState.STA);
                    WhiteBoardEventThread.Start();
                }


            }
            catch (Exception ex1)
            {
                RPCSuiteLog.WriteLogFile("Exception @ WhiteBoardEventThread -ToastPopUp_New [" + ex1.ToString() + "]");
            }

            try
            {
                if (EndSessionEventThread != null)
                {
                    if (!EndSessionEventThread.IsAlive)
                    {
                        EndSessionEventThread = new Thread(new ThreadStart(WaitEndSessionEvent));
                        EndSessionEventThread.SetApartmentState(ApartmentState.STA);
                        EndSessionEventThread.Start();
                    }
                }
                else
                {
                    EndSessionEventThread = new Thread(new ThreadStart(WaitEndSessionEvent));
                    EndSessionEventThread.SetApartmentState(ApartmentState.STA);
                    EndSessionEventThread.Start();
                }

                string username = ini.Read("Username", "DesktopIconClick");
                if (!string.IsNullOrEmpty(username))
                {
                    UsernameForDisplayLabel.Text = username.Substring(0, 1).ToUpper();
                    UsernameForDisplayLabel.ToolTip = username;
                }
            }
            catch (Exception ex1)
            {
                RPCSuiteLog.WriteLogFile("Exception @ EndSessionEventThread - ToastPopUp_New [" + ex1.ToString() + "]");
            }
        }
        /// <summary>
        /// Create a toast notification with an image to the left and a short description
        /// filling up the remaining of the space.
        /// </summary>
        /// <param name="title">Required. The boldened text of the title.</param>
        /// <param name="text">Required. The light-colored text. This will wrap, and will take up the remaining of the height.</param>
        /// <param name="imageSource">Optional. The image source.</param>
        public ToastPopUp_New(string title, string text, ImageSource imageSource)
            : this(title)
        {
            // The width is fixed at 370 before the corner position is computed, as in the other
            // overloads.
            this.Width = 370;

            //Hide the left symbol for custom window
            LessThanSymbol.Visibility = Visibility.Collapsed;
            LogoSymbol.Visibility = Visibility.Collapsed;

            var desktopWorkingArea = System.Windows.SystemParameters.WorkArea;
            // Here workleftArea is assigned first, so CollapsedLeft equals the right edge of the
            // work area. With a 1600 wide work area, workleftArea is 1230 and CollapsedLeft is
            // 1230 + 370 = 1600, which puts the window's left edge on the screen edge.
            this.Left = this.workleftArea = desktopWorkingArea.Right - this.Width;
            this.Top = desktopWorkingArea.Bottom - this.Height;
            this.CollapsedLeft = this.workleftArea + 370;
            this.Screenleft = desktopWorkingArea.Right - this.Width;
            this.ScreenTop = desktopWorkingArea.Bottom - this.Height; 
            if (Whiteboard == null)
            {
                Whiteboard = new WhiteboardCanvas(this);
            }
            // This overload sets plain text only and creates no hyperlink button.
            TextBoxShortDescription.Text = text;

            try
            {
                // Initialize receives 9 when a finished tool thread is replaced and 10 when no
                // thread was stored.
                if (WhiteBoardToolThread != null)
                {
                    if (!WhiteBoardToolThread.IsAlive)
                    {
                        WhiteBoardToolThread = new Thread(new ThreadStart(ViewerWhiteBoardReadEvent));
                        WhiteBoardToolThread.SetApartmentState(ApartmentState.STA);
                        WhiteBoardToolThread.Start();
                        Initialize(9);
                    }
                }
                else
                {
                    WhiteBoardToolThread = new Thread(new ThreadStart(ViewerWhiteBoardReadEvent));
                    WhiteBoardToolThread.SetApartmentState(ApartmentState.STA);
                    WhiteBoardToolThread.Start();
                    Initialize(10);
                }
            }
            catch (Exception)
            {
            }

            try
            {
                if (WhiteBoardEventThread != null)
                {
                    if (!WhiteBoardEventThread.IsAlive)
                    {
                        WhiteBoardEventThread = new Thread(new ThreadStart(WaitForOpenWhiteBoardEvent));
                        WhiteBoardEventThread.SetApartmentState(ApartmentState.STA);
                        WhiteBoardEventThread.Start();
                    }
                }
                else
                {
                    WhiteBoardEventThread = new Thread(new ThreadStart(WaitForOpenWhiteBoardEvent));
                    WhiteBoardEventThread.SetApartmentState(ApartmentState.STA);
                    WhiteBoardEventThread.Start();
                }


            }
            catch (Exception ex1)
            {
                RPCSuiteLog.WriteLogFile("Exception @ WhiteBoardEventThread -ToastPopUp_New [" + ex1.ToString() + "]");
            }

            try
            {
                if (EndSessionEventThread != null)
                {
                    if (!EndSessionEventThread.IsAlive)
                    {
                        EndSessionEventThread = new Thread(new ThreadStart(WaitEndSessionEvent));
                        EndSessionEventThread.SetApartmentState(ApartmentState.STA);
                        EndSessionEventThread.Start();
                    }
                }
                else
                {
                    EndSessionEventThread = new Thread(new ThreadStart(WaitEndSessionEvent));
                    EndSessionEventThread.SetApartmentState(ApartmentState.STA);
                    EndSessionEventThread.Start();
                }

                // As in every overload that reads it, a missing or empty username leaves the
                // avatar label unchanged.
                string username = ini.Read("Username", "DesktopIconClick");
                if (!string.IsNullOrEmpty(username))
                {
                    UsernameForDisplayLabel.Text = username.Substring(0, 1).ToUpper();
                    UsernameForDisplayLabel.ToolTip = username;
                }
            }
            catch (Exception ex1)
            {
                RPCSuiteLog.WriteLogFile("Exception @ EndSessionEventThread - ToastPopUp_New [" + ex1.ToString() + "]");
            }
        }

    }
}
