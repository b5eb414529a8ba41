// Stand-in for the gong-wpf-dragdrop package (not served): the handler interfaces, the drag/drop info
// and the attached properties (IsDragSource, IsDropTarget, DragHandler, DropHandler) that start a WPF
// drag from a pressed and moved element and hand DragOver/Drop to the handler.
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDragInfo
    {
        object Data { get; set; }
        DragDropEffects Effects { get; set; }
    }

    public interface IDropInfo
    {
        IDragInfo DragInfo { get; }
        DragDropEffects Effects { get; set; }
        UIElement VisualTarget { get; }
    }

    public interface IDragSource
    {
        void StartDrag(IDragInfo dragInfo);
        bool CanStartDrag(IDragInfo dragInfo);
        void Dropped(IDropInfo dropInfo);
        void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo);
        void DragCancelled();
        bool TryCatchOccurredException(Exception exception);
    }

    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }

    public class DragInfo : IDragInfo
    {
        public DragInfo(UIElement visualSource, Point dragStartPosition)
        {
            VisualSource = visualSource;
            DragStartPosition = dragStartPosition;
        }

        public object Data { get; set; }
        public DragDropEffects Effects { get; set; }
        public UIElement VisualSource { get; }
        public Point DragStartPosition { get; }
    }

    public class DropInfo : IDropInfo
    {
        public DropInfo(UIElement visualTarget, IDragInfo dragInfo)
        {
            VisualTarget = visualTarget;
            DragInfo = dragInfo;
        }

        public IDragInfo DragInfo { get; }
        public DragDropEffects Effects { get; set; }
        public UIElement VisualTarget { get; }
    }

    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));
        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));
        public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.RegisterAttached("DragHandler", typeof(IDragSource), typeof(DragDrop));
        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);
        public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);
        public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);
        public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);
        public static IDragSource GetDragHandler(UIElement target) => (IDragSource)target.GetValue(DragHandlerProperty);
        public static void SetDragHandler(UIElement target, IDragSource value) => target.SetValue(DragHandlerProperty, value);
        public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);
        public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

        static DragInfo pending;
        static DragInfo current;

        static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                element.PreviewMouseMove += DragSource_PreviewMouseMove;
                element.PreviewMouseLeftButtonUp += DragSource_PreviewMouseLeftButtonUp;
            }
            else
            {
                element.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
                element.PreviewMouseMove -= DragSource_PreviewMouseMove;
                element.PreviewMouseLeftButtonUp -= DragSource_PreviewMouseLeftButtonUp;
            }
        }

        static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                element.PreviewDragOver += DropTarget_DragOver;
                element.PreviewDrop += DropTarget_Drop;
            }
            else
            {
                element.PreviewDragOver -= DropTarget_DragOver;
                element.PreviewDrop -= DropTarget_Drop;
            }
        }

        static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var element = (UIElement)sender;
            pending = e.ClickCount == 1 ? new DragInfo(element, e.GetPosition(element)) : null;
        }

        static void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) => pending = null;

        static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var dragInfo = pending;
            if (dragInfo == null || e.LeftButton != MouseButtonState.Pressed || !ReferenceEquals(sender, dragInfo.VisualSource))
                return;
            var position = e.GetPosition(dragInfo.VisualSource);
            if (Math.Abs(position.X - dragInfo.DragStartPosition.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(position.Y - dragInfo.DragStartPosition.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            pending = null;
            // In this stub a source with no DragHandler never starts a drag. gong-wpf-dragdrop
            // falls back to its default drag handler instead.
            var handler = GetDragHandler(dragInfo.VisualSource);
            if (handler == null || !handler.CanStartDrag(dragInfo))
                return;
            handler.StartDrag(dragInfo);
            if (dragInfo.Effects == DragDropEffects.None || dragInfo.Data == null)
                return;
            current = dragInfo;
            try
            {
                // The data is stored under its own type as the format. gong-wpf-dragdrop stores it
                // under the package's own registered drag format, so drop targets outside this
                // stub see a different format.
                var result = System.Windows.DragDrop.DoDragDrop(dragInfo.VisualSource, new DataObject(dragInfo.Data.GetType(), dragInfo.Data), dragInfo.Effects);
                if (result == DragDropEffects.None)
                    handler.DragCancelled();
                handler.DragDropOperationFinished(result, dragInfo);
            }
            catch (Exception ex)
            {
                if (!handler.TryCatchOccurredException(ex))
                    throw;
            }
            finally
            {
                current = null;
            }
        }

        static void DropTarget_DragOver(object sender, DragEventArgs e)
        {
            // In this stub a target with no DropHandler leaves the event unhandled.
            // gong-wpf-dragdrop uses its default drop handler instead.
            var handler = GetDropHandler((UIElement)sender);
            if (handler == null)
                return;
            var dropInfo = new DropInfo((UIElement)sender, current);
            handler.DragOver(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        static void DropTarget_Drop(object sender, DragEventArgs e)
        {
            var handler = GetDropHandler((UIElement)sender);
            if (handler == null)
                return;
            var dropInfo = new DropInfo((UIElement)sender, current);
            handler.Drop(dropInfo);
            if (current != null)
                GetDragHandler(current.VisualSource)?.Dropped(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }
    }
}
