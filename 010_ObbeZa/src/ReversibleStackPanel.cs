/*
 * Arranges a StackPanel's children in reverse order, so the last child in the collection lands
 * first, at the left or top edge.
 */
using System.Linq;
using System.Windows.Controls;
using System.Windows;

using System;

namespace ObbeZa
{
    public class ReversibleStackPanel : StackPanel
    {
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            double offset = 0, position = 0;

            // Children are walked last to first. Each keeps its desired length along the stacking
            // axis and is stretched to at least the panel's size across it. Only one of position
            // and offset ever advances.
            foreach (UIElement child in this.InternalChildren.Cast<UIElement>().Reverse())
            {
                if (Orientation == Orientation.Horizontal)
                {
                    var size = new Size(child.DesiredSize.Width, Math.Max(arrangeSize.Height, child.DesiredSize.Height));
                    child.Arrange(new Rect(new Point(position, offset), size));
                    position += size.Width;
                }
                else
                {
                    var size = new Size(Math.Max(arrangeSize.Width, child.DesiredSize.Width), child.DesiredSize.Height);
                    child.Arrange(new Rect(new Point(position, offset), size));
                    offset += size.Height;
                }
            }

            // The reported size is the summed stacking length, with the arranged size kept on the
            // other axis.
            if (Orientation == Orientation.Horizontal)
                return new Size(position, arrangeSize.Height);
            else
                return new Size(arrangeSize.Width, offset);
        }
    }
}
