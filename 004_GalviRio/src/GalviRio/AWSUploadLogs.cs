/*
 * Collects application log files, settings JSON files and staged copies of log folders into one
 * zip archive, and separately writes or deletes a plain-text report file. GetBundlePath is the
 * entry point for the archive: it lists the matching files in the log folder, then CreateZip opens
 * the archive and fills it in a fixed order, with CopyandZipLogs adding a performance-display
 * folder that it stages under a randomly numbered path. That staging path is kept in the LogPath
 * field so GetBundlePath can remove it once the archive is closed. Most failures are caught and
 * written through Log.WriteLogFile instead of thrown, so a missing or locked source leaves a
 * smaller archive rather than none. GetAWSDetails separately reads a file, passes its text through
 * a decrypt call and base64 decoding, and parses the JSON into three strings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.AccessControl;
using System.Text;

namespace GalviRio
{
    /// <summary>
    /// Keeps state between calls: DeleteErrorReportFile only sees the path written by
    /// CreateErrorReportFile on the same instance, and GetBundlePath only cleans up the staging
    /// folder that CopyandZipLogs recorded on it.
    /// </summary>
    class AWSUploadLogs : IDisposable
    {
        /// <summary>
        /// Joined directly to the data file name in GetAWSDetails with no separator added, so a
        /// non-empty value has to end with a path separator.
        /// </summary>
        private string LOG_FOLDER_PATH = String.Empty;
        /// <summary>
        /// Assigned before the write in CreateErrorReportFile, so it holds the path even if the
        /// write failed; read by DeleteErrorReportFile.
        /// </summary>
        private string strReportFilePath = string.Empty;

        /// <summary>
        /// Compared against FileInfo.Extension, which includes the leading dot and takes the text
        /// after the last dot, so "x.rpc_inc" matches ".rpc_inc". List.Contains is case-sensitive,
        /// so "app.LOG" is skipped while "app.log" is kept.
        /// </summary>
        private List<string> LogFileExtensions = new List<string> { ".txt", ".log", ".ini", ".xml", ".rpc", ".rpc_inc", ".uirpc", ".uirpc_inc", ".uird", ".uird_inc", ".json" };

        /// <summary>
        /// Shared by every Get2DigitRandomNumber call on this instance.
        /// </summary>
        private Random RandomNumberGen = new Random();
        /// <summary>
        /// Set by each CopyandZipLogs call and deleted by GetBundlePath after the archive is
        /// written. It is null until CopyandZipLogs runs, in which case Directory.Exists returns
        /// false and nothing is deleted.
        /// </summary>
        private string LogPath;
        #region IDisposable Support

        // To detect redundant calls
        private bool disposedValue = false;

        ~AWSUploadLogs()
        {
            Dispose(false);
        }
        /// <summary>
        /// Only records that disposal happened; the class releases nothing, and both the finalizer
        /// and Dispose() end here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Stops the finalizer from calling Dispose(false) again after an explicit Dispose.
            GC.SuppressFinalize(this);
        }
        #endregion

        public void CreateErrorReportFile(string sbNewLogData, string ProgramDataFolder)
        {
            try
            {
                // Names the file from local time down to milliseconds, so reports written in
                // different milliseconds get separate files; File.WriteAllText overwrites one with
                // the same name.
                string strDate = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");
                string strReportFileName = "Reportfile_" + strDate + ".txt";
                // Stored before the write so DeleteErrorReportFile can find it later; only the
                // latest report path is remembered.
                strReportFilePath = Path.Combine(ProgramDataFolder, strReportFileName);
                File.WriteAllText(strReportFilePath, sbNewLogData);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("ExWhile creating report file [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Deletes only the file recorded by the most recent CreateErrorReportFile on this
        /// instance; with no path recorded or the file already gone it just logs.
        /// </summary>
        public void DeleteErrorReportFile()
        {
            if (!string.IsNullOrWhiteSpace(strReportFilePath))
            {
                if (File.Exists(strReportFilePath))
                {
                    Log.WriteLogFile("Start Delete Report File : " + strReportFilePath);
                    DeleteFile(strReportFilePath);
                    Log.WriteLogFile("End Delete Report File : " + strReportFilePath);
                }
                else
                {
                    Log.WriteLogFile("File not exist : " + strReportFilePath);
                }
            }
            else
            {
                Log.WriteLogFile("File not exist - outer : " + strReportFilePath);
            }
        }

        /// <summary>
        /// Builds the zip path by plain string concatenation, so logFolderPath must end with a
        /// separator: "C:\Logs\" with uniqueID "ab" and randomNumber "42" gives
        /// "C:\Logs\ab_42.zip". The name is returned even when no log files were found and no zip
        /// was made. It becomes "access_denied" on an UnauthorizedAccessException; after any other
        /// exception it is whatever had been assigned, which is empty if GetAllLogFiles threw.
        /// </summary>
        public string GetBundlePath(string uniqueID, string logFolderPath, string dateFolder, string randomNumber)
        {
            string zipFilename = string.Empty;
            try
            {
                // Listed before the zip is created in the same folder, so the new archive is not
                // picked up as one of its own entries.
                List<string> allLogFilesPath = GetAllLogFiles(logFolderPath); // Get All Log folder and original file

                zipFilename = logFolderPath + uniqueID + "_" + randomNumber + ".zip";
                if (allLogFilesPath != null && allLogFilesPath.Count > 0)
                {
                    Log.WriteLogFile("Start Create Zip : " + zipFilename);
                    // randomNumber is passed through so CopyandZipLogs can name its staging
                    // folder.
                    CreateZip(allLogFilesPath, zipFilename, randomNumber);
                    Log.WriteLogFile("End Create Zip : " + zipFilename);


                    try
                    {
                        // LogPath was set during CreateZip by CopyandZipLogs; removing it here,
                        // after the archive is closed, deletes the staged copies that were zipped.
                        if (Directory.Exists(LogPath))
                        {
                            Directory.Delete(LogPath, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("Exception @ AWSUploadLogs : DeletePerformanceLogDirectory " + ex.ToString());
                    }
                    Log.WriteLogFile("End Delete Zip");
                }

            }
            catch (UnauthorizedAccessException ex)
            {
                Log.WriteLogFile("UnauthorizedAccessException @ UploadZipLogsToDrive log files : " + ex.ToString());
                zipFilename = "access_denied";
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UploadZipLogsToDrive log files : " + ex.ToString());
            }
            return zipFilename;
        }

        /// <summary>
        /// Returns top-level files only, not those in subfolders. Exceptions from EnumerateFiles,
        /// such as a missing folder or denied access, propagate to GetBundlePath.
        /// </summary>
        private List<string> GetAllLogFiles(string logFolderPath)
        {
            List<string> allLogFilesPath = Directory.EnumerateFiles(logFolderPath).ToList();
            // Keeps paths shorter than 260 characters: a 259-character path stays and a
            // 260-character one is dropped.
            allLogFilesPath = allLogFilesPath.Where(x => x.Length < 260).ToList();
            allLogFilesPath = allLogFilesPath.Where(x => LogFileExtensions.Contains(new System.IO.FileInfo(x).Extension)).ToList();
            try
            {
                // GetTempPath ends with a separator, which TrimEnd removes before one is added
                // back. This file is added after the filters above, so it bypasses the length and
                // extension checks.
                string path = Path.GetTempPath().TrimEnd('\\') + "\\Print_log\\RpcPrinter_test.txt";
                if (File.Exists(path))
                {
                    allLogFilesPath.Add(path);
                }
            }
            catch (Exception ex) { }
            return allLogFilesPath;
        }

        /// <summary>
        /// Fills one archive in this order: the listed log files, the settings JSON files, the
        /// ShareMyDesktop and RMM folders, then the performance-display folder. The archive is
        /// written out when the using block closes it.
        /// </summary>
        private void CreateZip(List<string> logFilesList, string zipFilePath, string randomNumber)
        {
            //Delete Old Zip File
            DeleteFile(zipFilePath);

            // Only these exact spellings are renamed by UpdateLogFilesIntoZip; a name such as
            // "rpcsettings.ini" in other casing is stored under its own name.
            List<string> INIFiles = new List<string> { "RPCSettings.ini", "HostDesc.ini", "RPCConfig.ini", "RPCSettings.INI", "HostDesc.INI", "RPCConfig.INI" };
            // ZipFile.Open in Create mode fails if the file already exists, which is why any old
            // zip at this path is deleted first.
            using (var zip = ZipFile.Open(zipFilePath, ZipArchiveMode.Create))
            {
                //For Log File
                UpdateLogFilesIntoZip(logFilesList, INIFiles, zip);

                //For PerformanceDisplay Json File
                UpdatePerformanceJsonFilesIntoZip(zip);

                //For ShareMyDesktop and RMM Log Folders
                var folderList = new List<string>();
                folderList.Add("ShareMyDesktop");
                folderList.Add("RMM");

                foreach (var folderName in folderList)
                {
                    UpdateLogFolderIntoZip(zip, folderName);
                }

                //For Performance Display Log Folder
                UpdatePerformanceLogFilesIntoZip(zip, randomNumber);
            }
        }

        /// <summary>
        /// Copies appdata\&lt;folderName&gt; into a staging folder
        /// appdata\&lt;folderName&gt;_&lt;NN&gt;\&lt;folderName&gt;, for example "RMM_37\RMM". It
        /// adds that copy to the archive, then removes the staging parent whether or not anything
        /// was copied. A source that has files only in subfolders is skipped, since only its top
        /// level is checked.
        /// </summary>
        private void UpdateLogFolderIntoZip(ZipArchive zip, string folderName)
        {
            try
            {
                string sourceFolderPath = Path.Combine(RemotePCMainUI.GetInstance.strAppdataFolder, folderName);
                var randomNumberForDirectory = Get2DigitRandomNumber();
                var parentDirectoryPath = Path.Combine(RemotePCMainUI.GetInstance.strAppdataFolder, folderName + "_" + randomNumberForDirectory);

                if (Directory.Exists(sourceFolderPath) && Directory.EnumerateFiles(sourceFolderPath).Any())
                {
                    var newFolderPath = Path.Combine(parentDirectoryPath, folderName);
                    CopyLogFolder(sourceFolderPath, newFolderPath);
                    // Adds the filtered copy rather than the live folder, so only files that pass
                    // CopyLogFolder's extension and length checks are archived.
                    zip.CreateEntryFromAny(newFolderPath, "");
                }
                DeleteFolder(parentDirectoryPath);

            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UpdateLogFolderIntoZip : " + ex.ToString());
            }
        }

        /// <summary>
        /// Each file is stored under its bare name at the archive root; the listed INI files get
        /// the fixed .dat names below instead.
        /// </summary>
        private void UpdateLogFilesIntoZip(List<string> logFilesList, List<string> INIFiles, ZipArchive zip)
        {
            try
            {
                foreach (var fileName in logFilesList)
                {
                    var entryName = Path.GetFileName(fileName);
                    if (INIFiles.Contains(entryName))
                    {
                        if (entryName == "RPCSettings.ini" || entryName == "RPCSettings.INI")
                        {
                            entryName = "gtntsei.dat";
                        }
                        else if (entryName == "HostDesc.ini" || entryName == "HostDesc.INI")
                        {
                            entryName = "escdohts.dat";
                        }
                        else if (entryName == "RPCConfig.ini" || entryName == "RPCConfig.INI")
                        {
                            entryName = "nigfoc.dat";
                        }
                    }

                    try
                    {
                        // If the file cannot be read directly, a copy beside it with a random
                        // two-digit suffix is added under the same entry name and then deleted; if
                        // that also fails, the file is left out without logging.
                        zip.CreateEntryFromFile(fileName, entryName, CompressionLevel.Optimal);
                    }
                    catch (Exception e)
                    {
                        var tempFile = CopyFile(fileName);
                        try
                        {
                            zip.CreateEntryFromFile(tempFile, entryName, CompressionLevel.Optimal);
                        }
                        catch (Exception e1)
                        {
                        }

                        DeleteFile(tempFile);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UpdateLogFilesIntoZip : " + ex.ToString());
            }

        }

        /// <summary>
        /// Runs only for the RemotePC product type. Host and viewer folders each hold a
        /// settings.json, so each is stored under a prefixed entry name to keep archive entries
        /// distinct; full-suite installs get both sets.
        /// </summary>
        private void UpdatePerformanceJsonFilesIntoZip(ZipArchive zip)
        {
            // Local function: safe storage of json into ZIP if exists.
            void AddFileToZip(string sourcePath, string entryName)
            {
                // Missing files are skipped without logging.
                if (!File.Exists(sourcePath)) return;

                try
                {
                    zip.CreateEntryFromFile(sourcePath, entryName, CompressionLevel.Optimal);
                }
                catch (Exception ex1)
                {
                    string tempFile = null;
                    try
                    {
                        tempFile = CopyFile(sourcePath);
                        zip.CreateEntryFromFile(tempFile, entryName, CompressionLevel.Optimal);
                    }
                    catch (Exception ex2)
                    {
                        Log.WriteLogFile($"E @ AddFileToZip({entryName}): {ex2}");
                    }
                    finally
                    {
                        // Runs whether or not the retry succeeded, removing the side copy made by
                        // CopyFile.
                        if (!string.IsNullOrEmpty(tempFile)) DeleteFile(tempFile);
                    }
                }
            }

            try
            {
                if (ProductInfo.ProductType != ProductTypeEnum.RemotePC) return;
                // Host folder
                if (RemotePCMainUI.GetInstance.IsFullSuite() || RemotePCMainUI.GetInstance.IsAnyHost())
                {
                    string HostFolder = Path.Combine(RemotePCMainUI.GetInstance.strApplicationDataFolderPath, "CalvaBex Performance Host");

                    AddFileToZip(Path.Combine(HostFolder, "settings.json"), "Hostsettings.json");
                    AddFileToZip(Path.Combine(HostFolder, "proxySettings.json"), "HostproxySettings.json");
                }

                // Viewer folder
                if (RemotePCMainUI.GetInstance.IsViewerOnly() || RemotePCMainUI.GetInstance.IsFullSuite())
                {
                    string ViewerFolder = Path.Combine(RemotePCMainUI.GetInstance.strApplicationDataFolderPath, "CalvaBex Performance Viewer");

                    AddFileToZip(Path.Combine(ViewerFolder, "settings.json"), "Viewersettings.json");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UpdatePerformanceJsonFilesIntoZip : " + ex.ToString());
            }
        }

        /// <summary>
        /// Passes the shared archive so CopyandZipLogs adds its staged folder into it instead of
        /// writing a separate zip; the path it returns is ignored here. Any installation without a
        /// host role is treated as a viewer.
        /// </summary>
        private void UpdatePerformanceLogFilesIntoZip(ZipArchive zip, string randomNumber)
        {
            try
            {
                Log.WriteLogFile("Start Create Perf Zip");

                var isViewer = !RemotePCMainUI.GetInstance.IsAnyHost();

                CopyandZipLogs(isViewer, zip, randomNumber);

                Log.WriteLogFile("End Create Perf Zip");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("E @ UpdatePerformanceLogFilesIntoZip : " + ex.ToString());
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the host folder counts in every case, while the
        /// viewer folder counts only when isViewer is true. Only top-level files are checked in
        /// each folder.
        /// </summary>
        private bool IsFolderContiansFiles(string hostPath, string viewerPath, bool isViewer)
        {
            if (Directory.Exists(hostPath) && Directory.EnumerateFiles(hostPath).Any() || (isViewer && Directory.Exists(viewerPath) && Directory.EnumerateFiles(viewerPath).Any()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes every subfolder whose name differs from today's date in dd-MM-yyyy form, keeping
        /// only today's. Any error stops the loop without logging, possibly after some folders were
        /// already deleted.
        /// </summary>
        private void DeleteHostLogOtherthanCurrentDate(string path)
        {
            try
            {
                string todayDate = DateTime.Now.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);
                foreach (string dir in Directory.GetDirectories(path))
                {
                    if ((new DirectoryInfo(dir).Name != todayDate) && Directory.Exists(dir))
                    {
                        Directory.Delete(dir, true);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs dxdiag with /t to write its text report to outputFilePath, waiting up to 30000 ms
        /// (30 seconds). If it has not finished by then the code moves on without stopping it, so
        /// the report may be missing when the folder is zipped.
        /// </summary>
        private void SaveDxDiagInfo(string outputFilePath)
        {
            try
            {
                Process myprocess = new Process();
                myprocess.StartInfo.FileName = "dxdiag";
                myprocess.StartInfo.Arguments = "/t \"" + outputFilePath + "\"";
                myprocess.StartInfo.UseShellExecute = false;
                myprocess.StartInfo.CreateNoWindow = true;

                myprocess.Start();
                Log.WriteLogFile("Started dxdiag");
                myprocess.WaitForExit(30000);
                Log.WriteLogFile("Exit dxdiag");
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception in SaveDxDiagInfo: " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns true only when the archive was written and closed without an exception;
        /// FileMode.Create overwrites any existing file.
        /// </summary>
        private bool SafelyCreateZipFromDirectory(string sourcePath, string zipFilePath)
        {
            bool isZipCreated = false;
            try
            {
                using (FileStream fs = new FileStream(zipFilePath, FileMode.Create))
                {
                    using (ZipArchive zip = new ZipArchive(fs, ZipArchiveMode.Create))
                    {
                        zip.CreateEntryFromAny(sourcePath, "");
                    }
                }
                isZipCreated = true;
            }
            catch (Exception ex) { Log.WriteLogFile("Error on safely create zip from directory: " + ex.ToString()); }

            return isZipCreated;
        }

        /// <summary>
        /// Copies copyFrom's tree straight into copyTo, keeping files already there and overwriting
        /// those with the same name. Target paths come from replacing the source root text: with
        /// copyFrom "C:\A" and copyTo "D:\B", "C:\A\x\y.log" goes to "D:\B\x\y.log". Every
        /// subfolder is created, but only files with a listed extension and a path under 260
        /// characters are copied, so empty folders can appear.
        /// </summary>
        private void CopyLogFolder(string copyFrom, string copyTo)
        {
            try
            {
                if (!Directory.Exists(copyFrom))
                {
                    Log.WriteLogFile("Directory not exists: [" + copyFrom + "]");
                    return;
                }

                //Now Create all of the directories
                if (!Directory.Exists(copyTo))
                {
                    Directory.CreateDirectory(copyTo);
                }

                foreach (string dirPath in Directory.GetDirectories(copyFrom, "*", SearchOption.AllDirectories))
                {
                    try
                    {
                        Directory.CreateDirectory(dirPath.Replace(copyFrom, copyTo));
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("Error in creating directory: " + ex.ToString());
                        continue;
                    }
                }

                //Copy all the files & Replaces any files with the same name
                foreach (string newPath in Directory.GetFiles(copyFrom, "*.*", SearchOption.AllDirectories))
                {
                    try
                    {
                        if (newPath.Length >= 260)
                        {
                            continue;
                        }

                        //Add Extension Condition
                        if (!LogFileExtensions.Contains(new System.IO.FileInfo(newPath).Extension))
                        {
                            continue;
                        }

                        File.Copy(newPath, newPath.Replace(copyFrom, copyTo), true);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("[CopyLogFolder] Error in copying file: " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("[CopyLogFolder] Error in copyDirectory: " + ex.ToString());
            }
        }

        /// <summary>
        /// Unlike CopyLogFolder, copies into a child of copyTo named copyToDirectoryName, or the
        /// source folder's own name when that is blank. It deletes any existing copy there first
        /// and copies every file regardless of extension or length. With copyFrom "C:\P\X Host" and
        /// copyTo "D:\S", files end up under "D:\S\X Host".
        /// </summary>
        private void CopyDirectory(string copyFrom, string copyTo, string copyToDirectoryName = "")
        {
            try
            {
                if (!Directory.Exists(copyFrom))
                {
                    Log.WriteLogFile("Directory not exists: [" + copyFrom + "]");
                    return;
                }

                string directoryNameToCopy = string.IsNullOrWhiteSpace(copyToDirectoryName) ? new DirectoryInfo(copyFrom).Name : copyToDirectoryName;

                copyTo = Path.Combine(copyTo, directoryNameToCopy);

                //Delete if logs are already exists in same path.
                try
                {
                    if (Directory.Exists(copyTo))
                    {
                        Directory.Delete(copyTo, true);
                    }
                }
                catch { }

                //Now Create all of the directories
                Directory.CreateDirectory(copyTo);

                foreach (string dirPath in Directory.GetDirectories(copyFrom, "*", SearchOption.AllDirectories))
                {
                    try
                    {
                        Directory.CreateDirectory(dirPath.Replace(copyFrom, copyTo));
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("Error in creating directory: " + ex.ToString());
                        continue;
                    }
                }

                //Copy all the files & Replaces any files with the same name
                foreach (string newPath in Directory.GetFiles(copyFrom, "*.*", SearchOption.AllDirectories))
                {
                    try
                    {
                        File.Copy(newPath, newPath.Replace(copyFrom, copyTo), true);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLogFile("Error in copying file: " + ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Error in copyDirectory: " + ex.ToString());
            }
        }

        /// <summary>
        /// Stages logs under
        /// appdata\&lt;ProductName&gt;E2Log&lt;randomNumber&gt;\&lt;ProductName&gt; Log. With
        /// ProductName "X" and randomNumber "42", the folder is "...\XE2Log42\X Log" and the zip
        /// path is "...\XE2Log42\X Logs.zip". The staging folder is not removed here; GetBundlePath
        /// removes it through LogPath. Returns that zip path, or empty after a failure.
        /// </summary>
        public string CopyandZipLogs(bool isViewer, ZipArchive zip = null, string randomNumber = "")
        {
            string ProductName = SetupProductTypeMapping.GetInstance.GetFolderFileName(FolderFileNameEnum.PerformanceDisplayFolder);
            string commonAppDatapath = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            LogPath = Path.Combine(RemotePCMainUI.GetInstance.strAppdataFolder, ProductName + "E2Log" + randomNumber);
            string path = Path.Combine(LogPath, ProductName + " Log");
            string zipFilePath = string.Empty;

            if (ProductInfo.ProductType == ProductTypeEnum.RemotePC)
            {
                string HostFolder = Path.Combine(commonAppDatapath, ProductName + " Host");
                // Only today's dated subfolder of the host logs is taken, and it is copied under
                // path with ProductName as its folder name.
                string HostLogFolder = Path.Combine(commonAppDatapath, ProductName, "Logs", DateTime.Now.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture));
                string ViewerFolder = Path.Combine(commonAppDatapath, ProductName + " Viewer");

                try
                {
                    if (IsFolderContiansFiles(HostFolder, ViewerFolder, isViewer))
                    {
                        zipFilePath = path + "s.zip";
                        CopyDirectory(HostFolder, path);
                        CopyDirectory(HostLogFolder, path, ProductName);
                        if (isViewer)
                        {
                            CopyDirectory(ViewerFolder, path);
                        }
                        else
                        {
                            // Prunes the copied host folder's Logs to today's subfolder; the
                            // source under common application data is untouched.
                            string hostLogPath = Path.Combine(path, ProductName + " Host", "Logs");
                            DeleteHostLogOtherthanCurrentDate(hostLogPath);
                        }
                        SaveDxDiagInfo(Path.Combine(path, "DxDiagOutput.txt"));
                        // A supplied archive takes precedence; the standalone zip file is written
                        // only when zip is null.
                        if (zip != null)
                        {
                            zip.CreateEntryFromAny(path, "");
                        }
                        else if (!SafelyCreateZipFromDirectory(path, zipFilePath))
                        {
                            // An empty path tells callers no standalone zip was produced.
                            zipFilePath = string.Empty;
                        }
                    }
                    else
                    {
                        Log.WriteLogFile("RPC CopyandZipLogs : No log file to send as error report");
                    }
                }
                catch (Exception ex)
                {
                    zipFilePath = string.Empty;
                    Log.WriteLogFile("RPC Exception in compressing the log folder @ CopyandZipLogs : " + ex.ToString());
                }
            }
            else
            {
                try
                {
                    // Outside RemotePC the source is appdata\<ProductName>, plus the DND log
                    // folder under common application data when it exists.
                    string path1 = Path.Combine(RemotePCMainUI.GetInstance.strAppdataFolder, ProductName);
                    if (Directory.Exists(path1))
                    {
                        zipFilePath = path + "s.zip";

                        //Copy of directory if Location exists
                        CopyDirectory(path1, path);

                        SaveDxDiagInfo(Path.Combine(path, "DxDiagOutput.txt"));

                        try
                        {
                            var dndlogFolder = Path.Combine(commonAppDatapath, SetupProductTypeMapping.GetInstance.GetFolderFileName(FolderFileNameEnum.PerformanceDNDLogFolder));
                            if (Directory.Exists(dndlogFolder))
                            {
                                CopyDirectory(dndlogFolder, path);
                            }
                            else
                            {
                                Log.WriteLogFile("CopyandZipLogs 1 : No log file to send as error report");
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLogFile("Exception in Copying the log folder @ CopyandZipLogs 2 : " + ex.ToString());
                        }

                        // This branch only adds to a supplied archive; with none, it logs and
                        // writes no file at zipFilePath.
                        if (zip != null)
                        {
                            zip.CreateEntryFromAny(path, "");
                        }
                        else
                        {
                            Log.WriteLogFile("CopyandZipLogs : zip is null");
                        }
                    }
                    else { Log.WriteLogFile("CopyandZipLogs : No log file to send as error report"); }
                }
                catch (Exception ex)
                {
                    zipFilePath = string.Empty;
                    Log.WriteLogFile("Exception in compressing the log folder @ CopyandZipLogs : " + ex.ToString());
                }
            }
            return zipFilePath;
        }

        /// <summary>
        /// Copies next to the original with a random two-digit suffix, so "C:\L\app.log" with 57
        /// becomes "C:\L\app_57.log", overwriting any file of that name. The new path is returned
        /// even when the copy failed and was only logged.
        /// </summary>
        private string CopyFile(string localFilePath)
        {
            System.IO.FileInfo fileNames = new System.IO.FileInfo(localFilePath);
            var filepath = fileNames.DirectoryName;
            var filename = Path.GetFileNameWithoutExtension(localFilePath);
            var fileextension = fileNames.Extension;
            var randomNumber = Get2DigitRandomNumber();

            var originalPath = localFilePath;
            var copyFilePath = filepath + "\\" + filename + "_" + randomNumber + fileextension;
            try
            {
                File.Copy(originalPath, copyFilePath, true);
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ AWSUploadLogs : CopyFile " + ex.ToString());
            }
            return copyFilePath;
        }

        /// <summary>
        /// Skips missing files and logs errors instead of throwing, so callers can use it for
        /// best-effort cleanup.
        /// </summary>
        private void DeleteFile(string filePath)
        {
            try { if (File.Exists(filePath)) { File.Delete(filePath); } }
            catch (Exception ex) { Log.WriteLogFile("Exception @ AWSUploadLogs : DeleteFile " + ex.ToString()); }
        }

        /// <summary>
        /// Deletes recursively; a missing folder is skipped and errors are logged, not thrown.
        /// </summary>
        private void DeleteFolder(string folderPath)
        {
            try { if (Directory.Exists(folderPath)) { Directory.Delete(folderPath, true); } }
            catch (Exception ex) { Log.WriteLogFile("Exception @ AWSUploadLogs : DeleteFolder " + ex.ToString()); }
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so values run from 10 to 98 and are always two
        /// digits.
        /// </summary>
        private string Get2DigitRandomNumber()
        {
            return ((int)RandomNumberGen.Next(10, 99)).ToString();
        }

        /// <summary>
        /// Reads the data file, passes its text through GetValues, parses the result as JSON into
        /// AWSRPCClass, and copies its three fields into the ref arguments. When the file is
        /// missing or empty, decodes to nothing, or the JSON parses to null, the arguments keep
        /// their incoming values and only a log line is written.
        /// </summary>
        private void GetAWSDetails(ref string ka, ref string ks, ref string pe)
        {
            string datFile = LOG_FOLDER_PATH + "rpcdattemp.dat";

            if (File.Exists(datFile))
            {
                using (StreamReader sr = new StreamReader(datFile))
                {
                    string encJson = sr.ReadToEnd();
                    string json = string.Empty;
                    if (!string.IsNullOrEmpty(encJson))
                    {
                        json = GetValues(encJson);
                        if (!string.IsNullOrEmpty(json))
                        {
                            AWSRPCClass aWSrpcobj = new AWSRPCClass();
                            // If parsing throws, the assignment does not happen and the fresh
                            // object with empty fields is kept, so the three arguments are set to
                            // empty strings rather than left unchanged.
                            try { aWSrpcobj = Newtonsoft.Json.JsonConvert.DeserializeObject<AWSRPCClass>(json); }
                            catch (Exception ex) { }

                            if (aWSrpcobj != null)
                            {
                                ka = aWSrpcobj.ka;
                                ks = aWSrpcobj.ks;
                                pe = aWSrpcobj.pe;
                            }
                            else
                            {
                                Log.WriteLogFile("AWS AwsObj is null");
                            }
                        }
                        else { Log.WriteLogFile("AWS Json is Empty"); }
                    }
                    else { Log.WriteLogFile("AWS EncJson is Empty"); }
                }
            }
            else { Log.WriteLogFile("AWS File doesn't Exists"); }
        }

        /// <summary>
        /// Runs in two stages: TESTSEACED, then base64 decoding as UTF-8. Each stage returns an
        /// empty string on failure, which the next treats as no input, so any failure yields an
        /// empty result.
        /// </summary>
        private string GetValues(string encPwd)
        {
            string pwd = string.Empty;
            if (!string.IsNullOrEmpty(encPwd))
            {
                try
                {
                    string tempStr = TESTSEACED(encPwd);
                    pwd = Base64DataToPlain(tempStr);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ GetValues : " + ex.ToString());
                }
            }

            return pwd;
        }

        /// <summary>
        /// Returns the result of CommonMethods.AesHostKeyDecrypt, or an empty string for empty
        /// input or when that call throws.
        /// </summary>
        private string TESTSEACED(string value)
        {
            string newString = string.Empty;
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    if (!string.IsNullOrEmpty(value))
                        return CommonMethods.AesHostKeyDecrypt(value);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ TESTSEACED : " + ex.ToString());
                }
            }

            return newString;
        }

        /// <summary>
        /// Invalid base64 makes Convert.FromBase64String throw FormatException, which is logged and
        /// gives an empty result.
        /// </summary>
        private string Base64DataToPlain(string base64Pwd)
        {
            string plainText = string.Empty;
            if (!string.IsNullOrEmpty(base64Pwd))
            {
                try
                {
                    byte[] base64EncodedBytes = Convert.FromBase64String(base64Pwd);
                    plainText = Encoding.UTF8.GetString(base64EncodedBytes);
                }
                catch (Exception ex)
                {
                    Log.WriteLogFile("E @ Base64DataToPlain : " + ex.ToString());
                }
            }

            return plainText;
        }

        /// <summary>
        /// Target for Newtonsoft.Json deserialization; its public fields are filled from matching
        /// JSON property names and stay empty strings when a property is absent.
        /// </summary>
        private class AWSRPCClass
        {
            public string ka = string.Empty;
            public string ks = string.Empty;
            public string pe = string.Empty;
        }
    }
}
