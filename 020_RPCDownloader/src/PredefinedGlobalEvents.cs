/*
 * Lazily created singleton whose one operation reads an event prefix from the general section of
 * RPCSettings.ini. It overwrites the static PrefixForGlobalEvents only when that value is
 * non-empty. Code that reads the prefix before ReadGlobalEventPrefix has run sees the default
 * "RPC".
 */
using System;

namespace RPCDownloader
{
    public class PredefinedGlobalEvents
    {
        #region Variable
        private static Object _lockPredefinedGlobalEventsObject = new Object();
        private static PredefinedGlobalEvents instance = null;
        /// <summary>
        /// Static and shared by the whole process; it keeps "RPC" until ReadGlobalEventPrefix finds
        /// a non-empty value.
        /// </summary>
        public static string PrefixForGlobalEvents = "RPC";
        #endregion

        #region Properties
        public static PredefinedGlobalEvents GetInstance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two racing threads from each creating one.
                if (instance == null)
                {
                    lock (_lockPredefinedGlobalEventsObject)
                    {
                        if (instance == null)
                        {
                            instance = new PredefinedGlobalEvents();
                        }
                    }
                }

                return instance;
            }
        }
        #endregion
        #region Operations
        public void ReadGlobalEventPrefix()
        {
            IniFile ini = new IniFile(PredefinedElements.RPC_INI_FILE_NAME);
            string eventPrefix = ini.Read(PredefinedElements.EVENTPREFIX, PredefinedElements.RPC_INI_SEC_GEN);
            Log.WriteErrorLog("eventPrefix : " + eventPrefix);
            // A missing or empty setting keeps whatever prefix is already set rather than clearing
            // it.
            if (!string.IsNullOrEmpty(eventPrefix))
                PrefixForGlobalEvents = eventPrefix;
        }
        #endregion
    }
}
