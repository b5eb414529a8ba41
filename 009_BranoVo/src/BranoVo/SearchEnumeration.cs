using System;
using System.Collections.Generic;
using System.IO;

namespace BranoVo
{
    /// <summary>
    /// Walks the folders under the input paths a set at a time and collects the files whose name
    /// contains the (lower-case) search text, as the search sends them in pages.
    /// </summary>
    public class SearchEnumeration
    {
        private readonly int viewerOsType;
        private readonly Stack<string> pendingFolders = new Stack<string>();

        public SearchEnumeration(int viewerOsType)
        {
            this.viewerOsType = viewerOsType;
        }

        public void Init_input_list(ref CArchiveList inputList)
        {
            pendingFolders.Clear();
            foreach (string path in inputList)
                pendingFolders.Push(path);
        }

        /// <summary>
        /// Looks at up to maxEntries folder entries, adding each match to list, and returns how
        /// many it looked at; 0 once every folder is done or the search of con was aborted.
        /// Folders that cannot be read are skipped.
        /// </summary>
        public int GetNextSet(ref List<HostFileDetails> list, string searchtext, int con, int maxEntries)
        {
            int looked = 0;
            while (looked < maxEntries && pendingFolders.Count > 0)
            {
                if (App.bAbortSearchDic.ContainsKey(con) && App.bAbortSearchDic[con])
                    return 0;
                string folder = pendingFolders.Pop();
                try
                {
                    foreach (string subFolder in Directory.GetDirectories(folder))
                    {
                        pendingFolders.Push(subFolder);
                        looked++;
                    }
                    foreach (string file in Directory.GetFiles(folder))
                    {
                        looked++;
                        string name = Path.GetFileName(file);
                        if (!name.ToLower().Contains(searchtext))
                            continue;
                        FileInfo info = new FileInfo(file);
                        list.Add(new HostFileDetails { nType = 0, m_name = name, m_FullPath = file, lsize = info.Length.ToString(), m_lmd = HostFolderListing.FormatDate(info.LastWriteTime, viewerOsType) });
                    }
                }
                catch (Exception ex)
                {
                    FileBrowser.cs.RPCFTLog.WriteLogFile("SearchEnumeration skipped " + folder + " : " + ex.Message);
                }
            }
            return looked;
        }
    }
}
