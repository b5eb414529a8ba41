/*
 * Draws a faded watermark object over a Control as a WPF adorner, hosted in one ContentPresenter
 * that is its only visual child. The constructor offsets it by the control's margin plus padding,
 * centers it for items controls other than ComboBox, and binds its visibility to the control's
 * IsVisible. Measuring sizes the presenter to the control's rendered size. The adorned element
 * must be a Control, because the Control property casts to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace ObbeZa
{
    /// <summary>
    /// Adorner that displays a watermark text over an element of your choice.
    /// </summary>
    internal class WatermarkAdorner : Adorner
    {
        #region Constructors

        public WatermarkAdorner(UIElement adornedElement, object watermark)
            : base(adornedElement)
        {
            contentPresenter = new ContentPresenter();
            contentPresenter.Content = watermark;
            contentPresenter.Opacity = 0.3;
            // Not hit-testable, so clicks and focus pass through the watermark to the control
            // beneath.
            this.IsHitTestVisible = false;
            // Only left and top are offset: a margin left of 2 with padding left of 4 places the
            // watermark 6 units in.
            contentPresenter.Margin = new Thickness(
                Control.Margin.Left + Control.Padding.Left,
                Control.Margin.Top + Control.Padding.Top,
                0,
                0);

            // ComboBox derives from ItemsControl, so it is excluded here to keep the top-left
            // placement.
            if (Control is ItemsControl && !(Control is ComboBox))
            {
                contentPresenter.VerticalAlignment = VerticalAlignment.Center;
                contentPresenter.HorizontalAlignment = HorizontalAlignment.Center;
            }

            // Visibility follows the adorned element's IsVisible, hiding the watermark whenever
            // the control is hidden.
            Binding binding = new Binding("IsVisible");
            binding.Source = adornedElement;
            binding.Converter = new BooleanToVisibilityConverter();
            this.SetBinding(VisibilityProperty, binding);
        }

        #endregion

        #region Private Fields

        private readonly ContentPresenter contentPresenter;

        #endregion

        #region Private Properties

        /// <summary>
        /// Exactly one child exists, so GetVisualChild returns the presenter for any index.
        /// </summary>
        protected override int VisualChildrenCount { get { return 1; } }

        private Control Control
        {
            get { return (Control)AdornedElement; }
        }

        #endregion

        #region Protected Methods

        protected override Visual GetVisualChild(int index) { return contentPresenter; }

        /// <summary>
        /// Ignores the constraint and always reports the control's rendered size, so the adorner
        /// covers the control exactly.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            contentPresenter.Measure(Control.RenderSize);
            return Control.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            contentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }

        #endregion
    }
}
