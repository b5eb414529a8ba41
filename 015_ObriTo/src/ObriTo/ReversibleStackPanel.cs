/*
 * Lays out children like a StackPanel but in reverse order, so the last child sits at the top or
 * left edge. Measuring is inherited from StackPanel; only the arrange pass is replaced.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace ObriTo
{
    public class ReversibleStackPanel : StackPanel
    {

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            double num1 = 0.0;
            double num2 = 0.0;
            // Example, horizontal: if the first child is 30 wide and the second 50, the second is
            // placed at x 0 and the first at x 50, for a total width of 80.
            foreach (UIElement element in Enumerable.Reverse<UIElement>(Enumerable.Cast<UIElement>(this.InternalChildren)))
            {
                Size finalSize;
                if (this.Orientation == Orientation.Horizontal)
                {
                    // Across the stacking axis, each child gets the larger of the panel's size and
                    // its own desired size.
                    finalSize = new Size(element.DesiredSize.Width, Math.Max(arrangeSize.Height, element.DesiredSize.Height));
                    element.Arrange(new Rect(new Point(num1, num2), finalSize));
                    num1 += finalSize.Width;
                }
                else
                {
                    finalSize = new Size(Math.Max(arrangeSize.Width, element.DesiredSize.Width), element.DesiredSize.Height);
                    element.Arrange(new Rect(new Point(num1, num2), finalSize));
                    num2 += finalSize.Height;
                }
            }
            // The size returned is the summed length along the stacking axis and the given size
            // across it.
            if (this.Orientation != Orientation.Horizontal)
            {
                return new Size(arrangeSize.Width, num2);
            }
            return new Size(num1, arrangeSize.Height);
        }
    }
}
