/*
 * Climbs the WPF element tree to find the nearest ancestor of a requested type, and declares plain
 * data classes that hold a status, a numeric code and either a log session id or a list of error
 * descriptions.
 */
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Forms;

using System.Management;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObbeZa.Common;



namespace ObbeZa
{
    public static class VisualHelperClass
    {
        /// <summary>
        /// Tests only ancestors, never the element itself: each call takes one parent and returns
        /// it when its type is T or derives from T, or else recurses from that parent; null comes
        /// back for a null element or when no parent is left.
        /// </summary>
        public static T GetParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            Type type = typeof(T);
            if (element == null) return null;
            else
            {
                var foundelement = VisualTreeHelper.GetParent(element);
                // With no visual parent, the FrameworkElement logical Parent is used instead, so
                // elements outside a visual tree can still climb.
                if (foundelement == null && ((FrameworkElement)element).Parent != null) foundelement = ((FrameworkElement)element).Parent;

                if (foundelement == null) return null;
                else if (foundelement.GetType() == type || foundelement.GetType().IsSubclassOf(type))
                    return foundelement as T;
                else return GetParentOfType<T>(foundelement);
            }
        }
    }

    public class StartTimeAPIV4
    {
        public string status { get; set; }
        public int code { get; set; }
        public StartTimeMsgV4 message { get; set; }
    }

    public class StartTimeMsgV4
    {
        public string log_session_id { get; set; }
    }



    public class Error
    {
        public string description { get; set; }
    }

    public class WebAPIResult
    {
        public string status { get; set; }
        public int code { get; set; }
        public int errorsCount { get; set; }
        public List<Error> errors { get; set; }
    }
}
