using System.Collections.Generic;

namespace ObbeZa
{
    public static class SharedResources
    {
        /*drag{drag select} icon which was opening file folder */
        public static bool gofordrag { get; set; } = false;
        /// <summary>
        /// The property is get-only, but the list itself is mutable and shared by the whole
        /// process.
        /// </summary>
        public static List<object> GlobalDragSelectHistory { get; } = new List<object>();
    }
}
