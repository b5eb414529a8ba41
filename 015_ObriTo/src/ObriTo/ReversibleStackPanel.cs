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
            double offsetX = 0.0;
            double offsetY = 0.0;
            foreach (UIElement element in Enumerable.Reverse<UIElement>(Enumerable.Cast<UIElement>(this.InternalChildren)))
            {
                Size finalSize;
                if (this.Orientation == Orientation.Horizontal)
                {
                    finalSize = new Size(element.DesiredSize.Width, Math.Max(arrangeSize.Height, element.DesiredSize.Height));
                    element.Arrange(new Rect(new Point(offsetX, offsetY), finalSize));
                    offsetX += finalSize.Width;
                }
                else
                {
                    finalSize = new Size(Math.Max(arrangeSize.Width, element.DesiredSize.Width), element.DesiredSize.Height);
                    element.Arrange(new Rect(new Point(offsetX, offsetY), finalSize));
                    offsetY += finalSize.Height;
                }
            }
            if (this.Orientation != Orientation.Horizontal)
            {
                return new Size(arrangeSize.Width, offsetY);
            }
            return new Size(offsetX, arrangeSize.Height);
        }
    }
}
