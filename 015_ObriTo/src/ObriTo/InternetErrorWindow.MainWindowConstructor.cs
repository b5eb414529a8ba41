namespace ObriTo
{
    public partial class InternetErrorWindow
    {
        /// <summary>
        /// Opened by the main window: closing it clears the main window's reference too.
        /// </summary>
        public InternetErrorWindow(RemotePCSuit mainWindow) : this(mainWindow.hostCompactView)
        {
            Closed += (s, e) => mainWindow.IEW = null;
        }
    }
}
