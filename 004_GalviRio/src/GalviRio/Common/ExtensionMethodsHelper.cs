// ContainsWithIgnoreCase: 008's first-commit ExtensionClass (ObriTo.csproj)
global using static ObriTo.Common.ExtensionClass;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace GalviRio
{
    public static class ExtensionMethodsHelper
    {
        /// <summary>The text decoded from Base64 when it is Base64 (UnicodeConversionUtility.ConvertFromBase64).</summary>
        public static string ConvertFromBase64(this string text, string isUnicode)
        {
            return UnicodeConversionUtility.GetInstance.ConvertFromBase64(text, isUnicode);
        }

        /// <summary>
        /// Opens the window modally over the application's main window when that is shown, and
        /// tells whether it closed with a true DialogResult.
        /// </summary>
        public static bool ShowDialogExtention(this Window window)
        {
            if (window == null)
                return false;
            return window.Dispatcher.Invoke(() =>
            {
                Window owner = Application.Current?.MainWindow;
                if (owner != null && owner != window && owner.IsVisible)
                    window.Owner = owner;
                return window.ShowDialog() == true;
            });
        }

        /// <summary>Shows the wait cursor over the whole application.</summary>
        public static void WaitCursor(this DispatcherObject element)
        {
            element.Dispatcher.Invoke(() => Mouse.OverrideCursor = Cursors.Wait);
        }

        /// <summary>Gives back the normal cursor.</summary>
        public static void ClearCursor(this DispatcherObject element)
        {
            element.Dispatcher.Invoke(() => Mouse.OverrideCursor = null);
        }
    }
}
