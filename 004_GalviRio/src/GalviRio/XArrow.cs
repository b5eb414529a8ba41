/*
 * Lets the user drag out an arrow on the whiteboard's InkCanvas. Create adds a semi-transparent
 * line and a separate arrowhead element at the press point. Update moves the line's end, then
 * turns and re-centres the head on it. Finish hands over to the base class and then replaces both
 * elements with one Path that holds the line and head geometry. The head size is fixed in the
 * constructor from the drawer's thickness, and Create must run before Update or Finish because
 * both read Drawing and Arrow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GalviRio
{
    public class XArrow : XShape, IShape
    { 
        public Line Drawing;
        public Border Arrow;
        private double arrowSize;

        public XArrow(ToastPopUP ToastPopUp) : base(ToastPopUp)
        {
            Drawer = ToastPopUp; 
            inkCanvas = Drawer.Whiteboard.InkCanvas;
            // Example: a thickness of 4 gives a head box of 36 units.
            arrowSize = 32 + Drawer.thickness;
        }

        /// <summary>
        /// Leaves Drawer, inkCanvas and arrowSize unset; Create reads Drawer, so only the other
        /// constructor prepares an instance for drawing.
        /// </summary>
        public XArrow()
        {
        }

        public void Create(Point e)
        {
            IsDrawing = true;
            StartPoint = e;
            Drawing = new Line
            {
                X1 = e.X,
                Y1 = e.Y,
                X2 = e.X,
                Y2 = e.Y,
                Opacity = 0.5,
                StrokeThickness = Drawer.thickness,
                Stroke = new SolidColorBrush(Drawer.selectedColor),
                Tag = this,
                Uid = Guid.NewGuid().ToString(),
            };

            // OwnedShape records the line as this tool's shape; the head Border is tracked
            // separately in Arrow.
            OwnedShape = Drawing;
            Arrow = new Border()
            {
                Background = new SolidColorBrush(Colors.Transparent),
                Width = arrowSize,
                Height = arrowSize,
                Opacity = 0.5,
                RenderTransformOrigin = new Point(0.5, 0.5),
                Child = new Path
                {
                    Data = Geometry.Parse(CreateArrowHeadGeometry(arrowSize)),
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Stretch = Stretch.Fill,
                    Fill = new SolidColorBrush(Drawer.selectedColor),
                }
            };

            // Start and end points are the same here, so the head sits at the press point until
            // the first Update.
            InkCanvas.SetLeft(Arrow, e.X);
            InkCanvas.SetTop(Arrow, e.Y);
            inkCanvas.Children.Add(Arrow);
            inkCanvas.Children.Add(Drawing);
            
            Drawer.IsObjectCreating = true;
        }

        public void Update(Point e)
        {
            if (!IsDrawing) return;
            Drawing.X2 = e.X;
            Drawing.Y2 = e.Y;

            SetArrowPosition();
        }

        /// <summary>
        /// Declared with new, so it hides the base method rather than overriding it; only a call
        /// through an XArrow-typed reference merges the parts.
        /// </summary>
        public new void Finish()
        {
            base.Finish();
            CombineIntoSingleObject();
        }

        /// <summary>
        /// Centres the head box on the line's end and rotates it by the negated result of Angle.
        /// </summary>
        public void SetArrowPosition()
        {
            double angle = Angle(Drawing.X1, Drawing.Y1, Drawing.X2, Drawing.Y2);
            double left = Drawing.X2 - arrowSize / 2;
            double top = Drawing.Y2 - arrowSize / 2;

            Arrow.RenderTransform = new RotateTransform(-angle, 0.5, 0.5);

            InkCanvas.SetTop(Arrow, top);
            InkCanvas.SetLeft(Arrow, left);
        }

        /// <summary>
        /// Returns an angle whose negation, used as a clockwise WPF rotation, points the head along
        /// the line. For (0,0) to (10,10), Atan2 gives 45°; since cy&lt;ey this becomes 45-360 =
        /// -315, abs 315, so the rotation is -315, the same as 45° clockwise (down-right). For
        /// (0,10) to (10,0), it gives -45, abs 45, so the rotation is -45 (up-right).
        /// </summary>
        private double Angle(double cx, double cy, double ex, double ey)
        {
            var dy = ey - cy;
            var dx = ex - cx;
            var theta = Math.Atan2(dy, dx);
            theta *= 180 / Math.PI;
            if (cy < ey) theta -= 360;
            return Math.Abs(theta);
        }

        private string CreateArrowHeadGeometry(double size)
        {
            // A triangle with its tip at the origin pointing along +x, its base at x = -size/2
            // spanning y from -size/3 to +size/3; a size of 36 gives (0,0), (-18,12) and
            // (-18,-12).
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "M0,0 L-{0},{1} L-{2},-{3} Z", size / 2, size / 3, size / 2, size / 3);
        }

        /// <summary>
        /// Rotates the head geometry about its tip by the plain Atan2 angle and then moves it to
        /// the line's end, so the tip lands on (X2,Y2). It then swaps the temporary line and head
        /// for one Path placed at the group's bounds.
        /// </summary>
        private void CombineIntoSingleObject()
        {
            LineGeometry line = new LineGeometry(new Point(Drawing.X1, Drawing.Y1), new Point(Drawing.X2, Drawing.Y2));

            Geometry ArrowHead = Geometry.Parse(CreateArrowHeadGeometry(arrowSize)).Clone();
            var angle = CalculateAngle(Drawing.X1, Drawing.Y1, Drawing.X2, Drawing.Y2);
            var trans = new TransformGroup();

            trans.Children.Add(new RotateTransform(angle, 0, 0));
            trans.Children.Add(new TranslateTransform(Drawing.X2, Drawing.Y2));
            ArrowHead.Transform = trans;

            GeometryGroup gg = new GeometryGroup();
            gg.Children.Add(line);
            gg.Children.Add(ArrowHead);

            Path ArrowPath = new Path
            {
                Stroke = Drawing.Stroke,
                StrokeThickness = Drawing.StrokeThickness,
                Fill = new SolidColorBrush(Drawer.selectedColor),
                Data = gg,
                Stretch = Stretch.Fill,
                Opacity = Drawer.ShapeOpacity,
            };

            inkCanvas.Children.Remove(Drawing);
            inkCanvas.Children.Remove(Arrow);
            inkCanvas.Children.Add(ArrowPath);

            var bounds = gg.Bounds;
            InkCanvas.SetLeft(ArrowPath, bounds.Left);
            InkCanvas.SetTop(ArrowPath, bounds.Top);
        }

        private double CalculateAngle(double x1, double y1, double x2, double y2)
        {
            double xDiff = x2 - x1;
            double angle = Math.Atan2(y2 - y1, xDiff) * (180.0 / Math.PI);
            return angle;
        }
    }
}
