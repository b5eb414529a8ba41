/*
 * Routes the About click on the RemotePCSuit window to the shared
 * CommonUtilityFunctions.AboutRemotePC helper, so this part of the partial class holds only the
 * event handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using ObriTo.Common;
using Newtonsoft.Json;
using System.Data;
using System.Web.Security;
using System.Windows.Automation.Peers;


namespace ObriTo
{
    public partial class RemotePCSuit : Window, INotifyPropertyChanged
    {

        internal void AboutRemotePC_Click(object sender, RoutedEventArgs e)
        {
            // Passes this window instance to the helper; sender and the event arguments are
            // ignored.
            CommonUtilityFunctions.AboutRemotePC(this);
        }
    }
}
