using System;
using System.IO;
using System.IO.Compression;

namespace BranoVo
{
    /// <summary>
    /// A zip archive being written for one transfer channel (App.CreateZipFileObjDic); disposing
    /// it closes the archive.
    /// </summary>
    public class CreateZipFile : IDisposable
    {
        private ZipArchive archive;

        public CreateZipFile(string zipFilePath)
        {
            archive = ZipFile.Open(zipFilePath, ZipArchiveMode.Create);
        }

        public void Dispose()
        {
            archive?.Dispose();
            archive = null;
        }
    }
}
