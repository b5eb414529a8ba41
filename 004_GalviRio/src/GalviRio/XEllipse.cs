/*
 * Draws an ellipse by dragging: Create places a zero-size, half-transparent Ellipse at the press
 * point, and Update sizes it toward the pointer, mirroring it when the drag goes left or up.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GalviRio
{
    public class XEllipse : XShape, IShape
    { 
        private Ellipse Drawing;
        public XEllipse(ToastPopUP ToastPopUp) : base(ToastPopUp)
        {
            Drawer = ToastPopUp;
            inkCanvas = Drawer.Whiteboard.InkCanvas;
        }

        public XEllipse()
        {
        }

        public void Create(Point e)
        {
            IsDrawing = true;
            StartPoint = e;
            Drawing = new Ellipse
            {
                Fill = Drawer.fillShape ? new SolidColorBrush(Drawer.selectedColor) : new SolidColorBrush(Colors.Transparent),
                Stroke = new SolidColorBrush(Drawer.selectedColor),
                StrokeThickness = Drawer.thickness,
                Width = 0,
                Height = 0,
                Opacity = 0.5,
                Tag = this,
                Uid = Guid.NewGuid().ToString(),
            };

            OwnedShape = Drawing;

            InkCanvas.SetLeft(Drawing, e.X);
            InkCanvas.SetTop(Drawing, e.Y);
            inkCanvas.Children.Add(Drawing);

            Drawer.IsObjectCreating = true;
        }

        /// <summary>
        /// Dragging left or up applies a -1 ScaleTransform about the top-left corner, which stays
        /// at the start point, so the shape grows toward the pointer. Example: start (100,100),
        /// pointer (60,130) gives xScale -1, Width 40 and Height 30, covering x 60 to 100 and y 100
        /// to 130. Left Shift forces Height to equal Width, while yScale still follows the vertical
        /// direction.
        /// </summary>
        public void Update(Point e)
        {
            if (!IsDrawing) return;
            double width = e.X - StartPoint.X;
            double height = e.Y - StartPoint.Y;
            int xScale = (width < 0 ? -1 : 1);
            int yScale = (height < 0 ? -1 : 1);
            Drawing.RenderTransform = new ScaleTransform(xScale, yScale);

            if (Keyboard.IsKeyDown(Key.LeftShift))
            {
                Drawing.Width = Math.Abs(width);
                Drawing.Height = Drawing.Width;
            }
            else
            {
                Drawing.Width = Math.Abs(width);
                Drawing.Height = Math.Abs(height);
            }
        }
    }
}
