using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;

namespace RPCDownloader
{
    /// <summary>
    /// The download, unzip, check and run steps that the window's jobs are made of.
    /// </summary>
    public static class DownloadHelper
    {
        /// <summary>
        /// Saves the url to filePath, reporting whole percents while the length is known. Returns
        /// false, with the partial file removed, on an empty url or any failure.
        /// </summary>
        public static bool DownloadFile(string url, string filePath, int timeout, Action<int> progress)
        {
            if (string.IsNullOrEmpty(url))
            {
                Log.WriteErrorLog("No download link for [" + filePath + "]");
                return false;
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = timeout;
                request.ReadWriteTimeout = timeout;
                using (WebResponse response = request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = File.Create(filePath))
                {
                    long total = response.ContentLength, done = 0;
                    int read, lastPercent = -1;
                    byte[] buffer = new byte[81920];
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        done += read;
                        if (progress != null && total > 0 && (int)(done * 100 / total) != lastPercent)
                            progress(lastPercent = (int)(done * 100 / total));
                    }
                }
                Log.WriteErrorLog("Downloaded [" + url + "] to [" + filePath + "]");
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Ex @ DownloadFile [" + url + "] [" + ex.ToString() + "]");
                try { File.Delete(filePath); } catch (Exception) { }
                return false;
            }
        }

        /// <summary>
        /// Downloads a zip to the temp folder and unpacks it into extractFolder, replacing files
        /// that are already there; the zip is deleted afterwards.
        /// </summary>
        public static bool DownloadAndExtract(string url, string extractFolder, int timeout, Action<int> progress)
        {
            if (string.IsNullOrEmpty(url))
            {
                Log.WriteErrorLog("No download link for [" + extractFolder + "]");
                return false;
            }
            string zipPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(url).LocalPath));
            if (!DownloadFile(url, zipPath, timeout, progress))
                return false;
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(zipPath))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string target = Path.Combine(extractFolder, entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        if (!string.IsNullOrEmpty(entry.Name))
                            entry.ExtractToFile(target, true);
                    }
                }
                Log.WriteErrorLog("Extracted [" + zipPath + "] to [" + extractFolder + "]");
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Ex @ Extract [" + zipPath + "] [" + ex.ToString() + "]");
                return false;
            }
            finally
            {
                try { File.Delete(zipPath); } catch (Exception) { }
            }
        }

        /// <summary>
        /// True when every file of the structure (subfolder to file names, "" for the folder
        /// itself) stands under root; each missing file is logged.
        /// </summary>
        public static bool IsFolderComplete(string root, Dictionary<string, List<string>> structure)
        {
            bool complete = true;
            foreach (KeyValuePair<string, List<string>> folder in structure)
            {
                foreach (string file in folder.Value)
                {
                    if (!File.Exists(Path.Combine(root, folder.Key, file)))
                    {
                        Log.WriteErrorLog("Missing [" + Path.Combine(folder.Key, file) + "]");
                        complete = false;
                    }
                }
            }
            return complete;
        }

        /// <summary>
        /// Runs a program with no window and waits for it; returns its exit code, or -1 when it
        /// could not start.
        /// </summary>
        public static int RunAndWait(string path, string arguments)
        {
            try
            {
                using (Process process = Process.Start(new ProcessStartInfo(path, arguments) { UseShellExecute = false, CreateNoWindow = true }))
                {
                    process.WaitForExit();
                    Log.WriteErrorLog("[" + path + " " + arguments + "] exited with [" + process.ExitCode + "]");
                    return process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Ex @ RunAndWait [" + path + "] [" + ex.ToString() + "]");
                return -1;
            }
        }
    }
}
