using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using static ObbeZa.CommonUtilityFunctions;

namespace ObbeZa
{
    public class NotificationManager
    {
        #region Fields

        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Static, so every manager, the singleton included, sees the same list of areas.
        /// </summary>
        static readonly List<NotificationArea> Areas = new List<NotificationArea>();
        public Popup objNotificationPopup;
        #endregion

        #region Constructors

        /// <summary>
        /// If no dispatcher is passed, the application's dispatcher is used, and failing that the
        /// calling thread's own dispatcher, so everything after this always has a non-null
        /// dispatcher.
        /// </summary>
        public NotificationManager(Dispatcher dispatcher = null)
        {
            try
            {
                if (dispatcher == null)
                    dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;

                _dispatcher = dispatcher;
            }
            catch (InvalidCastException IE)
            {
            }
            catch (Exception e)
            {
            }
        }

        //second NotificationManager that makes use of a singleton
        private static object _lockObject = new object();
        private static NotificationManager instance = null;        //created a instance to singleton

        /// <summary>
        /// The lock is taken only while no instance exists yet. After that, every read returns the
        /// same manager.
        /// </summary>
        public static NotificationManager GetInstance        //property of singleton
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockObject)
                    {
                        if (instance == null)
                        {
                            //here we are passing dispatcher as null, because we are dispatchin this object on calling app thread in drpc
                            instance = new NotificationManager();
                        }
                    }
                }
                return instance;
            }
        }
        #endregion

        #region Public Methods

        public void Show(object content, string areaName = "", TimeSpan? expirationTime = null)
        {
            try
            {
                // Calls from other threads are re-queued onto the dispatcher thread and return at
                // once. Any error in the re-queued call is logged by that call's own catch.
                if (!_dispatcher.CheckAccess())
                {
                    _dispatcher.BeginInvoke(new Action(() => Show(content, areaName, expirationTime)));
                    return;
                }

                if (expirationTime == null)
                {
                    expirationTime = TimeSpan.FromSeconds(5.0);
                }

                // The default popup is built only once per manager, on the first call with no area
                // name. Later calls reuse it.
                if (areaName == String.Empty && objNotificationPopup == null)
                {
                    var defaultPosition = SystemParameters.WorkArea;
                    var objNotificationArea = new NotificationArea() { Margin = new Thickness(8) };
                    // With absolute placement the offsets are screen coordinates. For example, a
                    // 1920x1040 work area puts the popup at (1910, 945).
                    objNotificationPopup = new Popup()
                    {
                        //This constructor creates a new Popup element. However, you must also set the IsOpen property to true for the popup to be visible within any parent context
                        HorizontalOffset = defaultPosition.Width - 10,        //Gets or sets the horizontal distance between the target origin and the popup alignment point.
                        VerticalOffset = defaultPosition.Height - 95,         //Gets or sets the vertical distance between the target origin and the popup alignment point.
                        AllowsTransparency = true,
                        Placement = PlacementMode.Absolute,
                        Child = objNotificationArea
                    };
                    objNotificationPopup.IsOpen = true;
                }


                // Content goes only to registered areas whose name equals areaName. If none match,
                // nothing is shown and no error is raised.
                var areas = Areas.Where(a => a.Name == areaName);
                foreach (var area in areas)
                {
                    area.Show(content, expirationTime.Value);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ Notification Show  " + ex.ToString());
            }
        }

        #endregion

        #region Methods

        internal static void AddArea(NotificationArea area)
        {
            try
            {
                Areas.Add(area);
            }
            catch (Exception ex)
            {
            }
        }

        #endregion
    }

}
