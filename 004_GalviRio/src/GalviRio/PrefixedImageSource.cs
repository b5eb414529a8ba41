/*
 * Attached property for XAML Image elements. Setting DynamicKey makes the image's Source a dynamic
 * resource reference to ProductInfo.ImagePrefix plus the key, and any failure is logged instead of
 * thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GalviRio
{
    public static class PrefixedImageSource
    {
        public static readonly DependencyProperty DynamicKeyProperty =
                    DependencyProperty.RegisterAttached("DynamicKey", typeof(string), typeof(PrefixedImageSource),
                    new PropertyMetadata(null, OnDynamicKeyChanged));

        public static string GetDynamicKey(DependencyObject obj) => (string)obj.GetValue(DynamicKeyProperty);
        public static void SetDynamicKey(DependencyObject obj, string value) => obj.SetValue(DynamicKeyProperty, value);

        private static void OnDynamicKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Non-Image targets and null or non-string values are ignored, so clearing the key
                // leaves the last Source reference in place.
                if (d is Image img)
                {
                    if (e.NewValue is string baseKey)
                    {
                        // With ImagePrefix "RPC", the key "Logo" resolves the resource "RPCLogo".
                        string prefixedKey = ProductInfo.ImagePrefix + baseKey;
                        try { img.SetResourceReference(Image.SourceProperty, prefixedKey); }
                        catch { Log.WriteLogFile("E @ ImageResourcePrefixHelper - Failed to apply dynamic resource: " + prefixedKey); }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ ImageResourcePrefixHelper - OnDynamicKeyChanged : " + ex.ToString());
            }
        }
    }
}
