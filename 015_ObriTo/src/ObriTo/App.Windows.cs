namespace ObriTo
{
    public partial class App
    {
        // The update windows open at most once: set when shown, cleared when closed.
        public static VersionUpdate VU;
        public static CheckForUpdate ShowCFU;
    }
}
