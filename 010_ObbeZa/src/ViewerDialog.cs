using System.Windows;

namespace ObbeZa
{
    /// <summary>Display types of the viewer's message boxes (see CommonUtilityFunctions).</summary>
    public static class DialogBox
    {
        public enum MsgType
        {
            OkOnly = 2,
            YesNo = 3
        }
    }

    /// <summary>Base of the viewer's plain dialogs: a view's OK button calls Ok_Click, which closes it with OK once Accept agrees.</summary>
    public class ViewerDialog : Window
    {
        public ViewerDialog()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            MinWidth = 320;
        }

        protected void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (Accept())
                DialogResult = true;
        }

        /// <summary>Checks the input before the dialog closes with OK.</summary>
        protected virtual bool Accept() => true;
    }
}
