/*
 * Draws a straight line by dragging: Create adds a zero-length Line at the press point, Update
 * moves its end, and Finish either cancels a zero-length result or repositions the line for
 * uniform stretching.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GalviRio
{
    public class XLine : XShape, IShape
    { 
        private Line Drawing;
        public XLine(ToastPopUP ToastPopUp) : base(ToastPopUp)
        {
            Drawer = ToastPopUp;
            inkCanvas = Drawer.Whiteboard.InkCanvas;
        }

        public XLine()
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
                Stroke = new SolidColorBrush(Drawer.selectedColor),
                StrokeThickness = Drawer.thickness,
                Opacity = 0.5,
                Tag = this,
                Uid = Guid.NewGuid().ToString(),
            };

            OwnedShape = Drawing;
            inkCanvas.Children.Add(Drawing);

            Drawer.IsObjectCreating = true;
        }

        public void Update(Point e)
        {
            if (!IsDrawing) return;
            Drawing.X2 = e.X;
            Drawing.Y2 = e.Y;
        }

        /// <summary>
        /// Hides rather than overrides XShape.Finish. When the start and end are identical it takes
        /// the Cancel path and skips repositioning. Otherwise Stretch.Uniform draws the geometry
        /// from the element's own origin, so the element is moved to the bounding box corner less
        /// half the stroke. Example: (50,80) to (20,10) with thickness 4 gives left 18 and top 8.
        /// </summary>
        public new void Finish()
        {
            base.Finish();
            if (Drawing.X1 == Drawing.X2 && Drawing.Y1 == Drawing.Y2)
            {
                Cancel();
                return;
            }

            Drawing.Stretch = Stretch.Uniform;

            double left = Math.Min(Drawing.X1, Drawing.X2);
            double top = Math.Min(Drawing.Y1, Drawing.Y2);
            InkCanvas.SetLeft(Drawing, left - Drawer.thickness / 2);
            InkCanvas.SetTop(Drawing, top - Drawer.thickness / 2);
        }
    }
}
