// Stand-in for Emoji.Wpf's TextBlock: a WPF TextBlock; its Text, emoji included, is drawn by WPF itself.
namespace Emoji.Wpf
{
    public class TextBlock : System.Windows.Controls.TextBlock
    {
    }
}
