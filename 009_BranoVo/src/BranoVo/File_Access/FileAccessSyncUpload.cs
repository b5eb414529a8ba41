// Stand-in for the file-access cloud sync upload: the real one hands the listed files to the
// cloud backup service of the file-access product, which is not part of this tree. It uploads
// nothing and reports each request as failed through the window's callback.
using System;
using System.Collections.Generic;

namespace BranoVo.File_Access
{
    public class FileAccessSyncUpload : IDisposable
    {
        private readonly string index;
        private readonly FileTransferHostUI.SyncUploadloopFunc callback;
        public int con;
        public bool transfer;

        public FileAccessSyncUpload(string index, FileTransferHostUI.SyncUploadloopFunc callback)
        {
            this.index = index;
            this.callback = callback;
        }

        public void UploadFilesToBriveDorSync(List<string> fileslist)
        {
            callback(new FileUploadOutput { index = index, status = "failed", message = "Cloud sync upload is not available on this host" }, false, con, transfer);
        }

        public void CancelSyncUpload()
        {
        }

        public void Dispose()
        {
        }
    }
}
