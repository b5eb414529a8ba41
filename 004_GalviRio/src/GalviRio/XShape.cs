/*
 * Holds the state shared by the whiteboard shape tools and their common end-of-drawing step;
 * ToType is a generic cast helper.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace GalviRio
{
    public static class Extensions
    {
        /// <summary>
        /// A direct cast that throws InvalidCastException when o is not a T.
        /// </summary>
        public static T ToType<T>(this object o)
        {
            return (T)o;
        }
    }
    public class XShape
    {
        internal bool IsDrawing;
        public Point StartPoint;
        public string Id;

        public InkCanvas inkCanvas;
        public ToastPopUP Drawer;
        public Shape OwnedShape;
        public XShape(ToastPopUP ToastPopUp)
        {
            Drawer = ToastPopUp;
            inkCanvas = Drawer.Whiteboard.InkCanvas;
            Id = Guid.NewGuid().ToString();
        }

        public XShape()
        {
        }

        /// <summary>
        /// Lifts the preview opacity to Drawer.ShapeOpacity and clears IsObjectCreating; OwnedShape
        /// must already be set by Create.
        /// </summary>
        public virtual void Finish()
        {
            IsDrawing = false;
            OwnedShape.Opacity = Drawer.ShapeOpacity;
            Drawer.IsObjectCreating = false;
            Drawer.IsDrawEnded = true;
        }

        public void Cancel()
        { 
        }
    }
}
