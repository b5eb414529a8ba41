using System.Windows;
using System.Windows.Input;

namespace ObriTo
{
    /// <summary>
    /// The whiteboard of a session toast: a transparent window over the screen whose ink canvas
    /// takes the toast's pen, eraser and shapes.
    /// </summary>
    public partial class WhiteboardCanvas : Window
    {
        private readonly ToastPopUp_New toast;

        public WhiteboardCanvas(ToastPopUp_New toast)
        {
            InitializeComponent();
            this.toast = toast;
        }

        private void InkCanvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            toast.StartShape(e.GetPosition(InkCanvas));
        }

        private void InkCanvas_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                toast.UpdateShape(e.GetPosition(InkCanvas));
        }

        private void InkCanvas_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            toast.EndShape();
        }
    }
}
