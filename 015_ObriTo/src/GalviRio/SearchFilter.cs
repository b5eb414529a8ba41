using System.Collections.Generic;

namespace GalviRio
{
    /// <summary>
    /// Criteria for narrowing the computer list. The sets start empty, so a new filter reports
    /// itself as default until a selection or search text is added.
    /// </summary>
    public class SearchFilter
    {
        public string search;
        public HashSet<ComputerFilter> statusFilters = new HashSet<ComputerFilter>();
        public HashSet<OSFilter> osFilters = new HashSet<OSFilter>();
        public HashSet<DeviceFilter> deviceFilters = new HashSet<DeviceFilter>();
        public HashSet<string> groupFilters = new HashSet<string>();
        /// <summary>The single status filter of the main window's search.</summary>
        public ComputerFilter filter = ComputerFilter.Default;

        /// <summary>
        /// Checks if the search filter will have no effect and show all devices connected.
        /// </summary>
        /// <returns>True if will have no effect. False if will filter devices.</returns>
        public bool IsDefault()
        {
            // Null and empty search text both count as no search.
            return string.IsNullOrEmpty(search) && IsDefaultFilter();
        }

        /// <summary>
        /// Checks if the status, OS, device and group filters will have no effect, ignoring the search text.
        /// </summary>
        /// <returns>True if will have no effect. False if will filter devices.</returns>
        public bool IsDefaultFilter()
        {
            // A null set counts the same as an empty one, so a field set to null still reads as no
            // filter instead of throwing.
            return (statusFilters == null || statusFilters.Count == 0) && (osFilters == null || osFilters.Count == 0) && (deviceFilters == null || deviceFilters.Count == 0) && (groupFilters == null || groupFilters.Count == 0);
        }
    }
}
