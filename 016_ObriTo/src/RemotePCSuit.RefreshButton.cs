/*
 * Handles the refresh button on this window by clearing the pending rename list and running
 * DoRefresh on the calling thread behind a wait cursor.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObriTo.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.NetworkInformation;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using WebSocketClient;

namespace ObriTo
{
    public partial class RemotePCSuit : Window, System.ComponentModel.INotifyPropertyChanged
    {



        private void refreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Emptied before DoRefresh runs, so the refresh starts from an empty list.
            TobeRenamedList.Clear();
            this.Cursor = System.Windows.Input.Cursors.Wait;
            DoRefresh();
            // Reached only after DoRefresh returns, so the wait cursor covers the whole refresh.
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
    }

    
}
