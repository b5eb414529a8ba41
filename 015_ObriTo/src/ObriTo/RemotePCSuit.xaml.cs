/*
 * Backs a WPF window with bindable properties and raises PropertyChanged through two helpers,
 * OnPropertyChanged and FirePropertyChangedEvent. Most toolbar and grid visibilities come in
 * pairs, a normal one and a Compact twin. Setting the normal one to Visible reads the CompactView
 * IsEnabled key from RPCSettings.ini, and that decides which of the two is actually shown.
 * Assigning the group list rebuilds the group combobox with a Default entry first and recomputes
 * CanMoveComputers. A static TLS callback accepts a server certificate only when the policy errors
 * are none, or are chain errors whose chain statuses are all NoError.
 */
using Newtonsoft.Json.Linq;
using ObriTo.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Documents;
using WebSocketSharp;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for RemotePCSuit.xaml
    /// </summary>
    public partial class RemotePCSuit : Window,INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the online, in-session and offline list views; their properties
        /// notify through FirePropertyChangedEvent.
        /// </summary>
        private Visibility _showOnlineLV;
        private Visibility _showInsessionLV;
        private Visibility _showOfflineLV;
        #region UI bindings

        #region compactView
        /// <summary>
        /// Only the normal setter picks the layout. With Visible and an ini value of "1", the
        /// compact twin becomes Visible and this field Collapsed. With Visible and any other
        /// non-empty value, such as "0", it is the other way round. With Visible and a missing or
        /// empty value, the field stays Visible and the twin keeps its old value. Any non-Visible
        /// value, Hidden included, collapses both.
        /// </summary>
        public Visibility ShowSearchCloseImage
        {
            get
            {
                return _showSearchCloseImage;
            }
            set
            {
                _showSearchCloseImage = value;

                if (value == Visibility.Visible)
                {
                    // The ini file is read again on every Visible assignment, so a changed
                    // CompactView setting only takes effect the next time this property is set to
                    // Visible.
                    IniFile CompactView = new IniFile("RPCSettings.ini");
                    var CompactViewBool = CompactView.Read("IsEnabled", "CompactView");

                    if (!(string.IsNullOrEmpty(CompactViewBool)))
                    {
                        if (CompactViewBool == "1")
                        {
                            // The twin is set through its own property so it raises its own change
                            // event, while this property's field is written directly to skip
                            // re-entering this setter.
                            ShowSearchCloseImageCompact = Visibility.Visible;
                            _showSearchCloseImage = Visibility.Collapsed;
                        }
                        else
                        {
                            ShowSearchCloseImageCompact = Visibility.Collapsed;
                            _showSearchCloseImage = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    ShowSearchCloseImageCompact = Visibility.Collapsed;
                    _showSearchCloseImage = Visibility.Collapsed;
                }
                // Both names are raised after the field is final, so bindings read the value the
                // compact check chose rather than the one passed in.
                OnPropertyChanged("ShowSearchCloseImage");
                OnPropertyChanged("ShowSearchCloseImageCompact");
            }
        }

        /// <summary>
        /// Compact twin of ShowSearchCloseImage. Setting it directly applies no ini check, so
        /// callers normally go through the normal property.
        /// </summary>
        public Visibility ShowSearchCloseImageCompact
        {
            get
            {
                return _showSearchCloseImageCompact;
            }
            set
            {
                _showSearchCloseImageCompact = value;
                OnPropertyChanged("ShowSearchCloseImageCompact");
            }
        }

        /// <summary>
        /// Same compact routing as ShowSearchCloseImage, applied to the add-group icon and its
        /// Compact twin.
        /// </summary>
        public Visibility ShowAddGroupIcon
        {
            get
            {
                return _showAddGroupIcon;
            }
            set
            {
                _showAddGroupIcon = value;

                if (value == Visibility.Visible)
                {
              IniFile CompactView = new IniFile("RPCSettings.ini");
            var CompactViewBool = CompactView.Read("IsEnabled", "CompactView");

            if (!(string.IsNullOrEmpty(CompactViewBool)))
            {
              if (CompactViewBool == "1")
              {
                ShowAddGroupIconCompact = Visibility.Visible;
                _showAddGroupIcon = Visibility.Collapsed;
                            }
              else
              {
                ShowAddGroupIconCompact = Visibility.Collapsed;
                _showAddGroupIcon = Visibility.Visible;
              }
            }
          }
                else
                {
                    ShowAddGroupIconCompact = Visibility.Collapsed;
                    _showAddGroupIcon = Visibility.Collapsed;
                }
                OnPropertyChanged("ShowAddGroupIcon");
         
              OnPropertyChanged("ShowAddGroupIconCompact");
            }
        }

        public Visibility ShowAddGroupIconCompact
        {
            get
            {
                return _showAddGroupIconCompact;
            }
            set
            {
                _showAddGroupIconCompact = value;
                OnPropertyChanged("ShowAddGroupIconCompact");
            }
        }

        /// <summary>
        /// Same compact routing, applied to the toolbar line. When the ini value is missing, a
        /// Visible assignment leaves ShowTBLineCompact untouched.
        /// </summary>
        public Visibility ShowTBLine
        {
            get
            {
                return _showTBLine;
            }
            set
            {
                _showTBLine = value;
                if (value == Visibility.Visible)
                {
          IniFile CompactView = new IniFile("RPCSettings.ini");
          var CompactViewBool = CompactView.Read("IsEnabled", "CompactView");

          if (!(string.IsNullOrEmpty(CompactViewBool)))
          {
            if (CompactViewBool == "1")
            {
              ShowTBLineCompact = Visibility.Visible;
              _showTBLine = Visibility.Collapsed;
            }
            else
            {
              ShowTBLineCompact = Visibility.Collapsed;
              _showTBLine = Visibility.Visible;
            }
          }
        }
                else
                {
                    ShowTBLineCompact = Visibility.Collapsed;
                    _showTBLine = Visibility.Collapsed;
                }
                OnPropertyChanged("ShowTBLine");
          
              OnPropertyChanged("ShowTBLineCompact");
            }
        }
        
        public Visibility ShowTBLineCompact
        {
            get
            {
                return _showTBLineCompact;
            }
            set
            {
                _showTBLineCompact = value;
                OnPropertyChanged("ShowTBLineCompact");
            }
        }

        /// <summary>
        /// Same compact routing for the expand/collapse icon. Here the Compact name is raised
        /// before the normal one, which only changes the order bindings hear about it.
        /// </summary>
        public Visibility ShowExpandCollapseIcon
        {
            get
            {
                return _showExpandCollapseIcon;
            }
            set
            {
                _showExpandCollapseIcon = value;

                if (value == Visibility.Visible)
                {
          IniFile CompactView = new IniFile("RPCSettings.ini");
          var CompactViewBool = CompactView.Read("IsEnabled", "CompactView");

          if (!(string.IsNullOrEmpty(CompactViewBool)))
          {
            if (CompactViewBool == "1")
            {
              ShowExpandCollapseIconCompact = Visibility.Visible;
              _showExpandCollapseIcon = Visibility.Collapsed;
            }
            else
            {
              ShowExpandCollapseIconCompact = Visibility.Collapsed;
              _showExpandCollapseIcon = Visibility.Visible;
            }
          }
        }
                else
                {
                    ShowExpandCollapseIconCompact = Visibility.Collapsed;
                    _showExpandCollapseIcon = Visibility.Collapsed;
                }
                OnPropertyChanged("ShowExpandCollapseIconCompact");
          
              OnPropertyChanged("ShowExpandCollapseIcon");
            }
        }

        public Visibility ShowExpandCollapseIconCompact
        {
            get
            {
                return _showExpandCollapseIconCompact;
            }
            set
            {
                _showExpandCollapseIconCompact = value;
                OnPropertyChanged("ShowExpandCollapseIconCompact");
            }
        }

        /// <summary>
        /// Same compact routing for the refresh icon. Assigning Collapsed hides both variants
        /// whatever the ini holds.
        /// </summary>
        public Visibility ShowRefreshIcon
        {
            get
            {
                return _showRefreshIcon;
            }
            set
            {
                _showRefreshIcon = value;
              
                if (value == Visibility.Visible)
                {
          IniFile CompactView = new IniFile("RPCSettings.ini");
          var CompactViewBool = CompactView.Read("IsEnabled", "CompactView");

          if (!(string.IsNullOrEmpty(CompactViewBool)))
          {
            if (CompactViewBool == "1")
            {
              ShowRefreshIconCompact = Visibility.Visible;
              _showRefreshIcon = Visibility.Collapsed;
            }
            else
            {
              ShowRefreshIconCompact = Visibility.Collapsed;
              _showRefreshIcon = Visibility.Visible;
            }
          }
        }
                else
                {
                    ShowRefreshIconCompact = Visibility.Collapsed;
                    _showRefreshIcon = Visibility.Collapsed;
                }
                OnPropertyChanged("ShowRefreshIconCompact");
          
              OnPropertyChanged("ShowRefreshIcon");
            }
        }

        public Visibility ShowRefreshIconCompact
        {
            get
            {
                return _showRefreshIconCompact;
            }
            set
            {
                _showRefreshIconCompact = value;
                OnPropertyChanged("ShowRefreshIconCompact");
            }
        }

        /// <summary>
        /// Same compact routing for the one-time grid, so at most one of the two grids is Visible
        /// after any assignment through this setter.
        /// </summary>
        public Visibility ShowOneTimeRPCGrid
        {
            get
            {
                return _showOneTimeRPCGrid;
            }
            set
            {
                _showOneTimeRPCGrid = value;
              
                if (value == Visibility.Visible)
                {
          IniFile CompactView = new IniFile("RPCSettings.ini");
          var CompactViewBool = CompactView.Read("IsEnabled", "CompactView");

          if (!(string.IsNullOrEmpty(CompactViewBool)))
          {
            if (CompactViewBool == "1")
            {
              ShowOneTimeRPCGridCompact = Visibility.Visible;
              _showOneTimeRPCGrid = Visibility.Collapsed;
            }
            else
            {
              ShowOneTimeRPCGridCompact = Visibility.Collapsed;
              _showOneTimeRPCGrid = Visibility.Visible;
            }
          }
        }
                else
                {
                    ShowOneTimeRPCGridCompact = Visibility.Collapsed;
                    _showOneTimeRPCGrid = Visibility.Collapsed;
                }
                OnPropertyChanged("ShowOneTimeRPCGridCompact");
          
              OnPropertyChanged("ShowOneTimeRPCGrid");
            }
        }

        public Visibility ShowOneTimeRPCGridCompact
        {
            get
            {
                return _showOneTimeRPCGridCompact;
            }
            set
            {
                _showOneTimeRPCGridCompact = value;
                OnPropertyChanged("ShowOneTimeRPCGridCompact");
            }
        }

        /// <summary>
        /// Same compact routing for the connect one-time grid and its Compact twin.
        /// </summary>
        public Visibility ShowConnectOneTimeRPCGrid
        {
            get
            {
                return _showConnectOneTimeRPCGrid;
            }
            set
            {
                _showConnectOneTimeRPCGrid = value;
              
                if (value == Visibility.Visible)
                {
          IniFile CompactView = new IniFile("RPCSettings.ini");
          var CompactViewBool = CompactView.Read("IsEnabled", "CompactView");

          if (!(string.IsNullOrEmpty(CompactViewBool)))
          {
            if (CompactViewBool == "1")
            {
              ShowConnectOneTimeRPCGridCompact = Visibility.Visible;
              _showConnectOneTimeRPCGrid = Visibility.Collapsed;
            }
            else
            {
              ShowConnectOneTimeRPCGridCompact = Visibility.Collapsed;
              _showConnectOneTimeRPCGrid = Visibility.Visible;
            }
          }
        }
                else
                {
                    ShowConnectOneTimeRPCGridCompact = Visibility.Collapsed;
                    _showConnectOneTimeRPCGrid = Visibility.Collapsed;
                }
                OnPropertyChanged("ShowConnectOneTimeRPCGridCompact");
          
              OnPropertyChanged("ShowConnectOneTimeRPCGrid");
            }
        }

        public Visibility ShowConnectOneTimeRPCGridCompact
        {
            get
            {
                return _showConnectOneTimeRPCGridCompact;
            }
            set
            {
                _showConnectOneTimeRPCGridCompact = value;
                OnPropertyChanged("ShowConnectOneTimeRPCGridCompact");
            }
        }
        #endregion
        /// <summary>
        /// The null check is needed because PropertyChanged has no subscribers until a binding
        /// attaches, and invoking a null delegate would throw a NullReferenceException.
        /// </summary>
        private void FirePropertyChangedEvent(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public bool InstantAccessButtonEnabled
        {
            get
            {
                return _instantAccessButtonEnabled;
            }
            set
            {
                _instantAccessButtonEnabled = value;
                FirePropertyChangedEvent("InstantAccessButtonEnabled");
            }
        }

        /// <summary>
        /// The three list-view visibilities are plain pass-throughs with no compact twin and no ini
        /// lookup.
        /// </summary>
        public Visibility ShowOnlineLV
        {
            get
            {
                return _showOnlineLV;
            }
            set
            {
                _showOnlineLV = value;
                FirePropertyChangedEvent("ShowOnlineLV");
            }
        }

        public Visibility ShowInsessionLV
        {
            get
            {
                return _showInsessionLV;
            }
            set
            {
                _showInsessionLV = value;
                FirePropertyChangedEvent("ShowInsessionLV");
            }
        }

        public Visibility ShowOfflineLV
        {
            get
            {
                return _showOfflineLV;
            }
            set
            {
                _showOfflineLV = value;
                FirePropertyChangedEvent("ShowOfflineLV");
            }
        }

        /// <summary>
        /// Text bound for display; the setter applies no check, so null or empty is stored and
        /// raised as given.
        /// </summary>
        public string NoListContent
        {
            get
            {
                return _noListContent;
            }
            set
            {
                _noListContent = value;
                FirePropertyChangedEvent("NoListContent");
            }
        }

        /// <summary>
        /// Notifies through OnPropertyChanged rather than FirePropertyChangedEvent; both raise the
        /// event under the given property name.
        /// </summary>
        public Visibility AllowWindowsLoginVis
        {
            get
            {
                return _allowWindowsLoginVis;
            }
            set
            {
                _allowWindowsLoginVis = value;
                OnPropertyChanged("AllowWindowsLoginVis");
            }
        }

        /// <summary>
        /// Auto-property with no change notification, so a binding only sees the value present when
        /// it first reads it, not later assignments.
        /// </summary>
        public string VersionText { get; set; }

        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;
                FirePropertyChangedEvent("Username");
            }
        }

        public string SessionIDEditText
        {
            get
            {
                return _sessionIDEditText;
            }
            set
            {
                _sessionIDEditText = value;
                FirePropertyChangedEvent("SessionIDEditText");
            }
        }

        public bool SetupUAccessEnabled
        {
            get
            {
                return _setupUAccessEnabled;
            }
            set
            {
                _setupUAccessEnabled = value;
                FirePropertyChangedEvent("SetupUAccessEnabled");
            }
        }

        public string SetupUAccessContent
        {
            get
            {
                return _setupUAccessContent;
            }
            set
            {
                _setupUAccessContent = value;
                FirePropertyChangedEvent("SetupUAccessContent");
            }
        }

        public string RpcHostStatusColor
        {
            get
            {
                return _rpcHostStatusColor;
            }
            set
            {
                _rpcHostStatusColor = value;
                FirePropertyChangedEvent("RpcHostStatusColor");
            }
        }

        public bool ConnectButtonEnabled
        {
            get
            {
                return _connectButtonEnabled;
            }
            set
            {
                _connectButtonEnabled = value;
                FirePropertyChangedEvent("ConnectButtonEnabled");
            }
        }

        /// <summary>
        /// A null assignment is ignored, but the lstGroupNameID change event is still raised. A
        /// non-null list replaces the field, rebuilds the combobox and sets CanMoveComputers. For
        /// example, with three groups CanMoveComputers is true and "[3]" is logged; with an empty
        /// list it is false.
        /// </summary>
        public List<GroupNameID> lstGroupNameID
        {
            get
            {
                return _lstGroupNameID;
            }
            set
            {
                if (value != null)
                {
                    _lstGroupNameID = value;
                    // Runs after the field is assigned because UpdateGroupComboBox reads
                    // lstGroupNameID through the getter.
                    UpdateGroupComboBox();
                    if (_lstGroupNameID != null && _lstGroupNameID.Count >= 1)
                    {
                        // Status G003: when each user has only one group then we need to disable the Move computer option. Only for that user
                        if (_lstGroupNameID.Count == 1 && App.IsGroupUser)
                        {
                            // One group for a group user leaves nowhere else to move a computer,
                            // so the option is turned off for that user only; a non-group user
                            // with one group still gets true.
                            CanMoveComputers = false;
                        }
                        else
                        {
                            CanMoveComputers = true;
                            RPCSuiteLog.WriteLogFile($"Move computer option enabled, since group count [{_lstGroupNameID.Count}]");
                        }
                    }
                    else
                    {
                        // For error add user invitation - Hosts must be added to a group so if it is the only group, you can just move to that
                        CanMoveComputers = false;

                        RPCSuiteLog.WriteLogFile("Move computer option disabled");
                    }
                }
                // Raised even when the assignment was null and nothing changed.
                FirePropertyChangedEvent("lstGroupNameID");
            }
        }

    #endregion

    /// <summary>
    /// Builds the combobox source from a copy of lstGroupNameID, adds a Default entry when none has
    /// the Default name, sorts and binds it. For example, groups Sales and Admin give Default,
    /// Admin, Sales. Any exception, such as a null list, is swallowed and leaves the combobox as it
    /// was.
    /// </summary>
    private void UpdateGroupComboBox()
        {
            try
            {
                // The added entry gets team_id "-1" and the localized Default name.
                GroupNameID df = new GroupNameID() { team_id = "-1", team_name = strings.DEFAULT };
                // Copying keeps the Add below from altering the list held in _lstGroupNameID.
                var lstMain = lstGroupNameID.ToList();
                // The check compares names only, so an existing group already named Default
                // suppresses the added entry.
                bool hasDefault = lstMain.ToList().Any(x => x.team_name == strings.DEFAULT);
                if (!hasDefault) lstMain.Add(df);

                // OrderByDescending on a bool puts true first, so the Default entry leads and the
                // rest follow in ascending name order.
                lstMain = lstMain.ToList().OrderByDescending(x => x.team_name == strings.DEFAULT).ThenBy(x => x.team_name).ToList();

                // The selection is set to the df instance built above. When a group already named
                // Default exists, df is not added to the list.
                GroupCombobox.SelectedItem = df;
                GroupCombobox.ItemsSource = lstMain;
            }
            catch (Exception ex)
            {
            }
        }
        private GroupNameID SelectedGrop { get; set; }



        /// <summary>
        /// Matches RemoteCertificateValidationCallback: it gets the server certificate, its chain
        /// and the policy flags, and returns whether the TLS handshake may proceed.
        /// </summary>
        private static bool CertificateValidationCallBack(
          object sender,
          System.Security.Cryptography.X509Certificates.X509Certificate certificate,
          System.Security.Cryptography.X509Certificates.X509Chain chain,
          System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // If the certificate is a valid, signed certificate, return true.
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }

            // If there are errors in the certificate chain, look at each error to determine the cause.
            if ((sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {
                // Every chain status is checked in order, and the first one that is not NoError
                // ends the loop with false. An untrusted root on a self-signed certificate and any
                // other failing status both reject; they differ only in the log line.
                if (chain != null && chain.ChainStatus != null)
                {
                    foreach (System.Security.Cryptography.X509Certificates.X509ChainStatus status in chain.ChainStatus)
                    {
                        // Subject equal to Issuer is how a self-signed certificate is told apart
                        // here; combined with UntrustedRoot it takes the dedicated rejection path.
                        if ((certificate.Subject == certificate.Issuer) &&
                           (status.Status == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.UntrustedRoot))
                        {
                            // Self-signed certificates with an untrusted root are rejected.
                            RPCSuiteLog.WriteLogFile($"RPC : Certificate Validation : Suit: Self-signed certificate with an untrusted root is rejected. ");
                            return false;
                        }
                        else
                        {
                            // This branch also rejects an untrusted root on a certificate that is
                            // not self-signed, since UntrustedRoot is not NoError.
                            if (status.Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NoError)
                            {
                                // If there are any other errors in the certificate chain, the certificate is invalid,
                                // so the method returns false.
                                RPCSuiteLog.WriteLogFile($"RPC : Certificate Validation : Suit :  the certificate is invalid ");
                                return false;
                            }
                        }
                    }
                }

                // When processing reaches this line, no chain element reported an error, so return true.
                return true;
            }
            else
            {
                // In all other cases, return false.
                RPCSuiteLog.WriteLogFile($"RPC : Certificate Validation : Suite : If there are errors in the certificate chain, look at each error to determine the cause. ");
                // This is reached when the flags are not None and lack
                // RemoteCertificateChainErrors, for example RemoteCertificateNameMismatch alone or
                // RemoteCertificateNotAvailable.
                return false;
            }
        }
    }
}
