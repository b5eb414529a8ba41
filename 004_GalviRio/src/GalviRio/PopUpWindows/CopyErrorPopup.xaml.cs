/*
 * A reusable error popup control that exposes Title, Message, PlacementTarget and IsOpen as
 * dependency properties so that they can be bound from XAML. Changes to IsOpen and PlacementTarget
 * are passed on to the PopupControl element, and Title defaults to "Not Allowed". A left click on
 * the border closes the popup and clears IsOpen again, so that a later set to true counts as a
 * change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GalviRio.PopUpWindows
{
    /// <summary>
    /// Interaction logic for CopyErrorPopup.xaml
    /// </summary>
    public partial class CopyErrorPopup : UserControl
    {
        #region Dependancy Properties
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(CopyErrorPopup), new PropertyMetadata("Not Allowed"));
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(CopyErrorPopup), new PropertyMetadata(string.Empty));
        /// <summary>
        /// The callback runs only when the value changes, and it does nothing while PopupControl is
        /// still null, so a value set before InitializeComponent is not passed on to the popup.
        /// </summary>
        public static readonly DependencyProperty PlacementTargetProperty = DependencyProperty.Register("PlacementTarget", typeof(UIElement), typeof(CopyErrorPopup), new PropertyMetadata(null, OnPlacementTargetChanged));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen",typeof(bool),typeof(CopyErrorPopup), new PropertyMetadata(false, OnIsOpenChanged));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public UIElement PlacementTarget
        {
            get => (UIElement)GetValue(PlacementTargetProperty);
            set => SetValue(PlacementTargetProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CopyErrorPopup control && control.PopupControl != null)
            {
                // This keeps the popup's own IsOpen in step with the control's property.
                control.PopupControl.IsOpen =  (bool)e.NewValue;
            }
        }

        private static void OnPlacementTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CopyErrorPopup control && control.PopupControl != null)
            {
                control.PopupControl.PlacementTarget = e.NewValue as UIElement;
            }
        }
        #endregion

        public CopyErrorPopup()
        {
            InitializeComponent();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This closes the inner popup directly.
            this.PopupControl.IsOpen = false;
            // SetCurrentValue resets IsOpen without replacing a binding or local value. Without
            // this reset IsOpen would stay true, and a later set to true would not fire
            // OnIsOpenChanged, so the popup could not be reopened.
            SetCurrentValue(IsOpenProperty, false);
        }
    }
}
