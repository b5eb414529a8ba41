/*
 * Builds the display model once, on the first call, and returns that same instance on every later
 * call; the lock keeps concurrent first calls from creating two models.
 */
using System;

namespace MultiMonitorHelper
{
    sealed class DisplayFactory
    {
        private static IDisplayModel _displayModel;
        private static readonly object Lock = new object();
        static Version Windows7 = new Version(6,1);
        public static IDisplayModel GetDisplayModel()
        {
            lock (Lock)
            {
                if (_displayModel != null)
                {
                    return _displayModel;
                }
                else
                {
                    // Version(6,1) leaves the build undefined, which ranks below any real build,
                    // so a reported 6.1.7601 is greater; only versions under 6.1 get the XP model.
                    if(Environment.OSVersion.Version <= Windows7)
                    {
                        _displayModel = new DisplayModels.XP.XPDisplayModel();
                    }
                    else
                    {
                        _displayModel = new DisplayModels.Win7.Win7DisplayModel();
                    }

                    return _displayModel;
                }
            }
        }
    }
}
