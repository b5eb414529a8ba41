using System.Collections.Generic;

namespace MultiMonitorHelper
{
    /// <summary>
    /// The displays Windows has attached to the desktop; DisconnectDisplay takes an index into GetActiveDisplays' list.
    /// </summary>
    interface IDisplayModel
    {
        IEnumerable<Display> GetActiveDisplays();
        void DisconnectDisplay(int displayNumber);
    }
}
