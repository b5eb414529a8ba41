using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using static LordeFen.ProductInfo;

namespace LordeFen
{
    /// <summary>
    /// Background downloader. The downloader starts it in the user's session with one argument:
    /// "rpcapp" fetches the RpcApp bundle for this machine's bitness, "zip" fetches the codec DLL
    /// zip and then sets the codec completion events. The RpcApp bundle is unpacked into
    /// RemotePCPerformance\RpcApp under this program's folder, where the viewer and the downloader
    /// look for it, the DLL zip into the folder itself; then the program exits.
    /// </summary>
    public static class Program
    {
        public const string ARG_RPCAPP = "rpcapp";
        public const string ARG_ZIP = "zip";
        public static readonly string RPCAPP_FOLDER = Path.Combine("RemotePCPerformance", "RpcApp");

        private static int Main(string[] args)
        {
            string appFolder = AppDomain.CurrentDomain.BaseDirectory;
            string dataPath = new IniFile("Path.INI").Read("path", "Path");
            Log.dataPath = string.IsNullOrEmpty(dataPath) ? appFolder : dataPath.TrimEnd('\\') + "\\";
            Log.WriteErrorLog("LordeFen started with [" + string.Join(" ", args) + "]");
            if (args.Length != 1)
            {
                Log.WriteErrorLog("Expected one argument, rpcapp or zip, so closing exe");
                return 1;
            }

            // The event names are built when the singleton is created, so the prefix is read
            // through a separate instance before GetInstance is first used.
            new PredefinedGlobalEvents().ReadGlobalEventPrefix();
            SetupProductTypeMapping.GetInstance.Initializemappings();
            // As in the web launcher, the product follows the name of the program's folder.
            string folderName = Path.GetFileName(appFolder.TrimEnd('\\', '/'));
            foreach (var folder in SetupProductTypeMapping.GetInstance.FolderFileNameMapping)
                if (string.Equals(folder.Value, folderName, StringComparison.OrdinalIgnoreCase))
                    ProductInfo.ProductType = folder.Key.Item1;
            return Run(args[0], Environment.Is64BitOperatingSystem, appFolder) ? 0 : 1;
        }

        /// <summary>
        /// The mapping's link for the job: the RpcApp zip of the given bitness, or the DLL zip.
        /// Returns "" for an unknown job or a product without that link.
        /// </summary>
        public static string GetDownloadUrl(string job, bool is64BitOperatingSystem)
        {
            if (job == ARG_RPCAPP)
                return SetupProductTypeMapping.GetInstance.GetWebUrl(is64BitOperatingSystem ? WebUrlEnum.DownloadRpcApp64 : WebUrlEnum.DownloadRpcApp86);
            if (job == ARG_ZIP)
                return SetupProductTypeMapping.GetInstance.GetWebUrl(WebUrlEnum.DownloadDllzip);
            return "";
        }

        /// <summary>
        /// Downloads and unpacks the job's bundle under appFolder; after the DLL zip, sets the three
        /// codec completion events. Returns false when nothing could be fetched or unpacked.
        /// </summary>
        public static bool Run(string job, bool is64BitOperatingSystem, string appFolder)
        {
            string url = GetDownloadUrl(job, is64BitOperatingSystem);
            if (string.IsNullOrEmpty(url))
            {
                Log.WriteErrorLog("No download link for [" + job + "] and ProductType " + ProductInfo.ProductType);
                return false;
            }
            if (!DownloadAndUnpack(url, job == ARG_RPCAPP ? Path.Combine(appFolder, RPCAPP_FOLDER) : appFolder))
                return false;
            if (job == ARG_ZIP)
            {
                SetGlobalEvent(PredefinedGlobalEvents.GetInstance.EVENT_AVCODE_EVENT_DCOMPLETED);
                SetGlobalEvent(PredefinedGlobalEvents.GetInstance.EVENT_AVFILTER_EVENT_DCOMPLETED);
                SetGlobalEvent(PredefinedGlobalEvents.GetInstance.EVENT_AVFORMAT_EVENT_DCOMPLETED);
            }
            return true;
        }

        /// <summary>
        /// Fetches the zip to a temporary file and writes its entries under folder, replacing
        /// files already there. A file that cannot be replaced (one in use) is logged and the
        /// rest are still written.
        /// </summary>
        public static bool DownloadAndUnpack(string url, string folder)
        {
            string zipPath = Path.Combine(Path.GetTempPath(), "LordeFen_" + Guid.NewGuid().ToString("N") + ".zip");
            bool unpackedAll = true;
            try
            {
                Log.WriteErrorLog("Downloading [" + url + "]");
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, zipPath);
                }
                using (ZipArchive zip = ZipFile.OpenRead(zipPath))
                {
                    string root = Path.GetFullPath(folder);
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        string target = Path.Combine(root, entry.FullName);
                        if (entry.Name.Length == 0)
                        {
                            Directory.CreateDirectory(target);
                            continue;
                        }
                        try
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(target));
                            entry.ExtractToFile(target, true);
                        }
                        catch (Exception ex)
                        {
                            unpackedAll = false;
                            Log.WriteErrorLog("Ex @ unpack [" + entry.FullName + "] : " + ex.Message);
                        }
                    }
                }
                Log.WriteErrorLog("Unpacked [" + url + "] into [" + folder + "]");
                return unpackedAll;
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Ex @ DownloadAndUnpack [" + url + "] : " + ex.ToString());
                return false;
            }
            finally
            {
                try
                {
                    File.Delete(zipPath);
                }
                catch
                {
                }
            }
        }

        private static void SetGlobalEvent(string eventName)
        {
            try
            {
                using (EventWaitHandle handle = new EventWaitHandle(false, EventResetMode.ManualReset, eventName))
                {
                    handle.Set();
                }
                Log.WriteErrorLog("Set event [" + eventName + "]");
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Ex @ SetGlobalEvent [" + eventName + "] : " + ex.Message);
            }
        }
    }
}
