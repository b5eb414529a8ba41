/*
 * Builds name strings from ProductInfo.EVENTPREFIX and exposes them through a lazily created
 * singleton. Most names start with "Global\", the Windows kernel-object prefix for names visible
 * across sessions. EVENT_CHAT_CLOSE and EVENT_DRAW have no such prefix, and EVENT_DRAW begins with
 * an underscore.
 */
namespace RPCWebOpener
{

    internal class PredefinedGlobalEvents
    {
        public const string GLOBAL_PREFIX = "Global\\";
        private static object _lockPredefinedGlobalEventsObject = new object();
        private static PredefinedGlobalEvents instance = null;

        public static PredefinedGlobalEvents GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockPredefinedGlobalEventsObject)
                    {
                        // Checking again under the lock keeps two racing threads from creating
                        // separate instances.
                        if (instance == null)
                            instance = new PredefinedGlobalEvents();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Per-machine name. With machine ID "M1" and prefix "P", it returns
        /// Global\M1_PPrintScreen.
        /// </summary>
        public string GET_EVENT_PRINT_SCREEN_TO_COREVIEWER(string machineID)
        {
            return GLOBAL_PREFIX + machineID + "_" + ProductInfo.EVENTPREFIX + "PrintScreen";
        }

        /// <summary>
        /// These are instance fields, so EVENTPREFIX is read once, when the singleton is
        /// constructed; later prefix changes do not reach them.
        /// </summary>
        public string EVENT_HOSTKEY_POPUP_BRINGFRONT = GLOBAL_PREFIX + ProductInfo.EVENTPREFIX + "HostKEyPoPuPBringFront";
        public string EVENT_CHAT_CLOSE = ProductInfo.EVENTPREFIX + "-Chat-Close-";
        public string EVENT_EXIT_CODEC_ABORT_VIEWIER = GLOBAL_PREFIX + ProductInfo.EVENTPREFIX + "ExitCodecAbort_viewer_";
        public string EVENT_FT_ABORT = GLOBAL_PREFIX + ProductInfo.EVENTPREFIX + "-FTU-Abort-";
        public string EVENT_H265_CHECK_COMPLETED = GLOBAL_PREFIX + ProductInfo.EVENTPREFIX + "H265CheckCompleted";
        public string EVENT_WIATFOR_APPLAUNCHER_CLOSE = GLOBAL_PREFIX + ProductInfo.EVENTPREFIX + "WaitForAppLauncherClose";
        public string EVENT_SET_APPLAUNCHER_1033 = GLOBAL_PREFIX + ProductInfo.EVENTPREFIX + "SetAppLauncher1033";
        public string EVENT_SET_APPLAUNCHER_1032 = GLOBAL_PREFIX + ProductInfo.EVENTPREFIX + "SetAppLauncher1032";
        public string EVENT_DRAW = "_" + ProductInfo.EVENTPREFIX + "DrawEvent";
    }
}
