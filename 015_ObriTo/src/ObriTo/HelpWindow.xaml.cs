using System.Windows;
using System.Windows.Input;

namespace ObriTo
{
    /// <summary>
    /// A help balloon beside the main window; a click hides it.
    /// </summary>
    public partial class HelpWindow : Window
    {
        public HelpWindow(Window owner, string text)
        {
            InitializeComponent();
            Title = App.ProductName;
            Owner = owner;
            MessageText.Text = text;
        }

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Hide();
        }
    }
}
