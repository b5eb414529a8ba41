/*
 * On systems below Windows 7, queues a UI-thread change that collapses the HWAcclr element.
 */
using System;
using System.Management;
using System.Windows.Forms;

namespace ObriTo
{
    public partial class RemotePCSuit
    {
        void CheckForWin7()
        {
            // Runs before the check and outside the try, so App.IsWindows7orAbove is set before it
            // is read. An exception here is not logged by the catch below.
            IsWindows7andAbove();

            try
            {
                if (!App.IsWindows7orAbove)
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        (MethodInvoker)delegate()
                        {
                            this.HWAcclr.Visibility = System.Windows.Visibility.Collapsed;                         
                        });
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ CheckForWin7 [" + ex.ToString() + "]");
            }
      }
    }
}
