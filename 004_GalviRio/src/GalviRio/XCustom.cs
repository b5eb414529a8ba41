/*
 * Lets the user drag out a shape whose outline comes from a path-data string given to the
 * constructor. Create parses that string into a faint, zero-sized Path at the press point. Update
 * resizes the Path to the rectangle spanned from the start point to the pointer, and Stretch.Fill
 * scales the geometry to fit. Create must run before Update.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GalviRio
{
    public class XCustom : XShape, IShape
    {
        private Path Drawing;
        private string shapeData;

        public XCustom(ToastPopUP ToastPopUp, string data) : base(ToastPopUp)
        {
            Drawer = ToastPopUp;
            inkCanvas = Drawer.Whiteboard.InkCanvas;
            // The string is parsed only in Create, so an invalid one throws there, not here.
            shapeData = data;
        }

        public XCustom()
        {
        }

        public void Create(Point e)
        {
            IsDrawing = true;
            StartPoint = e;
            Drawing = new Path
            {
                Data = Geometry.Parse(shapeData),
                Fill = Drawer.fillShape ? new SolidColorBrush(Drawer.selectedColor) : new SolidColorBrush(Colors.Transparent),
                Stroke = new SolidColorBrush(Drawer.selectedColor),
                StrokeThickness = Drawer.thickness,
                Width = 0,
                Height = 0,
                Opacity = 0.2,
                Stretch = Stretch.Fill,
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
        /// Example: start (100,100) with the pointer at (60,130) gives width -40 and height 30, so
        /// the path becomes 40×30 with left 60 and top 100. Holding LeftShift forces the height to
        /// equal the width's size, 40.
        /// </summary>
        public void Update(Point e)
        {
            if (!IsDrawing) return;
            double width = e.X - StartPoint.X;
            double height = e.Y - StartPoint.Y;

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
            InkCanvas.SetLeft(Drawing, width < 0 ? StartPoint.X - Drawing.Width : StartPoint.X);
            InkCanvas.SetTop(Drawing, height < 0 ? StartPoint.Y - Drawing.Height : StartPoint.Y);
        }

        /// <summary>
        /// Measures from the shape's centre, found from its canvas left and top plus half its size,
        /// to currentPosition; previousPosition only decides whether 360 is subtracted before the
        /// absolute value is taken.
        /// </summary>
        private double CalculateAngle(Point previousPosition, Point currentPosition)
        {
            double diffY = currentPosition.Y - ((InkCanvas.GetTop(Drawing) + (Drawing.Height / 2)));
            double diffX = currentPosition.X - ((InkCanvas.GetLeft(Drawing) + (Drawing.Width / 2)));

            double angle = (Math.Atan2(diffY, diffX) * (180 / Math.PI));
            angle *= (180 / Math.PI);
            if (previousPosition.Y < currentPosition.Y)
            {
                angle -= 360;
            }
            return Math.Abs(angle);
        }
    }
}
