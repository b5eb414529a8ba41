namespace ObbeZa
{
    /// <summary>Tells where the command-line session's text was saved.</summary>
    public partial class SavePopup : ViewerDialog
    {
        public SavePopup()
        {
            InitializeComponent();
        }
    }
}
