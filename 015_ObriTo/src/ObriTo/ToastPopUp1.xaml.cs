/*
 * Drives two parallel tool strips in one window. The handlers without a 1 suffix work on
 * CursorBorderHost, PenBorderHost, EraserBorderHost, AddTextBorder, ShapeBorder, HighLighterBorder
 * and EditBorder, and the handlers ending in 1 work on CursorBorder, PenBorder, EraserBorder,
 * AddTextBorder1, ShapeBorder1, HighLighterBorder1 and EditBorder1. Each tool handler clears every
 * border of its strip, highlights the chosen one and writes the tool name into the shared style
 * field. It then copies that tool's saved settings from the Host-suffixed fields into the working
 * fields and calls DrawClickHost. Popups are opened or closed mostly through queued dispatcher
 * actions, and the Start and End methods switch a strip's toggle on or clear its highlights.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for ToastPopUp1.xaml
    /// </summary>
    public partial class ToastPopUp_New : Window
    {
        /// <summary>
        /// Selects the shape tool on the Host strip and toggles its shape popup. The edit border
        /// gets only its background reset, because the edit highlight in EditButton_Click never
        /// sets a border brush.
        /// </summary>
        private void Shape_Click(object sender, RoutedEventArgs e)
        {

            // Every border of the strip is cleared before one is highlighted, so after the handler
            // only the shape tool looks selected. Each assignment creates a new brush instead of
            // sharing one instance.
            CursorBorderHost.BorderBrush = new SolidColorBrush(Colors.Transparent);
            CursorBorderHost.Background = new SolidColorBrush(Colors.Transparent);

            PenBorderHost.BorderBrush = new SolidColorBrush(Colors.Transparent);
            PenBorderHost.Background = new SolidColorBrush(Colors.Transparent);

            EraserBorderHost.BorderBrush = new SolidColorBrush(Colors.Transparent);
            EraserBorderHost.Background = new SolidColorBrush(Colors.Transparent);

            AddTextBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            AddTextBorder.Background = new SolidColorBrush(Colors.Transparent);

            // BrushConverter parses the hex text into a SolidColorBrush on each call, which is why
            // the cast holds. This border/background pair is the selected-tool look used by every
            // tool except edit.
            ShapeBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#9DB2C1");
            ShapeBorder.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#E5F4FF");

            HighLighterBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            HighLighterBorder.Background = new SolidColorBrush(Colors.Transparent);

            EditBorder.Background = new SolidColorBrush(Colors.Transparent);

            // The same style field is written by both strips, so the last handler to run on either
            // strip decides its value. Every handler sets it before DrawClickHost is called.
            style = "Shape";

            // These copies happen before DrawClickHost, so the working fields already hold the
            // shape tool's saved opacity, colour, thickness and fill when that call is made.
            ShapeOpacity = ShapeOpacityHost;
            selectedColor = selectedColorHost;
            thickness = thicknessHost;
            fillShape = fillShapeHost;

            DrawClickHost();
            // IsOpen is read now, before any queued action runs, so the choice uses the state from
            // before this click. Example: with the popup closed, a first click queues an open, and
            // a second click then sees true and queues a close.
            if (ShapePopUp.IsOpen)
            {
                // BeginInvoke queues the change on the window's dispatcher, so it runs after this
                // click handler has returned. Both branches also close the text popup, so it never
                // stays open beside the shape popup.
                this.Dispatcher.BeginInvoke(new Action(() => { ShapePopUp.IsOpen = false; TextFeaturePopUp.IsOpen = false; }));
            }
            else 
            {
                this.Dispatcher.BeginInvoke(new Action(() => { ShapePopUp.IsOpen = true; TextFeaturePopUp.IsOpen = false; }));

            }
        }

        /// <summary>
        /// Selects edit mode on the Host strip. Unlike the other tools, it marks the selection only
        /// with a background colour and leaves every border brush transparent. It copies no Host
        /// settings, and it leaves the shape popup as it is.
        /// </summary>
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            CursorBorderHost.BorderBrush = new SolidColorBrush(Colors.Transparent);
            CursorBorderHost.Background = new SolidColorBrush(Colors.Transparent);

            PenBorderHost.BorderBrush = new SolidColorBrush(Colors.Transparent);
            PenBorderHost.Background = new SolidColorBrush(Colors.Transparent);

            EraserBorderHost.BorderBrush = new SolidColorBrush(Colors.Transparent);
            EraserBorderHost.Background = new SolidColorBrush(Colors.Transparent);

            AddTextBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            AddTextBorder.Background = new SolidColorBrush(Colors.Transparent);

            ShapeBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            ShapeBorder.Background = new SolidColorBrush(Colors.Transparent);

            HighLighterBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            HighLighterBorder.Background = new SolidColorBrush(Colors.Transparent);

            EditBorder.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#bbdcf2");

            style = "EditCursor";
            DrawClickHost();

            // Only the text popup is closed here. The close is queued, so it happens after the
            // handler and after DrawClickHost has returned.
            this.Dispatcher.BeginInvoke(new Action(() => { TextFeaturePopUp.IsOpen = false; }));
        }

        /// <summary>
        /// Switches the Host strip's toggle on if it is off. IsChecked is a nullable bool, so a
        /// null (indeterminate) value does not equal false and is left unchanged, as is a toggle
        /// that is already on.
        /// </summary>
        private void ToastPopUpWBStart()
        {
            if (ShowHideToggleButton.IsChecked == false)
            {
                ShowHideToggleButton.IsChecked = true;
            }
        }

        /// <summary>
        /// Clears the highlight from every tool border on the Host strip, including the edit
        /// background, so no tool looks selected. Only brushes change: style, the working settings
        /// and the popups keep whatever the last handler left.
        /// </summary>
        public void ToastPopUpWBEnd()
        {
            CursorBorderHost.BorderBrush = new SolidColorBrush(Colors.Transparent);
            CursorBorderHost.Background = new SolidColorBrush(Colors.Transparent);

            PenBorderHost.BorderBrush = new SolidColorBrush(Colors.Transparent);
            PenBorderHost.Background = new SolidColorBrush(Colors.Transparent);

            EraserBorderHost.BorderBrush = new SolidColorBrush(Colors.Transparent);
            EraserBorderHost.Background = new SolidColorBrush(Colors.Transparent);

            AddTextBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            AddTextBorder.Background = new SolidColorBrush(Colors.Transparent);

            ShapeBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            ShapeBorder.Background = new SolidColorBrush(Colors.Transparent);

            HighLighterBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            HighLighterBorder.Background = new SolidColorBrush(Colors.Transparent);

            EditBorder.Background = new SolidColorBrush(Colors.Transparent);
        }

        /// <summary>
        /// Mirrors the colour popup's open state on ColorBorder1. True gives it the selected-tool
        /// brushes and false makes it transparent. The setter has no equality check, so assigning
        /// the same value still rebuilds the brushes and calls OnPropertyChanged.
        /// </summary>
        public bool IsColorPopUpOpen1
        {
            get { return _isColorPopUpOpen1; }
            set
            {
                _isColorPopUpOpen1 = value;
                if (_isColorPopUpOpen1)
                {
                    // The brushes are applied before OnPropertyChanged is called, so anything
                    // reacting to that call already sees the updated border.
                    ColorBorder1.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#9DB2C1"); ;
                    ColorBorder1.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#E5F4FF"); ;
                }
                else
                {
                    ColorBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    ColorBorder1.Background = new SolidColorBrush(Colors.Transparent);
                }
                OnPropertyChanged("IsColorPopUpOpen");
            }
        }
        /// <summary>
        /// Does for SizeDropDownBorder1 what IsColorPopUpOpen1 does for ColorBorder1. Here too the
        /// brushes are set before OnPropertyChanged is called, and they are set again even when the
        /// value has not changed.
        /// </summary>
        public bool IsSizePopUpOpen1
        {
            get { return _isSizePopUpOpen1; }
            set
            {
                _isSizePopUpOpen1 = value;

                if (_isSizePopUpOpen1)
                {
                    SizeDropDownBorder1.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#9DB2C1"); ;
                    SizeDropDownBorder1.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#E5F4FF"); ;
                }
                else
                {
                    SizeDropDownBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    SizeDropDownBorder1.Background = new SolidColorBrush(Colors.Transparent);
                }
                OnPropertyChanged("IsSizePopUpOpen");
            }
        }

        /// <summary>
        /// Opens the colour popup of the 1 strip at once, not through the dispatcher, while the
        /// text popup's close is queued. selectedColor is reloaded from selectedColorHost, so the
        /// working colour matches the saved one when the popup opens.
        /// </summary>
        private void ColorDropDownButton_Click1(object sender, RoutedEventArgs e)
        {
            ColorPopUp1.IsOpen = true;
            selectedColor = selectedColorHost;

            this.Dispatcher.BeginInvoke(new Action(() => { TextFeaturePopUp1.IsOpen = false; }));
        }

        /// <summary>
        /// Opens the size popup at once and reloads thickness from thicknessHost. The text popup's
        /// close is still queued, so it runs after this handler returns.
        /// </summary>
        private void SizeDropDownButton_Click1(object sender, RoutedEventArgs e)
        {
            SizePopUp1.IsOpen = true;
            thickness = thicknessHost;

            this.Dispatcher.BeginInvoke(new Action(() => { TextFeaturePopUp1.IsOpen = false; }));
        }

        /// <summary>
        /// Selects the pen on the 1 strip. Its borders are CursorBorder, PenBorder and EraserBorder
        /// with no suffix, and the rest of its borders end in 1. The pen takes colour and thickness
        /// from the Host fields before DrawClickHost. It opens no popup.
        /// </summary>
        private void PenHost_Click1(object sender, RoutedEventArgs e)
        {
            CursorBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            CursorBorder.Background = new SolidColorBrush(Colors.Transparent);

            PenBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#9DB2C1");
            PenBorder.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#E5F4FF");

            EraserBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            EraserBorder.Background = new SolidColorBrush(Colors.Transparent);

            AddTextBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
            AddTextBorder1.Background = new SolidColorBrush(Colors.Transparent);

            ShapeBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
            ShapeBorder1.Background = new SolidColorBrush(Colors.Transparent);

            HighLighterBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
            HighLighterBorder1.Background = new SolidColorBrush(Colors.Transparent);

            EditBorder1.Background = new SolidColorBrush(Colors.Transparent);

            style = "Pen";
            selectedColor = selectedColorHost;
            thickness = thicknessHost;
            DrawClickHost();
            this.Dispatcher.BeginInvoke(new Action(() => { TextFeaturePopUp1.IsOpen = false; }));
        }

        /// <summary>
        /// Selects the highlighter on the 1 strip. It loads exactly the same two settings as the
        /// pen, colour and thickness, so the two tools differ here only in the style string and the
        /// highlighted border.
        /// </summary>
        private void HighLighter_Click1(object sender, RoutedEventArgs e)
        {
            CursorBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            CursorBorder.Background = new SolidColorBrush(Colors.Transparent);

            PenBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            PenBorder.Background = new SolidColorBrush(Colors.Transparent);

            EraserBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            EraserBorder.Background = new SolidColorBrush(Colors.Transparent);

            AddTextBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
            AddTextBorder1.Background = new SolidColorBrush(Colors.Transparent);

            ShapeBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
            ShapeBorder1.Background = new SolidColorBrush(Colors.Transparent);

            HighLighterBorder1.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#9DB2C1");
            HighLighterBorder1.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#E5F4FF");

            EditBorder1.Background = new SolidColorBrush(Colors.Transparent);

            style = "HighLighter";
            selectedColor = selectedColorHost;
            thickness = thicknessHost;
            DrawClickHost();
            this.Dispatcher.BeginInvoke(new Action(() => { TextFeaturePopUp1.IsOpen = false; }));
        }

        /// <summary>
        /// Selects the eraser on the 1 strip. Only thickness is reloaded, so selectedColor keeps
        /// whatever value the previous tool left in it.
        /// </summary>
        private void EraserHost_Click1(object sender, RoutedEventArgs e)
        {
            CursorBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            CursorBorder.Background = new SolidColorBrush(Colors.Transparent);

            PenBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            PenBorder.Background = new SolidColorBrush(Colors.Transparent);

            EraserBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#9DB2C1");
            EraserBorder.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#E5F4FF");

            AddTextBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
            AddTextBorder1.Background = new SolidColorBrush(Colors.Transparent);

            ShapeBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
            ShapeBorder1.Background = new SolidColorBrush(Colors.Transparent);

            HighLighterBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
            HighLighterBorder1.Background = new SolidColorBrush(Colors.Transparent);

            EditBorder1.Background = new SolidColorBrush(Colors.Transparent);

            style = "Eraser";
            // Thickness is the only Host field copied for this tool.
            thickness = thicknessHost;
            DrawClickHost();
            this.Dispatcher.BeginInvoke(new Action(() => { TextFeaturePopUp1.IsOpen = false; }));
        }

        /// <summary>
        /// Selects the text tool on the 1 strip and toggles its text popup. This handler copies the
        /// most settings of any tool.
        /// </summary>
        private void AddText_Click1(object sender, RoutedEventArgs e)
        {
            CursorBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            CursorBorder.Background = new SolidColorBrush(Colors.Transparent);

            PenBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            PenBorder.Background = new SolidColorBrush(Colors.Transparent);

            EraserBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            EraserBorder.Background = new SolidColorBrush(Colors.Transparent);

            AddTextBorder1.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#9DB2C1");
            AddTextBorder1.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#E5F4FF");

            ShapeBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
            ShapeBorder1.Background = new SolidColorBrush(Colors.Transparent);

            HighLighterBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
            HighLighterBorder1.Background = new SolidColorBrush(Colors.Transparent);

            EditBorder1.Background = new SolidColorBrush(Colors.Transparent);

            style = "AddText";


            // The text formatting fields, ShapeOpacity and the colour are all loaded from their
            // Host copies before DrawClickHost. ShapeOpacity is copied here as well as in the
            // shape handlers.
            tBold = tBoldHost;
            tItalic = tItalicHost;
            tUnderline = tUnderlineHost;
            tAlignment = tAlignmentHost;
            ShapeOpacity = ShapeOpacityHost;
            tSize = tSizeHost;
            selectedColor = selectedColorHost;
            tFont = tFontHost;
            DrawClickHost();

            // The toggle uses the state from before this click, as in the shape handlers. An open
            // popup queues a close, and a closed one queues an open.
            if (TextFeaturePopUp1.IsOpen)
            {
                this.Dispatcher.BeginInvoke(new Action(() => { TextFeaturePopUp1.IsOpen = false; }));
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(() => { TextFeaturePopUp1.IsOpen = true; }));
            }
        }

        /// <summary>
        /// Selects the cursor on the 1 strip. No Host settings are copied, so the working colour,
        /// thickness and text fields keep the values left by the last tool.
        /// </summary>
        private void CursorHost_Click1(object sender, RoutedEventArgs e)
        {
            CursorBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#9DB2C1");
            CursorBorder.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#E5F4FF");

            PenBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            PenBorder.Background = new SolidColorBrush(Colors.Transparent);

            EraserBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            EraserBorder.Background = new SolidColorBrush(Colors.Transparent);

            AddTextBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
            AddTextBorder1.Background = new SolidColorBrush(Colors.Transparent);

            ShapeBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
            ShapeBorder1.Background = new SolidColorBrush(Colors.Transparent);

            HighLighterBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
            HighLighterBorder1.Background = new SolidColorBrush(Colors.Transparent);

            EditBorder1.Background = new SolidColorBrush(Colors.Transparent);

            style = "Cursor";
            DrawClickHost();
            this.Dispatcher.BeginInvoke(new Action(() => { TextFeaturePopUp1.IsOpen = false; }));
        }

        /// <summary>
        /// Mirrors Shape_Click on the 1 strip, using ShapePopUp1 and TextFeaturePopUp1 instead of
        /// the Host strip's popups. The shape settings are loaded the same way, and the shape popup
        /// is toggled from its current state.
        /// </summary>
        private void Shape_Click1(object sender, RoutedEventArgs e)
        {

            CursorBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            CursorBorder.Background = new SolidColorBrush(Colors.Transparent);

            PenBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            PenBorder.Background = new SolidColorBrush(Colors.Transparent);

            EraserBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            EraserBorder.Background = new SolidColorBrush(Colors.Transparent);

            AddTextBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
            AddTextBorder1.Background = new SolidColorBrush(Colors.Transparent);

            ShapeBorder1.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#9DB2C1");
            ShapeBorder1.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#E5F4FF");

            HighLighterBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
            HighLighterBorder1.Background = new SolidColorBrush(Colors.Transparent);

            EditBorder1.Background = new SolidColorBrush(Colors.Transparent);

            style = "Shape";

            ShapeOpacity = ShapeOpacityHost;
            selectedColor = selectedColorHost;
            thickness = thicknessHost;
            fillShape = fillShapeHost;

            DrawClickHost();
            // With the popup closed, the queued action opens ShapePopUp1 and closes
            // TextFeaturePopUp1. With it open, both are closed.
            if (ShapePopUp1.IsOpen)
            {
                this.Dispatcher.BeginInvoke(new Action(() => { ShapePopUp1.IsOpen = false; TextFeaturePopUp1.IsOpen = false; }));
            }
            else 
            {
                this.Dispatcher.BeginInvoke(new Action(() => { ShapePopUp1.IsOpen = true; TextFeaturePopUp1.IsOpen = false; }));

            }
        }

        /// <summary>
        /// Mirrors EditButton_Click on the 1 strip. Only EditBorder1's background marks the
        /// selection, and no Host settings are copied.
        /// </summary>
        private void EditButton_Click1(object sender, RoutedEventArgs e)
        {
            CursorBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            CursorBorder.Background = new SolidColorBrush(Colors.Transparent);

            PenBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            PenBorder.Background = new SolidColorBrush(Colors.Transparent);

            EraserBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            EraserBorder.Background = new SolidColorBrush(Colors.Transparent);

            AddTextBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
            AddTextBorder1.Background = new SolidColorBrush(Colors.Transparent);

            ShapeBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
            ShapeBorder1.Background = new SolidColorBrush(Colors.Transparent);

            HighLighterBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
            HighLighterBorder1.Background = new SolidColorBrush(Colors.Transparent);

            EditBorder1.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#bbdcf2");

            style = "EditCursor";
            DrawClickHost();

            this.Dispatcher.BeginInvoke(new Action(() => { TextFeaturePopUp1.IsOpen = false; }));
        }

        /// <summary>
        /// Switches ShowHideToggleButton1 on when it is false, in the same way ToastPopUpWBStart
        /// does for the Host strip. A null IsChecked is left unchanged.
        /// </summary>
        private void TrayIconWBStart()
        {
            if (ShowHideToggleButton1.IsChecked == false)
            {
                ShowHideToggleButton1.IsChecked = true;
            }
        }

        /// <summary>
        /// Clears every tool highlight on the 1 strip, including EditBorder1's background. It
        /// leaves style, the working fields and the popups untouched. It is private, while its
        /// Host-strip counterpart ToastPopUpWBEnd is public.
        /// </summary>
        private void TrayIconWBEnd()
        {
            CursorBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            CursorBorder.Background = new SolidColorBrush(Colors.Transparent);

            PenBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            PenBorder.Background = new SolidColorBrush(Colors.Transparent);

            EraserBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            EraserBorder.Background = new SolidColorBrush(Colors.Transparent);

            AddTextBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
            AddTextBorder1.Background = new SolidColorBrush(Colors.Transparent);

            ShapeBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
            ShapeBorder1.Background = new SolidColorBrush(Colors.Transparent);

            HighLighterBorder1.BorderBrush = new SolidColorBrush(Colors.Transparent);
            HighLighterBorder1.Background = new SolidColorBrush(Colors.Transparent);

            EditBorder1.Background = new SolidColorBrush(Colors.Transparent);

        }

    }
}
