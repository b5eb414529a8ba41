using System;
using System.Timers;
using System.Windows;
using System.Security.Cryptography;
using System.Net.Sockets;
using Microsoft.Win32;
using System.Reflection;

namespace BranoVo
{
    public partial class FileTransferHostUI : Window
    {
        public void UpdateStopOrClose(string data)
        {
            try
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                {
                    StopFT.Content = data;
                }));
            }
            catch (Exception ex)
            {
                FileBrowser.cs.RPCFTLog.WriteLogFile("Exception in UpdateStopOrClose : " + ex.Message);
            }
        }

       
    }
}
