/*
 * Attached property DynamicKey for Image elements. Each time it changes, the key is prefixed with
 * ProductInfo.EVENTPREFIX, and the Image's Source is bound as a dynamic resource reference to the
 * prefixed key. For example, key "Logo" with prefix "P" binds to resource "PLogo".
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RPCWebOpener
{
    public static class PrefixedImageSource
    {
        public static readonly DependencyProperty DynamicKeyProperty =
            DependencyProperty.RegisterAttached("DynamicKey", typeof(string), typeof(PrefixedImageSource), new PropertyMetadata(null, OnDynamicKeyChanged));

        public static string GetDynamicKey(DependencyObject obj)
        {
            return (string)obj.GetValue(DynamicKeyProperty);
        }

        public static void SetDynamicKey(DependencyObject obj, string value)
        {
            obj.SetValue(DynamicKeyProperty, value);
        }
        /// <summary>
        /// Only an Image target with a string value does anything. Setting null, or attaching to
        /// another element type, leaves any earlier resource reference in place. Errors are logged
        /// and not rethrown.
        /// </summary>
        private static void OnDynamicKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (d is Image targetImage)
                {
                    if (e.NewValue is string key)
                    {
                        // Get the prefixed resource key
                        string prefixedKey = ProductInfo.EVENTPREFIX + key;

                        // Dynamically bind the resource if it exists in XAML
                        try
                        {
                            // A missing key does not throw here; Source stays at its default until
                            // a resource with that key becomes available.
                            targetImage.SetResourceReference(Image.SourceProperty, prefixedKey);
                        }
                        catch
                        {
                            Log.WriteErrorLog("E @ ImageResourcePrefixHelper - Failed to apply dynamic resource: " + prefixedKey);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("E @ ImageResourcePrefixHelper - OnDynamicKeyChanged : " + ex.ToString());
            }
        }
    }
}
