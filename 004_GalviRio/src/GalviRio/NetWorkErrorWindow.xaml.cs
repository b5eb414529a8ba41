/*
 * Shows a network-error dialog that the user can dismiss with OK or Close. When allowed, it also
 * offers a button that opens the proxy settings dialog held by the RemotePCMainUI singleton. The
 * constructor decides whether that button is shown, and the two hover handlers only swap the mouse
 * cursor.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;

namespace GalviRio
{
  public partial class NetWorkErrorWindow : Window
  {
    public NetWorkErrorWindow()
    {
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            InitializeComponent();

      // The proxy button is hidden if any one of these holds: Is_LocalProxy_Automated reads "1",
      // the Login entry under DesktopIconClick reads "false", or WebLauncher.IsLinkProcess is
      // true. The reads are exact string matches, so any other value leaves the button visible.
      if (ConfigurationIniFile.GetInstance.Read("Is_LocalProxy_Automated", "General Settings") == "1" ||
        ConfigurationIniFile.GetInstance.Read("Login", "DesktopIconClick") == "false" || WebLauncher.IsLinkProcess)
      {
          btnProxySettings.Visibility = Visibility.Collapsed;
      }
    }

        private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    private void btnProxySettings_Click(object sender, RoutedEventArgs e)
    {
      Window objCurrentWindow = RemotePCMainUI.GetInstance.GetCurrentParrentWindow();
      // Owner is set only for an existing, visible parent, so the modal proxy dialog stays above
      // that window.
      if (objCurrentWindow != null && objCurrentWindow.IsVisible)
      {
          RemotePCMainUI.GetInstance.objProxySetting.Owner = objCurrentWindow;
      }
      ExtensionMethodsHelper.ShowDialogExtention(RemotePCMainUI.GetInstance.objProxySetting);
      RemotePCMainUI.GetInstance.objProxySetting = null; //Assign Null value and allow user to create new instance of dialog  

    }

    private void ProxySettings_MouseEnter(object sender, MouseEventArgs e)
    {
      try
      {
        // OverrideCursor applies to the whole application and is skipped while the wait cursor
        // shows; MouseLeave clears it to null under the same check.
        if (this.Cursor != Cursors.Wait) { Mouse.OverrideCursor = Cursors.Hand; }
      }
      catch (Exception)
      { }
    }

    private void ProxySettings_MouseLeave(object sender, MouseEventArgs e)
    {
      try
      {
        if (this.Cursor != Cursors.Wait) { Mouse.OverrideCursor = null; }
      }
      catch (Exception)
      { }
    }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
