namespace ObriTo {

    public partial class RemotePCSuit : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.MainScreen = ((RemotePCSuit)(target));
            this.MainScreen.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.MainScreen_MouseLeftButtonDown);
            this.MainScreen.SizeChanged += new System.Windows.SizeChangedEventHandler(this.MainScreen_SizeChanged);
            this.MainScreen.LocationChanged += new System.EventHandler(this.MainScreen_LocationChanged);
            this.MainScreen.Loaded += new System.Windows.RoutedEventHandler(this.MainScreen_Loaded);
            this.MainScreen.StateChanged += new System.EventHandler(this.MainScreen_StateChanged);
            this.MainScreen.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.MainScreen_MouseDown);
            this.MainScreen.GotFocus += new System.Windows.RoutedEventHandler(this.MainScreen_GotFocus);
            this.MainScreen.LostFocus += new System.Windows.RoutedEventHandler(this.MainScreen_LostFocus);
            this.MainScreen.Closed += new System.EventHandler(this.MainScreen_Closed);
            this.MainScreen.Closing += new System.ComponentModel.CancelEventHandler(this.MainScreen_Closing);
            this.MainScreen.Activated += new System.EventHandler(this.MainScreen_Activated);
            return;
            case 5:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ContextMenuPersonalKey_Click);
            return;
            case 6:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ContextMenuRename_Click);
            return;
            case 7:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ContextMenuAssignGroup_Click);
            return;
            case 8:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ContextMenuRemoteReboot_Click);
            return;
            case 9:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ContextMenuRemoteReboot_Click);
            return;
            case 10:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ContextMenuRemove_Click);
            return;
            case 55:
            this.MainWindow = ((System.Windows.Controls.Grid)(target));
            return;
            case 56:
            this.DockPanelGrid = ((System.Windows.Controls.Grid)(target));
            this.DockPanelGrid.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.DockPanelGrid_MouseLeftButtonDown_1);
            return;
            case 57:
            ((System.Windows.Controls.Image)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.Image_MouseEnter_3);
            ((System.Windows.Controls.Image)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.Image_MouseLeave_3);
            ((System.Windows.Controls.Image)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Image_MouseDown);
            return;
            case 58:
            this.InternetErrorMessage = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 59:
            this.CertificateErrorMessage = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 60:
            this.LocalProxyErrorMessage = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 61:
            this.menu2 = ((System.Windows.Controls.Menu)(target));
            this.menu2.MouseEnter += new System.Windows.Input.MouseEventHandler(this.menu2_MouseEnter);
            this.menu2.MouseLeave += new System.Windows.Input.MouseEventHandler(this.menu2_MouseLeave);
            return;
            case 62:
            this.toolStripMenuItem3 = ((System.Windows.Controls.MenuItem)(target));
            this.toolStripMenuItem3.Click += new System.Windows.RoutedEventHandler(this.minimiseToolStripMenuItem_Click);
            this.toolStripMenuItem3.MouseEnter += new System.Windows.Input.MouseEventHandler(this.toolStripMenuItem3_MouseEnter);
            this.toolStripMenuItem3.MouseLeave += new System.Windows.Input.MouseEventHandler(this.toolStripMenuItem3_MouseLeave);
            this.toolStripMenuItem3.GotFocus += new System.Windows.RoutedEventHandler(this.toolStripMenuItem3_GotFocus);
            this.toolStripMenuItem3.LostFocus += new System.Windows.RoutedEventHandler(this.toolStripMenuItem3_LostFocus);
            return;
            case 63:
            this.MinimizeIcon = ((System.Windows.Controls.Image)(target));
            return;
            case 64:
            this.toolStripMenuItem4 = ((System.Windows.Controls.MenuItem)(target));
            this.toolStripMenuItem4.Click += new System.Windows.RoutedEventHandler(this.maximizeToolStripMenuItem_Click);
            this.toolStripMenuItem4.MouseEnter += new System.Windows.Input.MouseEventHandler(this.toolStripMenuItem4_MouseEnter);
            this.toolStripMenuItem4.MouseLeave += new System.Windows.Input.MouseEventHandler(this.toolStripMenuItem4_MouseLeave);
            return;
            case 65:
            this.MaximizeIcon = ((System.Windows.Controls.Image)(target));
            return;
            case 66:
            this.xToolStripMenuItem = ((System.Windows.Controls.MenuItem)(target));
            this.xToolStripMenuItem.Click += new System.Windows.RoutedEventHandler(this.xToolStripMenuItem_Click);
            this.xToolStripMenuItem.MouseEnter += new System.Windows.Input.MouseEventHandler(this.xToolStripMenuItem_MouseEnter);
            this.xToolStripMenuItem.MouseLeave += new System.Windows.Input.MouseEventHandler(this.xToolStripMenuItem_MouseLeave);
            this.xToolStripMenuItem.GotFocus += new System.Windows.RoutedEventHandler(this.xToolStripMenuItem_GotFocus);
            this.xToolStripMenuItem.LostFocus += new System.Windows.RoutedEventHandler(this.xToolStripMenuItem_LostFocus);
            return;
            case 67:
            this.CloseIcon = ((System.Windows.Controls.Image)(target));
            return;
            case 68:
            this.menu1 = ((System.Windows.Controls.Menu)(target));
            return;
            case 69:
            this.optionsToolStripMenuItem = ((System.Windows.Controls.MenuItem)(target));
            this.optionsToolStripMenuItem.Click += new System.Windows.RoutedEventHandler(this.settingsToolStripMenuItem_Click);
            this.optionsToolStripMenuItem.MouseEnter += new System.Windows.Input.MouseEventHandler(this.optionsToolStripMenuItem_MouseEnter);
            this.optionsToolStripMenuItem.MouseLeave += new System.Windows.Input.MouseEventHandler(this.optionsToolStripMenuItem_MouseLeave);
            return;
            case 70:
            this.SettingsIcon = ((System.Windows.Controls.Image)(target));
            return;
            case 71:
            this.helpToolStripMenuItem = ((System.Windows.Controls.MenuItem)(target));
            this.helpToolStripMenuItem.MouseEnter += new System.Windows.Input.MouseEventHandler(this.helpToolStripMenuItem_MouseEnter);
            this.helpToolStripMenuItem.MouseLeave += new System.Windows.Input.MouseEventHandler(this.helpToolStripMenuItem_MouseLeave);
            this.helpToolStripMenuItem.Click += new System.Windows.RoutedEventHandler(this.aboutToolStripMenuItem_Click);
            return;
            case 72:
            this.HelpIcon = ((System.Windows.Controls.Image)(target));
            return;
            case 73:
            this.LogoutMenu = ((System.Windows.Controls.Menu)(target));
            this.LogoutMenu.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LogoutMenu_MouseEnter);
            this.LogoutMenu.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LogoutMenu_MouseLeave);
            return;
            case 74:
            this.LogoutArrow = ((System.Windows.Controls.Image)(target));
            this.LogoutArrow.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LogoutArrow_MouseEnter);
            this.LogoutArrow.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LogoutArrow_MouseLeave);
            return;
            case 75:
            this.sendFeedbackToolStripMenuItem1 = ((System.Windows.Controls.MenuItem)(target));
            this.sendFeedbackToolStripMenuItem1.Click += new System.Windows.RoutedEventHandler(this.helpToolStripMenuItem_Click);
            return;
            case 77:
            this.AboutRemotePC1 = ((System.Windows.Controls.MenuItem)(target));
            this.AboutRemotePC1.Click += new System.Windows.RoutedEventHandler(this.AboutRemotePC_Click);
            return;
            case 79:
            this.logoutStripMenuItem = ((System.Windows.Controls.MenuItem)(target));
            this.logoutStripMenuItem.Click += new System.Windows.RoutedEventHandler(this.LogoutMenuItem_Click);
            return;
            case 81:
            this.UsernameDisplayStack = ((System.Windows.Controls.StackPanel)(target));
            this.UsernameDisplayStack.MouseEnter += new System.Windows.Input.MouseEventHandler(this.UsernameDisplayStack_MouseEnter);
            return;
            case 82:
            this.UserIcon = ((System.Windows.Controls.Image)(target));
            return;
            case 83:
            this.UsernameForDisplayLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 84:
            this.UpperGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 85:
            this.AlwaysOnRPCGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 86:
            this.LoginLabel = ((System.Windows.Controls.Label)(target));
            this.LoginLabel.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.LoginLabel_MouseDown);
            this.LoginLabel.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LoginLabel_MouseEnter);
            this.LoginLabel.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LoginLabel_MouseLeave);
            return;
            case 87:
            this.LoginLabelContent = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 88:
            this.LoginAccountLabelSelect = ((System.Windows.Controls.Label)(target));
            this.LoginAccountLabelSelect.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LoginAccountLabelSelect_MouseEnter);
            this.LoginAccountLabelSelect.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LoginAccountLabelSelect_MouseLeave);
            return;
            case 89:
            this.LoggedInLabel = ((System.Windows.Controls.Label)(target));
            this.LoggedInLabel.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.LoggedInLabel_MouseDown);
            this.LoggedInLabel.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LoggedInLabel_MouseEnter);
            this.LoggedInLabel.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LoggedInLabel_MouseLeave);
            return;
            case 90:
            this.LoggedInListViewSelect = ((System.Windows.Controls.StackPanel)(target));
            this.LoggedInListViewSelect.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.LoggedInListViewSelect_MouseDown);
            return;
            case 91:
            this.SelectedListName = ((System.Windows.Controls.TextBlock)(target));
            this.SelectedListName.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LoggedInListViewSelect_MouseEnter);
            this.SelectedListName.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LoggedInListViewSelect_MouseLeave);
            return;
            case 92:
            this.DropDownImage = ((System.Windows.Controls.Grid)(target));
            return;
            case 93:
            this.DropDownForHostList = ((System.Windows.Controls.Image)(target));
            this.DropDownForHostList.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Image_MouseEnter);
            this.DropDownForHostList.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Image_MouseLeave);
            return;
            case 94:
            this.AllComputerList = ((System.Windows.Controls.MenuItem)(target));
            this.AllComputerList.Click += new System.Windows.RoutedEventHandler(this.AllComputerList_Click);
            return;
            case 95:
            this.OnlineComputerList = ((System.Windows.Controls.MenuItem)(target));
            this.OnlineComputerList.Click += new System.Windows.RoutedEventHandler(this.OnlineComputerList_Click);
            return;
            case 96:
            this.InsessionComputerList = ((System.Windows.Controls.MenuItem)(target));
            this.InsessionComputerList.Click += new System.Windows.RoutedEventHandler(this.InsessionComputerList_Click);
            return;
            case 97:
            this.OfflineComputerList = ((System.Windows.Controls.MenuItem)(target));
            this.OfflineComputerList.Click += new System.Windows.RoutedEventHandler(this.OfflineComputerList_Click);
            return;
            case 98:
            this.BorderForSearch = ((System.Windows.Controls.Border)(target));
            this.BorderForSearch.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.BorderForSearch_MouseRightButtonDown);
            this.BorderForSearch.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.BorderForSearch_MouseLeftButtonDown);
            return;
            case 99:
            this.treeSearchBox = ((System.Windows.Controls.TextBox)(target));
            this.treeSearchBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.treeSearchBox_TextChanged);
            this.treeSearchBox.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Search_MouseEnter);
            this.treeSearchBox.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Search_MouseLeave);
            this.treeSearchBox.GotFocus += new System.Windows.RoutedEventHandler(this.treeSearchBox_GotFocus);
            this.treeSearchBox.LostFocus += new System.Windows.RoutedEventHandler(this.treeSearchBox_LostFocus);
            this.treeSearchBox.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.treeSearchBox_MouseRightButtonDown);
            return;
            case 100:
            this.Search = ((System.Windows.Controls.Image)(target));
            return;
            case 101:
            this.SearchCloseImage = ((System.Windows.Controls.Image)(target));
            this.SearchCloseImage.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.SearchCloseImage_MouseDown);
            this.SearchCloseImage.MouseEnter += new System.Windows.Input.MouseEventHandler(this.CloseIcon_MouseEnter);
            this.SearchCloseImage.MouseLeave += new System.Windows.Input.MouseEventHandler(this.CloseIcon_MouseLeave);
            return;
            case 102:
            this.AddGroupIcon = ((System.Windows.Controls.Image)(target));
            this.AddGroupIcon.MouseEnter += new System.Windows.Input.MouseEventHandler(this.AddGroupIcon_MouseEnter);
            this.AddGroupIcon.MouseLeave += new System.Windows.Input.MouseEventHandler(this.AddGroupIcon_MouseLeave);
            this.AddGroupIcon.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.AddGroupButton_Click);
            return;
            case 103:
            this.TBLine = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 104:
            this.ExpandCollapseIcon = ((System.Windows.Controls.Image)(target));
            this.ExpandCollapseIcon.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ExpandCollapseIcon_MouseEnter);
            this.ExpandCollapseIcon.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ExpandCollapseIcon_MouseLeave);
            this.ExpandCollapseIcon.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ExpandCollapseIcon_Click);
            return;
            case 105:
            this.RefreshIcon = ((System.Windows.Controls.Image)(target));
            this.RefreshIcon.MouseEnter += new System.Windows.Input.MouseEventHandler(this.RefreshIcon_MouseEnter);
            this.RefreshIcon.MouseLeave += new System.Windows.Input.MouseEventHandler(this.RefreshIcon_MouseLeave);
            this.RefreshIcon.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.RefreshIcon_MouseDown);
            return;
            case 106:
            this.LoggedInLabelSelect = ((System.Windows.Controls.Label)(target));
            return;
            case 107:
            this.OneTimeRPCGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 108:
            this.InstantLabel = ((System.Windows.Controls.Label)(target));
            this.InstantLabel.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.InstantLabel_MouseDown);
            this.InstantLabel.MouseEnter += new System.Windows.Input.MouseEventHandler(this.InstantLabel_MouseEnter);
            this.InstantLabel.MouseLeave += new System.Windows.Input.MouseEventHandler(this.InstantLabel_MouseLeave);
            return;
            case 109:
            this.InstantLabelContent = ((System.Windows.Controls.TextBlock)(target));
            this.InstantLabelContent.MouseEnter += new System.Windows.Input.MouseEventHandler(this.InstantLabelContent_MouseEnter);
            this.InstantLabelContent.MouseLeave += new System.Windows.Input.MouseEventHandler(this.InstantLabelContent_MouseLeave);
            return;
            case 110:
            this.ProvideInstantAccessLabelSelect = ((System.Windows.Controls.Label)(target));
            return;
            case 111:
            this.ConnectOneTimeRPCGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 112:
            this.AccessInstantlabel = ((System.Windows.Controls.Label)(target));
            this.AccessInstantlabel.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.AccessInstantlabel_MouseDown);
            this.AccessInstantlabel.MouseEnter += new System.Windows.Input.MouseEventHandler(this.AccessInstantlabel_MouseEnter);
            this.AccessInstantlabel.MouseLeave += new System.Windows.Input.MouseEventHandler(this.AccessInstantlabel_MouseLeave);
            return;
            case 113:
            this.AccessInstantLabelContent = ((System.Windows.Controls.TextBlock)(target));
            this.AccessInstantLabelContent.MouseEnter += new System.Windows.Input.MouseEventHandler(this.AccessInstantLabelContent_MouseEnter);
            this.AccessInstantLabelContent.MouseLeave += new System.Windows.Input.MouseEventHandler(this.AccessInstantLabelContent_MouseLeave);
            return;
            case 114:
            this.AccessRemoteComputerLabelSelect = ((System.Windows.Controls.Label)(target));
            return;
            case 115:
            this.UpperGridCompact = ((System.Windows.Controls.Grid)(target));
            return;
            case 116:
            this.AlwaysOnRPCGridCompact = ((System.Windows.Controls.Grid)(target));
            return;
            case 117:
            this.LoginAccountLabelSelectCompact = ((System.Windows.Controls.Label)(target));
            this.LoginAccountLabelSelectCompact.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LoginAccountLabelSelect_MouseEnter);
            this.LoginAccountLabelSelectCompact.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LoginAccountLabelSelect_MouseLeave);
            return;
            case 118:
            this.LoggedInLabelCompact = ((System.Windows.Controls.Label)(target));
            this.LoggedInLabelCompact.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.LoggedInLabel_MouseDown);
            this.LoggedInLabelCompact.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LoggedInLabel_MouseEnter);
            this.LoggedInLabelCompact.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LoggedInLabel_MouseLeave);
            return;
            case 119:
            this.LoggedInListViewSelectCompact = ((System.Windows.Controls.StackPanel)(target));
            this.LoggedInListViewSelectCompact.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.LoggedInListViewSelect_MouseDown);
            return;
            case 120:
            this.FilterCompact = ((System.Windows.Controls.Image)(target));
            this.FilterCompact.MouseEnter += new System.Windows.Input.MouseEventHandler(this.FilterCompact_MouseEnter);
            this.FilterCompact.MouseLeave += new System.Windows.Input.MouseEventHandler(this.FilterCompact_MouseLeave);
            return;
            case 121:
            this.DropDownImageCompact = ((System.Windows.Controls.Grid)(target));
            return;
            case 122:
            this.DropDownForHostListCompact = ((System.Windows.Controls.Image)(target));
            this.DropDownForHostListCompact.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Image_MouseEnter);
            this.DropDownForHostListCompact.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Image_MouseLeave);
            return;
            case 123:
            this.AllComputerListCompact = ((System.Windows.Controls.MenuItem)(target));
            this.AllComputerListCompact.Click += new System.Windows.RoutedEventHandler(this.AllComputerList_Click);
            return;
            case 124:
            this.OnlineComputerListCompact = ((System.Windows.Controls.MenuItem)(target));
            this.OnlineComputerListCompact.Click += new System.Windows.RoutedEventHandler(this.OnlineComputerList_Click);
            return;
            case 125:
            this.InsessionComputerListCompact = ((System.Windows.Controls.MenuItem)(target));
            this.InsessionComputerListCompact.Click += new System.Windows.RoutedEventHandler(this.InsessionComputerList_Click);
            return;
            case 126:
            this.OfflineComputerListCompact = ((System.Windows.Controls.MenuItem)(target));
            this.OfflineComputerListCompact.Click += new System.Windows.RoutedEventHandler(this.OfflineComputerList_Click);
            return;
            case 127:
            this.BorderForSearchCompact = ((System.Windows.Controls.Border)(target));
            this.BorderForSearchCompact.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.BorderForSearch_MouseRightButtonDown);
            this.BorderForSearchCompact.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.BorderForSearch_MouseLeftButtonDown);
            return;
            case 128:
            this.treeSearchBoxCompact = ((System.Windows.Controls.TextBox)(target));
            this.treeSearchBoxCompact.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.treeSearchBox_TextChanged);
            this.treeSearchBoxCompact.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Search_MouseEnter);
            this.treeSearchBoxCompact.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Search_MouseLeave);
            this.treeSearchBoxCompact.GotFocus += new System.Windows.RoutedEventHandler(this.treeSearchBox_GotFocus);
            this.treeSearchBoxCompact.LostFocus += new System.Windows.RoutedEventHandler(this.treeSearchBox_LostFocus);
            this.treeSearchBoxCompact.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.treeSearchBox_MouseRightButtonDown);
            return;
            case 129:
            this.SearchCompact = ((System.Windows.Controls.Image)(target));
            return;
            case 130:
            this.SearchCloseImageCompact = ((System.Windows.Controls.Image)(target));
            this.SearchCloseImageCompact.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.SearchCloseImage_MouseDown);
            this.SearchCloseImageCompact.MouseEnter += new System.Windows.Input.MouseEventHandler(this.CloseIcon_MouseEnter);
            this.SearchCloseImageCompact.MouseLeave += new System.Windows.Input.MouseEventHandler(this.CloseIcon_MouseLeave);
            return;
            case 131:
            this.AddGroupIconCompact = ((System.Windows.Controls.Image)(target));
            this.AddGroupIconCompact.MouseEnter += new System.Windows.Input.MouseEventHandler(this.AddGroupIcon_MouseEnter);
            this.AddGroupIconCompact.MouseLeave += new System.Windows.Input.MouseEventHandler(this.AddGroupIcon_MouseLeave);
            this.AddGroupIconCompact.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.AddGroupButton_Click);
            return;
            case 132:
            this.TBLineCompact = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 133:
            this.ExpandCollapseIconCompact = ((System.Windows.Controls.Image)(target));
            this.ExpandCollapseIconCompact.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ExpandCollapseIcon_MouseEnter);
            this.ExpandCollapseIconCompact.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ExpandCollapseIcon_MouseLeave);
            this.ExpandCollapseIconCompact.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ExpandCollapseIcon_Click);
            return;
            case 134:
            this.RefreshIconCompact = ((System.Windows.Controls.Image)(target));
            this.RefreshIconCompact.MouseEnter += new System.Windows.Input.MouseEventHandler(this.RefreshIcon_MouseEnter);
            this.RefreshIconCompact.MouseLeave += new System.Windows.Input.MouseEventHandler(this.RefreshIcon_MouseLeave);
            this.RefreshIconCompact.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.RefreshIcon_MouseDown);
            return;
            case 135:
            this.LoggedInLabelSelectCompact = ((System.Windows.Controls.Label)(target));
            return;
            case 136:
            this.OneTimeRPCGridCompact = ((System.Windows.Controls.Grid)(target));
            return;
            case 137:
            this.InstantLabelCompact = ((System.Windows.Controls.Label)(target));
            this.InstantLabelCompact.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.InstantLabel_MouseDown);
            this.InstantLabelCompact.MouseEnter += new System.Windows.Input.MouseEventHandler(this.InstantLabel_MouseEnter);
            this.InstantLabelCompact.MouseLeave += new System.Windows.Input.MouseEventHandler(this.InstantLabel_MouseLeave);
            return;
            case 138:
            this.InstantLabelContentCompact = ((System.Windows.Controls.TextBlock)(target));
            this.InstantLabelContentCompact.MouseEnter += new System.Windows.Input.MouseEventHandler(this.InstantLabelContent_MouseEnter);
            this.InstantLabelContentCompact.MouseLeave += new System.Windows.Input.MouseEventHandler(this.InstantLabelContent_MouseLeave);
            return;
            case 139:
            this.ProvideInstantAccessLabelSelectCompact = ((System.Windows.Controls.Label)(target));
            return;
            case 140:
            this.ConnectOneTimeRPCGridCompact = ((System.Windows.Controls.Grid)(target));
            return;
            case 141:
            this.AccessInstantlabelCompact = ((System.Windows.Controls.Label)(target));
            this.AccessInstantlabelCompact.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.AccessInstantlabel_MouseDown);
            this.AccessInstantlabelCompact.MouseEnter += new System.Windows.Input.MouseEventHandler(this.AccessInstantlabel_MouseEnter);
            this.AccessInstantlabelCompact.MouseLeave += new System.Windows.Input.MouseEventHandler(this.AccessInstantlabel_MouseLeave);
            return;
            case 142:
            this.AccessInstantLabelContentCompact = ((System.Windows.Controls.TextBlock)(target));
            this.AccessInstantLabelContentCompact.MouseEnter += new System.Windows.Input.MouseEventHandler(this.AccessInstantLabelContent_MouseEnter);
            this.AccessInstantLabelContentCompact.MouseLeave += new System.Windows.Input.MouseEventHandler(this.AccessInstantLabelContent_MouseLeave);
            return;
            case 143:
            this.AccessRemoteComputerLabelSelectCompact = ((System.Windows.Controls.Label)(target));
            return;
            case 144:
            ((System.Windows.Controls.Grid)(target)).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Grid_MouseLeftButtonDown);
            return;
            case 145:
            this.SessionPanel = ((System.Windows.Controls.Canvas)(target));
            return;
            case 146:
            this.RandomAccesText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 147:
            this.InfoText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 148:
            this.Help1 = ((System.Windows.Controls.Button)(target));
            this.Help1.Click += new System.Windows.RoutedEventHandler(this.Help1_MouseDown);
            return;
            case 149:
            this.StatusGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 150:
            this.StatusMessageImage = ((System.Windows.Controls.Image)(target));
            return;
            case 151:
            this.StatusMessageText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 152:
            this.ComputersLoadGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 153:
            this.AutoLoginWait = ((System.Windows.Controls.Image)(target));
            return;
            case 154:
            this.LoginGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 155:
            this.label4 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 156:
            this.username = ((System.Windows.Controls.TextBox)(target));
            this.username.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.username_TextChanged);
            this.username.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.username_PreviewKeyDown);
            this.username.GotFocus += new System.Windows.RoutedEventHandler(this.username_GotFocus);
            this.username.LostFocus += new System.Windows.RoutedEventHandler(this.username_LostFocus);
            this.username.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.username_MouseLeftButtonDown);
            return;
            case 157:
            ((System.Windows.Controls.Border)(target)).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Image_MouseLeftButtonDown);
            ((System.Windows.Controls.Border)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.Border_MouseEnter);
            ((System.Windows.Controls.Border)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.Border_MouseLeave);
            return;
            case 158:
            this.password = ((System.Windows.Controls.PasswordBox)(target));
            this.password.KeyDown += new System.Windows.Input.KeyEventHandler(this.password_KeyDown);
            this.password.PasswordChanged += new System.Windows.RoutedEventHandler(this.password_PasswordChanged);
            return;
            case 159:
            this.Remember_CheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.Remember_CheckBox.Checked += new System.Windows.RoutedEventHandler(this.Rememberme_Checked);
            this.Remember_CheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.Rememberme_Unchecked);
            this.Remember_CheckBox.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
            this.Remember_CheckBox.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
            return;
            case 160:
            this.ForgotPasswordButton = ((System.Windows.Controls.Label)(target));
            this.ForgotPasswordButton.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.ForgotPasswordButton_Click);
            return;
            case 161:
            this.ForgotPasswordLabel = ((System.Windows.Controls.TextBlock)(target));
            this.ForgotPasswordLabel.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ForgotPasswordButtonLocalized_MouseEnter);
            this.ForgotPasswordLabel.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ForgotPasswordButtonLocalized_MouseLeave);
            return;
            case 162:
            this.OldUserLoginText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 163:
            this.SSOButtonPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 164:
            this.SSOButton = ((System.Windows.Controls.Button)(target));
            this.SSOButton.Click += new System.Windows.RoutedEventHandler(this.SSOButton_Click);
            return;
            case 166:
            this.LoginButton = ((System.Windows.Controls.Button)(target));
            this.LoginButton.Click += new System.Windows.RoutedEventHandler(this.LoginButton_Click);
            this.LoginButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LoginButton_MouseEnter);
            this.LoginButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LoginButton_MouseLeave);
            return;
            case 167:
            this.LoginErrorText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 168:
            this.SSOLoginGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 169:
            this.ssousername = ((System.Windows.Controls.TextBox)(target));
            this.ssousername.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.ssousername_TextChanged);
            this.ssousername.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.username_PreviewKeyDown);
            this.ssousername.GotFocus += new System.Windows.RoutedEventHandler(this.ssousername_GotFocus);
            this.ssousername.LostFocus += new System.Windows.RoutedEventHandler(this.ssousername_LostFocus);
            this.ssousername.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ssousername_MouseLeftButtonDown);
            return;
            case 170:
            this.SSODropDown = ((System.Windows.Controls.Border)(target));
            this.SSODropDown.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.SSODropDown_MouseLeftButtonDown);
            this.SSODropDown.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Border_MouseEnter);
            this.SSODropDown.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Border_MouseLeave);
            return;
            case 171:
            this.UsernameDropdown = ((System.Windows.Controls.Image)(target));
            return;
            case 172:
            this.SSORemember_CheckBox = ((System.Windows.Controls.CheckBox)(target));
            this.SSORemember_CheckBox.Checked += new System.Windows.RoutedEventHandler(this.Rememberme_Checked);
            this.SSORemember_CheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.Rememberme_Unchecked);
            this.SSORemember_CheckBox.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
            this.SSORemember_CheckBox.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
            return;
            case 173:
            this.NonSSOButtonPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 174:
            this.NonSSOButton = ((System.Windows.Controls.Label)(target));
            this.NonSSOButton.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.NonSSOButton_Click);
            return;
            case 175:
            this.SSOLabel = ((System.Windows.Controls.TextBlock)(target));
            this.SSOLabel.MouseEnter += new System.Windows.Input.MouseEventHandler(this.SSOLabel_MouseEnter);
            this.SSOLabel.MouseLeave += new System.Windows.Input.MouseEventHandler(this.SSOLabel_MouseLeave);
            return;
            case 176:
            this.SSOLoginButton = ((System.Windows.Controls.Button)(target));
            this.SSOLoginButton.Click += new System.Windows.RoutedEventHandler(this.SSOLoginButton_Click);
            this.SSOLoginButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LoginButton_MouseEnter);
            this.SSOLoginButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LoginButton_MouseLeave);
            return;
            case 177:
            this.NonSSODisableButtonPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 178:
            this.NonSSODisableButton = ((System.Windows.Controls.Button)(target));
            return;
            case 179:
            this.SSODisableLoginButton = ((System.Windows.Controls.Button)(target));
            return;
            case 180:
            this.SSOLoginErrorText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 181:
            this.SSOConnectingPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 182:
            this.SSOConnectingAnimation = ((System.Windows.Controls.Image)(target));
            return;
            case 183:
            this.LoggedInGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 184:
            this.ListGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 185:
            this.HostListView = ((System.Windows.Controls.ListView)(target));
            this.HostListView.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Grid_MouseEnter);
            this.HostListView.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Grid_MouseLeave);
            this.HostListView.ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.SearchOnlineHostListView_ContextMenuOpening);
            return;
            case 186:
            this.ContextMenuPersonalKey = ((System.Windows.Controls.MenuItem)(target));
            this.ContextMenuPersonalKey.Click += new System.Windows.RoutedEventHandler(this.ContextMenuPersonalKey_Click);
            return;
            case 187:
            this.ContextMenuRename = ((System.Windows.Controls.MenuItem)(target));
            this.ContextMenuRename.Click += new System.Windows.RoutedEventHandler(this.ContextMenuRename_Click);
            return;
            case 188:
            this.ContextMenuRemove = ((System.Windows.Controls.MenuItem)(target));
            this.ContextMenuRemove.Click += new System.Windows.RoutedEventHandler(this.ContextMenuRemove_Click);
            return;
            case 189:
            this.ContextMenuRemoteReboot = ((System.Windows.Controls.MenuItem)(target));
            this.ContextMenuRemoteReboot.Click += new System.Windows.RoutedEventHandler(this.ContextMenuRemoteReboot_Click);
            return;
            case 190:
            this.ContextMenuRemoteRebootSafe = ((System.Windows.Controls.MenuItem)(target));
            this.ContextMenuRemoteRebootSafe.Click += new System.Windows.RoutedEventHandler(this.ContextMenuRemoteReboot_Click);
            return;
            case 191:
            this.EmptyList = ((System.Windows.Controls.Label)(target));
            return;
            case 192:
            this.SetupUAccessForNoHost = ((System.Windows.Controls.Image)(target));
            return;
            case 193:
            this.GroupGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 194:
            this.GroupHostListView = ((NewMultiSelectTreeView)(target));
            this.GroupHostListView.AddHandler(System.Windows.Input.Keyboard.PreviewKeyDownEvent, new System.Windows.Input.KeyEventHandler(this.GroupHostListView_PreviewKeyDown));
            this.GroupHostListView.AddHandler(System.Windows.Input.Keyboard.PreviewKeyUpEvent, new System.Windows.Input.KeyEventHandler(this.GroupHostListView_PreviewKeyUp));
            this.GroupHostListView.AddHandler(System.Windows.Controls.TreeViewItem.ExpandedEvent, new System.Windows.RoutedEventHandler(this.GroupHostListView_Expanded));
            this.GroupHostListView.AddHandler(System.Windows.Controls.TreeViewItem.CollapsedEvent, new System.Windows.RoutedEventHandler(this.GroupHostListView_Collapsed));
            this.GroupHostListView.AddHandler(System.Windows.DragDrop.PreviewDragOverEvent, new System.Windows.DragEventHandler(this.GroupHostListView_PreviewDragOver));
            this.GroupHostListView.AddHandler(System.Windows.DragDrop.DragOverEvent, new System.Windows.DragEventHandler(this.GroupHostListView_DragOver));
            this.GroupHostListView.AddHandler(System.Windows.DragDrop.DropEvent, new System.Windows.DragEventHandler(this.GroupHostListView_Drop));
            return;
            case 196:
            this.ContextMenuRenameGroup = ((System.Windows.Controls.MenuItem)(target));
            this.ContextMenuRenameGroup.Click += new System.Windows.RoutedEventHandler(this.ContextMenuRenameGroup_Click);
            return;
            case 197:
            this.ContextMenuDeleteGroup = ((System.Windows.Controls.MenuItem)(target));
            this.ContextMenuDeleteGroup.Click += new System.Windows.RoutedEventHandler(this.ContextMenuDeleteGroup_Click);
            return;
            case 198:
            this.ContextMenuSeparatorGroup = ((System.Windows.Controls.Separator)(target));
            return;
            case 199:
            this.ContextMenuCreateGroup = ((System.Windows.Controls.MenuItem)(target));
            this.ContextMenuCreateGroup.Click += new System.Windows.RoutedEventHandler(this.ContextMenuCreateGroup_Click);
            return;
            case 200:
            this.SetupUAccessForNoHostGroup = ((System.Windows.Controls.Image)(target));
            return;
            case 201:
            this.PasswordChangedGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 202:
            this.AccessRemoteComputerGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 203:
            this.ARCGMainGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 204:
            this.StartAttendedSession = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 205:
            this.ProvideInstantDisplayMessage1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 206:
            this.SessionIdBoxLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 207:
            this.SessionIdBox = ((System.Windows.Controls.TextBox)(target));
            this.SessionIdBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.SessionIdBox_TextChanged);
            this.SessionIdBox.GotFocus += new System.Windows.RoutedEventHandler(this.SessionIdBox_GotFocus);
            this.SessionIdBox.LostFocus += new System.Windows.RoutedEventHandler(this.SessionIdBox_LostFocus);
            this.SessionIdBox.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.SessionIdBox_KeyDown);
            this.SessionIdBox.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.SessionIdBox_PreviewMouseDown);
            this.SessionIdBox.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(this.NumberValidationTextBox);
            return;
            case 208:
            this.OptionsPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 209:
            this.RadioRemoteControl = ((System.Windows.Controls.RadioButton)(target));
            this.RadioRemoteControl.MouseEnter += new System.Windows.Input.MouseEventHandler(this.RadioRemoteControl_MouseEnter);
            this.RadioRemoteControl.MouseLeave += new System.Windows.Input.MouseEventHandler(this.RadioRemoteControl_MouseLeave);
            return;
            case 210:
            this.RadioFileTransfer = ((System.Windows.Controls.RadioButton)(target));
            this.RadioFileTransfer.MouseEnter += new System.Windows.Input.MouseEventHandler(this.RadioRemoteControl_MouseEnter);
            this.RadioFileTransfer.MouseLeave += new System.Windows.Input.MouseEventHandler(this.RadioRemoteControl_MouseLeave);
            return;
            case 211:
            this.ViewerUnableToConnect = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 212:
            this.ErrorText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 213:
            this.SessionBtn = ((System.Windows.Controls.Button)(target));
            this.SessionBtn.Click += new System.Windows.RoutedEventHandler(this.instantConnect_Click);
            this.SessionBtn.MouseEnter += new System.Windows.Input.MouseEventHandler(this.SessionBtn_MouseEnter);
            this.SessionBtn.MouseLeave += new System.Windows.Input.MouseEventHandler(this.SessionBtn_MouseLeave);
            return;
            case 214:
            this.DisableConnect = ((System.Windows.Controls.Border)(target));
            return;
            case 215:
            this.StartConnectStack = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 216:
            this.ProgessRing1 = ((System.Windows.Controls.Image)(target));
            return;
            case 217:
            this.ConnectingMsg = ((System.Windows.Controls.Label)(target));
            return;
            case 218:
            this.CancelInstantSessionBtn = ((System.Windows.Controls.Image)(target));
            this.CancelInstantSessionBtn.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.CancelInstantSessionBtn_Click_1);
            this.CancelInstantSessionBtn.MouseEnter += new System.Windows.Input.MouseEventHandler(this.CancelInstantSessionBtn_MouseEnter);
            this.CancelInstantSessionBtn.MouseLeave += new System.Windows.Input.MouseEventHandler(this.CancelInstantSessionBtn_MouseLeave);
            return;
            case 219:
            this.InviteUser = ((System.Windows.Controls.Image)(target));
            return;
            case 220:
            ((System.Windows.Controls.TextBlock)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.AttendedLink_MouseEnter);
            ((System.Windows.Controls.TextBlock)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.AttendedLink_MouseLeave);
            ((System.Windows.Controls.TextBlock)(target)).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.AttendedLink_MouseLeftButtonDown);
            return;
            case 221:
            this.AttendedLink = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 222:
            this.ProvideInstantAccessGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 223:
            this.ProvideInstantTitle = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 224:
            this.ProvideInstantDisplayMessage = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 225:
            this.InstantAccessIDStack = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 226:
            this.AccessIDTitle = ((System.Windows.Controls.Label)(target));
            return;
            case 227:
            this.sessionIDBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 228:
            this.InstantKeyStack = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 229:
            this.sessionHostKeyBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 230:
            this.EndSessionBtn = ((System.Windows.Controls.Button)(target));
            this.EndSessionBtn.Click += new System.Windows.RoutedEventHandler(this.EndSessionBtn_Click);
            this.EndSessionBtn.IsVisibleChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.EndSessionBtn_IsVisibleChanged);
            this.EndSessionBtn.MouseEnter += new System.Windows.Input.MouseEventHandler(this.EndSessionBtn_MouseEnter);
            this.EndSessionBtn.MouseLeave += new System.Windows.Input.MouseEventHandler(this.EndSessionBtn_MouseLeave);
            return;
            case 231:
            this.RefreshInstantAccessBtn = ((System.Windows.Controls.Button)(target));
            this.RefreshInstantAccessBtn.Click += new System.Windows.RoutedEventHandler(this.instantAccessButton_Click);
            this.RefreshInstantAccessBtn.IsVisibleChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.RefreshInstantAccessBtn_IsVisibleChanged);
            this.RefreshInstantAccessBtn.MouseEnter += new System.Windows.Input.MouseEventHandler(this.RefreshInstantAccessBtn_MouseEnter);
            this.RefreshInstantAccessBtn.MouseLeave += new System.Windows.Input.MouseEventHandler(this.RefreshInstantAccessBtn_MouseLeave);
            return;
            case 232:
            this.GenrateSessionId = ((System.Windows.Controls.Image)(target));
            return;
            case 233:
            this.AccessRemoteComputerGrid1 = ((System.Windows.Controls.Grid)(target));
            this.AccessRemoteComputerGrid1.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.AccessRemoteComputerGrid_MouseLeftButtonDown);
            return;
            case 234:
            this.RandomAccesText_Copy = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 235:
            this.InfoInstantConnectText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 236:
            this.SessionIdBox1 = ((System.Windows.Controls.TextBox)(target));
            this.SessionIdBox1.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.SessionIdBox_TextChanged);
            this.SessionIdBox1.GotFocus += new System.Windows.RoutedEventHandler(this.SessionIdBox_GotFocus);
            this.SessionIdBox1.LostFocus += new System.Windows.RoutedEventHandler(this.SessionIdBox_LostFocus);
            this.SessionIdBox1.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.SessionIdBox_KeyDown);
            this.SessionIdBox1.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.SessionIdBox_PreviewMouseDown);
            this.SessionIdBox1.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(this.NumberValidationTextBox);
            return;
            case 237:
            this.HostKeyForInstant = ((System.Windows.Controls.PasswordBox)(target));
            this.HostKeyForInstant.GotFocus += new System.Windows.RoutedEventHandler(this.HostKeyForInstant_GotFocus);
            this.HostKeyForInstant.KeyDown += new System.Windows.Input.KeyEventHandler(this.SessionBtn_KeyDown);
            this.HostKeyForInstant.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(this.NumberValidationTextBox);
            return;
            case 238:
            this.Passwordtext = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 239:
            this.RadioRemoteControl1 = ((System.Windows.Controls.RadioButton)(target));
            this.RadioRemoteControl1.MouseEnter += new System.Windows.Input.MouseEventHandler(this.RadioRemoteControl_MouseEnter);
            this.RadioRemoteControl1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.RadioRemoteControl_MouseLeave);
            return;
            case 240:
            this.RadioFileTransfer1 = ((System.Windows.Controls.RadioButton)(target));
            this.RadioFileTransfer1.MouseEnter += new System.Windows.Input.MouseEventHandler(this.RadioRemoteControl_MouseEnter);
            this.RadioFileTransfer1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.RadioRemoteControl_MouseLeave);
            return;
            case 241:
            this.SessionBtn1 = ((System.Windows.Controls.Button)(target));
            this.SessionBtn1.Click += new System.Windows.RoutedEventHandler(this.instantConnect_Click);
            this.SessionBtn1.MouseEnter += new System.Windows.Input.MouseEventHandler(this.SessionBtn_MouseEnter);
            this.SessionBtn1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.SessionBtn_MouseLeave);
            return;
            case 242:
            this.ViewerUnableToConnect1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 243:
            this.ErrorText1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 244:
            this.StartConnectStack1 = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 245:
            this.ProgessRing = ((System.Windows.Controls.Image)(target));
            return;
            case 246:
            this.ConnectingMsg1 = ((System.Windows.Controls.Label)(target));
            return;
            case 247:
            this.CancelInstantSessionBtn1 = ((System.Windows.Controls.Image)(target));
            this.CancelInstantSessionBtn1.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.CancelInstantSessionBtn_Click_1);
            this.CancelInstantSessionBtn1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.CancelInstantSessionBtn_MouseLeave);
            return;
            case 248:
            this.ConfigureRemoteAccess = ((System.Windows.Controls.Grid)(target));
            return;
            case 249:
            this.BackFromConfigure = ((System.Windows.Controls.Image)(target));
            this.BackFromConfigure.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Image_MouseEnter_1);
            this.BackFromConfigure.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Image_MouseLeave_1);
            this.BackFromConfigure.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.BackFromConfigure_MouseDown);
            return;
            case 250:
            this.HostNameDisplayText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 251:
            this.hostHostDesc = ((System.Windows.Controls.TextBox)(target));
            this.hostHostDesc.GotFocus += new System.Windows.RoutedEventHandler(this.hostHostDesc_GotFocus);
            this.hostHostDesc.LostFocus += new System.Windows.RoutedEventHandler(this.hostHostDesc_LostFocus);
            this.hostHostDesc.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.hostHostDesc_TextChanged);
            this.hostHostDesc.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.hostHostDesc_PreviewKeyDown);
            return;
            case 252:
            this.HostKeyDisplayText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 253:
            this.KeyIsError = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 254:
            this.hostHostKey = ((System.Windows.Controls.PasswordBox)(target));
            this.hostHostKey.GotFocus += new System.Windows.RoutedEventHandler(this.hostHostKey_GotFocus);
            this.hostHostKey.LostFocus += new System.Windows.RoutedEventHandler(this.hostHostKey_LostFocus);
            this.hostHostKey.PasswordChanged += new System.Windows.RoutedEventHandler(this.hostHostKey_PasswordChanged);
            return;
            case 255:
            this.KeyDescription = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 256:
            this.ConfirmKeyDisplayText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 257:
            this.hostHostKeyConfirm = ((System.Windows.Controls.PasswordBox)(target));
            this.hostHostKeyConfirm.GotFocus += new System.Windows.RoutedEventHandler(this.hostHostKeyConfirm_GotFocus);
            this.hostHostKeyConfirm.LostFocus += new System.Windows.RoutedEventHandler(this.hostHostKeyConfirm_LostFocus);
            this.hostHostKeyConfirm.KeyUp += new System.Windows.Input.KeyEventHandler(this.hostHostKeyConfirm_KeyUp);
            this.hostHostKeyConfirm.PasswordChanged += new System.Windows.RoutedEventHandler(this.hostHostKey_PasswordChanged);
            return;
            case 258:
            this.enableRemoteAccess = ((System.Windows.Controls.Button)(target));
            this.enableRemoteAccess.Click += new System.Windows.RoutedEventHandler(this.enableRemoteAccess_Click);
            this.enableRemoteAccess.MouseEnter += new System.Windows.Input.MouseEventHandler(this.enableRemoteAccess_MouseEnter);
            this.enableRemoteAccess.MouseLeave += new System.Windows.Input.MouseEventHandler(this.enableRemoteAccess_MouseLeave);
            return;
            case 259:
            this.HelpForKey = ((System.Windows.Controls.Image)(target));
            this.HelpForKey.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.HelpForKey_MouseDown);
            return;
            case 260:
            this.CRAErrorText2 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 261:
            this.ErrorCanvas = ((System.Windows.Controls.Canvas)(target));
            return;
            case 262:
            this.CRAErrorText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 263:
            this.UpgradeAccountBtn = ((System.Windows.Controls.Button)(target));
            this.UpgradeAccountBtn.Click += new System.Windows.RoutedEventHandler(this.UpgradeAccountBtn_Click);
            this.UpgradeAccountBtn.MouseEnter += new System.Windows.Input.MouseEventHandler(this.UpgradeAccountBtn_MouseEnter);
            this.UpgradeAccountBtn.MouseLeave += new System.Windows.Input.MouseEventHandler(this.UpgradeAccountBtn_MouseLeave);
            return;
            case 265:
            this.EnterPriseConfigureRemoteAccess = ((System.Windows.Controls.Grid)(target));
            return;
            case 266:
            this.ConfigureBackButton = ((System.Windows.Controls.Image)(target));
            this.ConfigureBackButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Image_MouseEnter_1);
            this.ConfigureBackButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Image_MouseLeave_1);
            this.ConfigureBackButton.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.BackFromConfigure_MouseDown);
            return;
            case 267:
            this.EnterPrisehostHostDesc = ((System.Windows.Controls.TextBox)(target));
            this.EnterPrisehostHostDesc.GotFocus += new System.Windows.RoutedEventHandler(this.hostHostDesc_GotFocus);
            this.EnterPrisehostHostDesc.LostFocus += new System.Windows.RoutedEventHandler(this.hostHostDesc_LostFocus);
            this.EnterPrisehostHostDesc.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.EnterPrisehostHostDesc_TextChanged);
            this.EnterPrisehostHostDesc.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.EnterPrisehostHostDesc_PreviewKeyDown);
            return;
            case 268:
            this.GroupCombobox = ((System.Windows.Controls.ComboBox)(target));
            this.GroupCombobox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.GroupCombobox_SelectionChanged);
            return;
            case 269:
            this.EnableNow = ((System.Windows.Controls.Button)(target));
            this.EnableNow.Click += new System.Windows.RoutedEventHandler(this.EnableEntepriseRemoteAccess_Click);
            this.EnableNow.MouseEnter += new System.Windows.Input.MouseEventHandler(this.enableRemoteAccess_MouseEnter);
            this.EnableNow.MouseLeave += new System.Windows.Input.MouseEventHandler(this.enableRemoteAccess_MouseLeave);
            return;
            case 270:
            this.EnableNowDisableButton = ((System.Windows.Controls.Button)(target));
            return;
            case 271:
            this.EntConfigErrorMessage = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 272:
            ((System.Windows.Controls.Image)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.HelpForKey_MouseDown);
            return;
            case 273:
            this.PreferenceGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 274:
            this.Tabs = ((System.Windows.Controls.TabControl)(target));
            return;
            case 275:
            this.PreferenceTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 276:
            this.PreferenceScroll = ((System.Windows.Controls.ScrollViewer)(target));
            return;
            case 277:
            this.PreferenceContent = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 278:
            this.removeWPCheck = ((System.Windows.Controls.CheckBox)(target));
            this.removeWPCheck.Checked += new System.Windows.RoutedEventHandler(this.removeWPCheck_Checked);
            this.removeWPCheck.Unchecked += new System.Windows.RoutedEventHandler(this.removeWPCheck_Unchecked);
            this.removeWPCheck.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
            this.removeWPCheck.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
            return;
            case 279:
            this.aeroCheck = ((System.Windows.Controls.CheckBox)(target));
            this.aeroCheck.Checked += new System.Windows.RoutedEventHandler(this.aeroCheck_Checked);
            this.aeroCheck.Unchecked += new System.Windows.RoutedEventHandler(this.aeroCheck_Unchecked);
            this.aeroCheck.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
            this.aeroCheck.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
            return;
            case 280:
            this.checkBoxFont = ((System.Windows.Controls.CheckBox)(target));
            this.checkBoxFont.Checked += new System.Windows.RoutedEventHandler(this.checkBoxFont_Checked);
            this.checkBoxFont.Unchecked += new System.Windows.RoutedEventHandler(this.checkBoxFont_Unchecked);
            this.checkBoxFont.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
            this.checkBoxFont.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
            return;
            case 281:
            this.enableAutoUpdate = ((System.Windows.Controls.CheckBox)(target));
            this.enableAutoUpdate.Checked += new System.Windows.RoutedEventHandler(this.enableAutoUpdate_Checked);
            this.enableAutoUpdate.Unchecked += new System.Windows.RoutedEventHandler(this.enableAutoUpdate_Unchecked);
            this.enableAutoUpdate.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
            this.enableAutoUpdate.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
            return;
            case 282:
            this.HibernateLine = ((System.Windows.Controls.Label)(target));
            return;
            case 283:
            this.Hibernate = ((System.Windows.Controls.CheckBox)(target));
            this.Hibernate.Checked += new System.Windows.RoutedEventHandler(this.Hibernate_Checked);
            this.Hibernate.Unchecked += new System.Windows.RoutedEventHandler(this.Hibernate_Unchecked);
            this.Hibernate.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
            this.Hibernate.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
            return;
            case 284:
            this.ShowHidechkBox = ((System.Windows.Controls.CheckBox)(target));
            this.ShowHidechkBox.Checked += new System.Windows.RoutedEventHandler(this.ShowHidechkBox_Checked);
            this.ShowHidechkBox.Unchecked += new System.Windows.RoutedEventHandler(this.ShowHidechkBox_Unchecked);
            this.ShowHidechkBox.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ShowHidechkBox_MouseEnter);
            this.ShowHidechkBox.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ShowHidechkBox_MouseLeave);
            return;
            case 285:
            this.ShowNotifications = ((System.Windows.Controls.CheckBox)(target));
            this.ShowNotifications.Checked += new System.Windows.RoutedEventHandler(this.ShowNotifications_Checked);
            this.ShowNotifications.Unchecked += new System.Windows.RoutedEventHandler(this.ShowNotifications_Unchecked);
            this.ShowNotifications.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
            this.ShowNotifications.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
            return;
            case 286:
            this.SRNB = ((System.Windows.Controls.Label)(target));
            return;
            case 287:
            this.ShowRemoteaccessNotificationschkBox = ((System.Windows.Controls.CheckBox)(target));
            this.ShowRemoteaccessNotificationschkBox.Checked += new System.Windows.RoutedEventHandler(this.ShowRemoteaccessNotificationschkBox_Checked);
            this.ShowRemoteaccessNotificationschkBox.Unchecked += new System.Windows.RoutedEventHandler(this.ShowRemoteaccessNotificationschkBox_Unchecked);
            this.ShowRemoteaccessNotificationschkBox.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ShowRemoteaccessNotificationschkBox_MouseEnter);
            this.ShowRemoteaccessNotificationschkBox.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ShowRemoteaccessNotificationschkBox_MouseLeave);
            return;
            case 288:
            this.KeyCombination = ((System.Windows.Controls.CheckBox)(target));
            this.KeyCombination.Checked += new System.Windows.RoutedEventHandler(this.KeyCombination_Checked);
            this.KeyCombination.Unchecked += new System.Windows.RoutedEventHandler(this.KeyCombination_Unchecked);
            this.KeyCombination.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
            this.KeyCombination.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
            return;
            case 289:
            this.enableLanCombo = ((System.Windows.Controls.CheckBox)(target));
            this.enableLanCombo.Checked += new System.Windows.RoutedEventHandler(this.enableLanCombo_Checked);
            this.enableLanCombo.Unchecked += new System.Windows.RoutedEventHandler(this.enableLanCombo_Unchecked);
            this.enableLanCombo.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
            this.enableLanCombo.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
            return;
            case 290:
            this.SetCursor = ((System.Windows.Controls.CheckBox)(target));
            this.SetCursor.Checked += new System.Windows.RoutedEventHandler(this.SetCursor_Checked);
            this.SetCursor.Unchecked += new System.Windows.RoutedEventHandler(this.SetCursor_Unchecked);
            this.SetCursor.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
            this.SetCursor.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
            return;
            case 291:
            this.RemberHostKey = ((System.Windows.Controls.CheckBox)(target));
            this.RemberHostKey.Checked += new System.Windows.RoutedEventHandler(this.RemberHostKey_Checked);
            this.RemberHostKey.Unchecked += new System.Windows.RoutedEventHandler(this.RemberHostKey_Unchecked);
            this.RemberHostKey.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
            this.RemberHostKey.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
            return;
            case 292:
            this.HWAcclr = ((System.Windows.Controls.CheckBox)(target));
            this.HWAcclr.Checked += new System.Windows.RoutedEventHandler(this.HWAcclr_Checked);
            this.HWAcclr.Unchecked += new System.Windows.RoutedEventHandler(this.HWAcclr_Unchecked);
            this.HWAcclr.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
            this.HWAcclr.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
            return;
            case 293:
            this.ConnectViaRDP = ((System.Windows.Controls.CheckBox)(target));
            this.ConnectViaRDP.Checked += new System.Windows.RoutedEventHandler(this.ConnectViaRDP_Checked);
            this.ConnectViaRDP.Unchecked += new System.Windows.RoutedEventHandler(this.ConnectViaRDP_Unchecked);
            this.ConnectViaRDP.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ConnectViaRDP_MouseEnter);
            this.ConnectViaRDP.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ConnectViaRDP_MouseLeave);
            return;
            case 294:
            this.AllowWindowsLoginLine = ((System.Windows.Controls.Label)(target));
            return;
            case 295:
            this.AllowWindowsLoginCB = ((System.Windows.Controls.CheckBox)(target));
            this.AllowWindowsLoginCB.Checked += new System.Windows.RoutedEventHandler(this.AllowWindowsLogin_Checked);
            this.AllowWindowsLoginCB.Unchecked += new System.Windows.RoutedEventHandler(this.AllowWindowsLogin_Unchecked);
            this.AllowWindowsLoginCB.MouseEnter += new System.Windows.Input.MouseEventHandler(this.AllowWindowsLogin_MouseEnter);
            this.AllowWindowsLoginCB.MouseLeave += new System.Windows.Input.MouseEventHandler(this.AllowWindowsLogin_MouseLeave);
            return;
            case 296:
            this.RemotePCWindowsStarup = ((System.Windows.Controls.CheckBox)(target));
            this.RemotePCWindowsStarup.Checked += new System.Windows.RoutedEventHandler(this.RemotePCWindowsStarup_Checked);
            this.RemotePCWindowsStarup.Unchecked += new System.Windows.RoutedEventHandler(this.RemotePCWindowsStarup_Unchecked);
            this.RemotePCWindowsStarup.MouseEnter += new System.Windows.Input.MouseEventHandler(this.RemotePCWindowsStarup_MouseEnter);
            this.RemotePCWindowsStarup.MouseLeave += new System.Windows.Input.MouseEventHandler(this.RemotePCWindowsStarup_MouseLeave);
            return;
            case 297:
            this.WOLStackPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 298:
            this.WLBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 299:
            this.WOLPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 300:
            this.ConfigureForWOL = ((System.Windows.Controls.Button)(target));
            this.ConfigureForWOL.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ConfigureForWOL_MouseEnter);
            this.ConfigureForWOL.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ConfigureForWOL_MouseLeave);
            this.ConfigureForWOL.Click += new System.Windows.RoutedEventHandler(this.ConfigureForWOL_Click);
            return;
            case 301:
            this.DisplayQualityPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 302:
            this.QualityComboBox = ((System.Windows.Controls.ComboBox)(target));
            this.QualityComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.QualityComboBox_SelectionChanged);
            this.QualityComboBox.MouseEnter += new System.Windows.Input.MouseEventHandler(this.QualityComboBox_MouseEnter);
            this.QualityComboBox.MouseLeave += new System.Windows.Input.MouseEventHandler(this.QualityComboBox_MouseLeave);
            return;
            case 303:
            this.InactivityPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 304:
            this.InactivitySlider = ((System.Windows.Controls.Slider)(target));
            this.InactivitySlider.KeyUp += new System.Windows.Input.KeyEventHandler(this.InactivitySlider_KeyUp);
            this.InactivitySlider.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.InactivitySlider_PreviewKeyDown);
            this.InactivitySlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.InactivitySlider_ValueChanged);
            return;
            case 305:
            this.TimeLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 306:
            this.AdvancedTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 307:
            this.BlankHostScreenBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 308:
            this.BlankHostScreenStackPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 309:
            this.BlankHostScreenText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 310:
            this.InstallDisplayDriver = ((System.Windows.Controls.Button)(target));
            this.InstallDisplayDriver.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ConfigureForWOL_MouseEnter);
            this.InstallDisplayDriver.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ConfigureForWOL_MouseLeave);
            this.InstallDisplayDriver.Click += new System.Windows.RoutedEventHandler(this.InstallDisplayDriver_click);
            return;
            case 311:
            this.BlankHostScreenLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 312:
            this.PrintScreenBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 313:
            this.PrintScreenStackPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 314:
            this.InstallPrinterDriver = ((System.Windows.Controls.Button)(target));
            this.InstallPrinterDriver.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ConfigureForWOL_MouseEnter);
            this.InstallPrinterDriver.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ConfigureForWOL_MouseLeave);
            this.InstallPrinterDriver.Click += new System.Windows.RoutedEventHandler(this.InstallPrinterDriver_click);
            return;
            case 315:
            this.PrintScreenLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 316:
            this.SaveRecordingFiles = ((System.Windows.Controls.Border)(target));
            return;
            case 317:
            this.SaveRecordingStackPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 318:
            this.SaveRecordingTextBox = ((System.Windows.Controls.TextBox)(target));
            this.SaveRecordingTextBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.SaveRecordingTextBox_TextChanged);
            return;
            case 319:
            this.SaveRecordingFilesBrowse = ((System.Windows.Controls.Button)(target));
            this.SaveRecordingFilesBrowse.MouseEnter += new System.Windows.Input.MouseEventHandler(this.SaveRecordingFilesBrowse_MouseEnter);
            this.SaveRecordingFilesBrowse.MouseLeave += new System.Windows.Input.MouseEventHandler(this.SaveRecordingFilesBrowse_MouseLeave);
            this.SaveRecordingFilesBrowse.Click += new System.Windows.RoutedEventHandler(this.SaveRecordingFilesBrowse_Click);
            return;
            case 320:
            this.BackFromPreference = ((System.Windows.Controls.Image)(target));
            this.BackFromPreference.MouseEnter += new System.Windows.Input.MouseEventHandler(this.BackFromPreference_MouseEnter);
            this.BackFromPreference.MouseLeave += new System.Windows.Input.MouseEventHandler(this.BackFromPreference_MouseLeave);
            this.BackFromPreference.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.BackFromPreference_MouseDown);
            return;
            case 321:
            this.FeedbackGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 322:
            this.FeedbackLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 323:
            this.FeebackSpanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 324:
            this.fbUsername1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 325:
            this.fbUsername = ((System.Windows.Controls.TextBox)(target));
            this.fbUsername.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.fbUsername_TextChanged);
            this.fbUsername.GotFocus += new System.Windows.RoutedEventHandler(this.fbUsername_GotFocus);
            this.fbUsername.LostFocus += new System.Windows.RoutedEventHandler(this.fbUsername_LostFocus);
            return;
            case 326:
            this.fbContactNo1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 327:
            this.fbContactNo = ((System.Windows.Controls.TextBox)(target));
            this.fbContactNo.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(this.fbContactNo_PreviewTextInput);
            this.fbContactNo.GotFocus += new System.Windows.RoutedEventHandler(this.fbContactNo_GotFocus);
            this.fbContactNo.LostFocus += new System.Windows.RoutedEventHandler(this.fbContactNo_LostFocus);
            this.fbContactNo.KeyDown += new System.Windows.Input.KeyEventHandler(this.fbContactNo_KeyDown);
            return;
            case 328:
            this.fbMsg1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 329:
            this.fbMsg = ((System.Windows.Controls.TextBox)(target));
            this.fbMsg.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.fbUsername_TextChanged);
            this.fbMsg.GotFocus += new System.Windows.RoutedEventHandler(this.fbMsg_GotFocus);
            this.fbMsg.LostFocus += new System.Windows.RoutedEventHandler(this.fbMsg_LostFocus);
            return;
            case 330:
            this.fbSend = ((System.Windows.Controls.Button)(target));
            this.fbSend.Click += new System.Windows.RoutedEventHandler(this.fbSend_Click);
            this.fbSend.MouseEnter += new System.Windows.Input.MouseEventHandler(this.fbSend_MouseEnter);
            this.fbSend.MouseLeave += new System.Windows.Input.MouseEventHandler(this.fbSend_MouseLeave);
            return;
            case 331:
            this.fbClose = ((System.Windows.Controls.Button)(target));
            this.fbClose.Click += new System.Windows.RoutedEventHandler(this.fbClose_Click_1);
            this.fbClose.MouseEnter += new System.Windows.Input.MouseEventHandler(this.fbClose_MouseEnter);
            this.fbClose.MouseLeave += new System.Windows.Input.MouseEventHandler(this.fbClose_MouseLeave);
            return;
            case 332:
            this.ErrorLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 333:
            this.Trustedwindow_Grid = ((System.Windows.Controls.Grid)(target));
            return;
            case 334:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.TrustedClose_Click);
            return;
            case 336:
            this.Trusted_Label1 = ((System.Windows.Controls.Label)(target));
            return;
            case 337:
            this.Trusted_Label = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 338:
            this.LearnAboutlabel = ((System.Windows.Controls.Label)(target));
            return;
            case 339:
            this.KnowMorwTrusted = ((System.Windows.Controls.Button)(target));
            this.KnowMorwTrusted.Click += new System.Windows.RoutedEventHandler(this.KnowMore_Click);
            return;
            case 341:
            this.SignUpNowGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 342:
            this.NewToRPC = ((System.Windows.Controls.TextBlock)(target));
            this.NewToRPC.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.NewToRPC_MouseLeftButtonDown);
            this.NewToRPC.MouseEnter += new System.Windows.Input.MouseEventHandler(this.NewToRPC_MouseEnter);
            this.NewToRPC.MouseLeave += new System.Windows.Input.MouseEventHandler(this.NewToRPC_MouseLeave);
            return;
            case 343:
            this.SignUpButton = ((System.Windows.Controls.Label)(target));
            this.SignUpButton.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.SignUpButton_Click);
            return;
            case 344:
            this.ForgotPasswordLabel1 = ((System.Windows.Controls.TextBlock)(target));
            this.ForgotPasswordLabel1.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ForgotPasswordButtonLocalized_MouseEnter);
            this.ForgotPasswordLabel1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ForgotPasswordButtonLocalized_MouseLeave);
            return;
            case 345:
            this.ConfigureNowGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 346:
            this.ConfigureNowSetCompAlwaysONText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 347:
            this.SetupUAccess = ((System.Windows.Controls.Button)(target));
            this.SetupUAccess.Click += new System.Windows.RoutedEventHandler(this.ConfigureUnAttendedAccess_Click);
            this.SetupUAccess.MouseEnter += new System.Windows.Input.MouseEventHandler(this.SetupUAccess_MouseEnter);
            this.SetupUAccess.MouseLeave += new System.Windows.Input.MouseEventHandler(this.SetupUAccess_MouseLeave);
            return;
            case 348:
            this.ComputerRemovedMessage = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 349:
            this.FreeTrialGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 350:
            this.FreeTrialSetCompAlwaysONText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 351:
            this.SetupUAccess1 = ((System.Windows.Controls.Button)(target));
            this.SetupUAccess1.Click += new System.Windows.RoutedEventHandler(this.ConfigureUnAttendedAccess_Click);
            this.SetupUAccess1.MouseEnter += new System.Windows.Input.MouseEventHandler(this.SetupUAccess_MouseEnter);
            this.SetupUAccess1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.SetupUAccess_MouseLeave);
            return;
            case 352:
            this.FreeTrailText1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 353:
            this.DaysText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 354:
            this.Upgrade1 = ((System.Windows.Controls.Button)(target));
            this.Upgrade1.Click += new System.Windows.RoutedEventHandler(this.Upgrade_Click);
            this.Upgrade1.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseEnter);
            this.Upgrade1.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseLeave);
            return;
            case 355:
            this.ComputerRemovedMessage1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 356:
            this.FreeTrialWithoutConfigureGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 357:
            this.FreeTrailText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 358:
            this.DaysText1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 359:
            this.Upgrade2 = ((System.Windows.Controls.Button)(target));
            this.Upgrade2.Click += new System.Windows.RoutedEventHandler(this.Upgrade_Click);
            this.Upgrade2.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseEnter);
            this.Upgrade2.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseLeave);
            return;
            case 360:
            this.UpgradeGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 361:
            this.UpgradeMsg = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 362:
            this.Upgrade = ((System.Windows.Controls.Button)(target));
            this.Upgrade.Click += new System.Windows.RoutedEventHandler(this.Upgrade_Click);
            this.Upgrade.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseEnter);
            this.Upgrade.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseLeave);
            return;
            case 363:
            this.SessionIDIntellisense = ((System.Windows.Controls.ListBox)(target));
            this.SessionIDIntellisense.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.SessionIDIntellisense_SelectionChanged);
            this.SessionIDIntellisense.MouseEnter += new System.Windows.Input.MouseEventHandler(this.SessionIDIntellisense_MouseEnter);
            this.SessionIDIntellisense.MouseLeave += new System.Windows.Input.MouseEventHandler(this.SessionIDIntellisense_MouseLeave);
            this.SessionIDIntellisense.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.SessionIDIntellisense_MouseLeftButtonDown);
            return;
            case 364:
            this.UsernameIntellisense = ((System.Windows.Controls.ListBox)(target));
            this.UsernameIntellisense.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.UsernameIntellisense_SelectionChanged);
            this.UsernameIntellisense.MouseEnter += new System.Windows.Input.MouseEventHandler(this.UsernameIntellisense_MouseEnter);
            this.UsernameIntellisense.MouseLeave += new System.Windows.Input.MouseEventHandler(this.UsernameIntellisense_MouseLeave);
            this.UsernameIntellisense.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.UsernameIntellisense_PreviewMouseLeftButtonDown);
            return;
            case 365:
            this.GeneralMessageBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 366:
            this.GeneralMessage = ((System.Windows.Controls.TextBlock)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
