/*
 * Holds the names of five named events. Each name is "Global\" plus a configurable prefix plus a
 * fixed suffix. The single shared instance is reached through GetInstance. Calling
 * ReadGlobalEventPrefix on it rebuilds all five names from the settings file; until then they use
 * the default prefix.
 */
namespace LordeFen
{
    public class PredefinedGlobalEvents
    {
        /// <summary>
        /// Guards only the first creation of the shared instance.
        /// </summary>
        private static object _lockPredefinedGlobalEventsObject = new object();
        private static PredefinedGlobalEvents instance = null;


        /// <summary>
        /// Each event name below reads this value when the instance is built, and again when
        /// ReadGlobalEventPrefix applies a new prefix. Changing it directly does not alter names
        /// an existing instance already holds.
        /// </summary>
        public static string PrefixForGlobalEvents = "RPC";
        /// <summary>
        /// Field initializers run at construction, so with the default prefix this becomes
        /// "Global\RPCavfilterEventDcompleted".
        /// </summary>
        public string EVENT_AVFILTER_EVENT_DCOMPLETED = @"Global\" + PrefixForGlobalEvents + "avfilterEventDcompleted";
        public string EVENT_AVFORMAT_EVENT_DCOMPLETED = @"Global\" + PrefixForGlobalEvents + "avformatEventDcompleted";
        public string EVENT_AVCODE_EVENT_DCOMPLETED = @"Global\" + PrefixForGlobalEvents + "avcodeEventDcompleted";
        public string EVENT_RPC_ZIP_DOWNLOAD_AGAIN= @"Global\" + PrefixForGlobalEvents + "RPCZipDownloadAgain";
        public string EVENT_TO_SUITE_VM_MODIFIED = @"Global\" + PrefixForGlobalEvents + "VirtualMonitorDriverModifiedEvent";


        public static PredefinedGlobalEvents GetInstance
        {
            get
            {
                // The outer check skips locking once the instance exists. The inner check stops a
                // second thread that passed the outer test from building another instance.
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

        public void ReadGlobalEventPrefix()
        {
            IniFile ini = new IniFile("RPCSettings.ini");
            string eventPrefix = ini.Read("EventPrefix", "General Settings");
            // The value is logged before the empty check, so an empty result is logged too.
            Log.WriteErrorLog("eventPrefix : " + eventPrefix);
            // A null or empty result keeps the current prefix and all five names unchanged.
            if (!string.IsNullOrEmpty(eventPrefix))
            {
                PrefixForGlobalEvents = eventPrefix;
                // For example, a prefix "ABC" gives "Global\ABCavfilterEventDcompleted".
                EVENT_AVFILTER_EVENT_DCOMPLETED = @"Global\" + PrefixForGlobalEvents + "avfilterEventDcompleted";
                EVENT_AVFORMAT_EVENT_DCOMPLETED = @"Global\" + PrefixForGlobalEvents + "avformatEventDcompleted";
                EVENT_AVCODE_EVENT_DCOMPLETED = @"Global\" + PrefixForGlobalEvents + "avcodeEventDcompleted";
                EVENT_RPC_ZIP_DOWNLOAD_AGAIN = @"Global\" + PrefixForGlobalEvents + "RPCZipDownloadAgain";
                EVENT_TO_SUITE_VM_MODIFIED = @"Global\" + PrefixForGlobalEvents + "VirtualMonitorDriverModifiedEvent";
            }
        }

    }
}
