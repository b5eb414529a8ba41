using System.Collections;
using System.Collections.Generic;

namespace RPCViewerDnDUtility.CommonClasses
{
    /// <summary>
    /// The paths a transfer or a search starts from, in the order they were added.
    /// </summary>
    public class CArchiveList : IEnumerable<string>
    {
        private readonly List<string> paths = new List<string>();

        public void add(string path)
        {
            paths.Add(path);
        }

        public int Count
        {
            get { return paths.Count; }
        }

        public IEnumerator<string> GetEnumerator()
        {
            return paths.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
