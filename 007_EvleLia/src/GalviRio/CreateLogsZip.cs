/*
 * Gathers diagnostic files from application and program-data folders into one zip archive, and
 * also writes and deletes a standalone timestamped report text file. GetBundlePath drives the zip
 * path: GetAllLogFiles selects top-level files by extension and path length, CreateZip opens the
 * archive and fills it in a fixed order, and ZipArchiveExtension turns whole directories into
 * entries with relative names. The performance-log step first copies folders into a staging
 * directory under a random suffix and records it in LogPath, and GetBundlePath deletes that
 * directory once the archive is closed. Most failures are written to EvleLia.Log or discarded, so
 * callers get a path back rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace GalviRio
{
    /// <summary>
    /// Holds two pieces of per-instance state between calls: the report file path written by
    /// CreateErrorReportFile, and the staging folder set by CopyandZipLogs that GetBundlePath
    /// removes afterwards.
    /// </summary>
    internal class CreateLogsZip:IDisposable
    {
        /// <summary>
        /// Staging folder built by CopyandZipLogs; GetBundlePath reads it only after CreateZip has
        /// run, so the value comes from the latest bundle.
        /// </summary>
        private string LogPath;
        private bool disposedValue;
        private string LOG_FOLDER_PATH = string.Empty;
        /// <summary>
        /// Set by CreateErrorReportFile and read by DeleteErrorReportFile, so a delete only finds a
        /// file if a create ran earlier on the same instance.
        /// </summary>
        private string strReportFilePath = string.Empty;
        /// <summary>
        /// Only files whose FileInfo.Extension matches one of these strings exactly are collected;
        /// List.Contains is case-sensitive, so "a.TXT" is skipped while "a.txt" is kept, and
        /// "a.rpc_inc" matches because Extension starts at the last dot.
        /// </summary>
        private List<string> LogFileExtensions = new List<string>() { ".txt", ".log", ".ini", ".xml", ".rpc", ".rpc_inc", ".uirpc", ".uirpc_inc", ".uird", ".uird_inc", ".json" };
        /// <summary>
        /// One shared generator feeds every two-digit suffix, so calls made close together do not
        /// each build a new seed.
        /// </summary>
        private Random RandomNumberGen = new Random();

        /// <summary>
        /// The finalizer and Dispose only set disposedValue; the class keeps no handles open
        /// between calls, because each archive and stream is closed by its own using block.
        /// </summary>
        ~CreateLogsZip()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The file name carries the time down to milliseconds, e.g. the pattern gives
        /// "Reportfile_&lt;yyyyMMdd&gt;_&lt;HHmmss&gt;_&lt;fff&gt;.txt", so two reports only share
        /// a name if written in the same millisecond.
        /// </summary>
        public void CreateErrorReportFile(string sbNewLogData, string ProgramDataFolder)
        {
            try
            {
                string dateTimeNow = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");
                string reportFile = "Reportfile_" + dateTimeNow + ".txt";
                // The path is stored before the write, so if WriteAllText throws the field still
                // names a file that may not exist; DeleteErrorReportFile then logs "File not
                // exist".
                strReportFilePath = Path.Combine(ProgramDataFolder, reportFile);
                File.WriteAllText(strReportFilePath, sbNewLogData);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Removes the file named by strReportFilePath, logging one of three outcomes: deleted,
        /// missing on disk, or no path recorded because CreateErrorReportFile never set one.
        /// </summary>
        public void DeleteErrorReportFile()
        {
            if (!string.IsNullOrWhiteSpace(strReportFilePath))
            {
                if (File.Exists(strReportFilePath))
                {
                    EvleLia.Log.WriteLogFile("Start Delete Report File : " + strReportFilePath);
                    DeleteFile(strReportFilePath);
                    EvleLia.Log.WriteLogFile("End Delete Report File : " + strReportFilePath);
                }
                else
                {
                    EvleLia.Log.WriteLogFile("File not exist : " + strReportFilePath);
                }
            }
            else
            {
                EvleLia.Log.WriteLogFile("File not exist - outer : " + strReportFilePath);
            }

        }


        #region Common functions
        /// <summary>
        /// Returns the zip path even when no log files were found, and in that case no archive is
        /// written and LogPath is not cleaned up. Any exception from collecting files or building
        /// the archive is logged, and the path is still returned.
        /// </summary>
        public string GetBundlePath(string uniqueID, string logFolderPath, string dateFolder, string randomNumber, string appdatafolderPath)
        {
            string zipFilePath = string.Empty;
            try
            {
                List<string> logfiles = GetAllLogFiles(logFolderPath);
                // Plain concatenation with no separator, so logFolderPath must already end in a
                // backslash: "C:\Logs\" with uniqueID "abc" and randomNumber "42" gives
                // "C:\Logs\abc_42.zip".
                zipFilePath = logFolderPath + uniqueID + "_" + randomNumber + ".zip";
                string actualZipPath = uniqueID + ".zip";
                if (logfiles != null && logfiles.Count > 0)
                {
                    EvleLia.Log.WriteLogFile("Start Create Zip : " + zipFilePath);
                    // Inside CreateZip, CopyandZipLogs sets LogPath to its staging folder; this
                    // call has to come first so the deletion below removes the current staging
                    // copy and not a stale or null path.
                    CreateZip(logfiles, zipFilePath, randomNumber, appdatafolderPath);
                    EvleLia.Log.WriteLogFile("End Create Zip : " + zipFilePath);

                    try
                    {
                        // The staging directory is only needed while the archive is being written;
                        // once CreateZip has closed the archive it is deleted recursively, and a
                        // failure here is logged without affecting the returned path.
                        if (Directory.Exists(LogPath))
                            Directory.Delete(LogPath, true);
                    }
                    catch (Exception ex)
                    {
                        EvleLia.Log.WriteLogFile("Exception @ AWSUploadLogs : DeletePerformanceLogDirectory " + ex.ToString());
                    }

                    EvleLia.Log.WriteLogFile("End Delete Zip");
                }
            }
            catch (Exception ex)
            {
                EvleLia.Log.WriteLogFile("E @ UploadZipLogsToDrive log files : " + ex.ToString());
            }
            return zipFilePath;
        }

        /// <summary>
        /// Lists only the folder's own files and does not recurse; paths of 260 characters or more
        /// are dropped before the extension filter, and a missing folder throws to GetBundlePath's
        /// catch.
        /// </summary>
        private List<string> GetAllLogFiles(string logFolderPath)
        {
            List<string> inputFilesList = System.IO.Directory.EnumerateFiles(logFolderPath).ToList();

            inputFilesList = inputFilesList.Where(x => x.Length < 260)
                                .ToList();

            inputFilesList = inputFilesList.Where(x => LogFileExtensions.Contains(new FileInfo(x).Extension))
                                           .ToList();

            // .txt file
            try
            {
                // Built from the temp folder with a backslash literal, e.g. temp "C:\T\" becomes
                // "C:\T\Print_log\RpcPrinter_test.txt"; it is added only if present, and any error
                // here leaves the list unchanged.
                string pathPrint_logfile = Path.GetTempPath().TrimEnd('\\') + @"\Print_log\" + "RpcPrinter_test.txt";
                if (File.Exists(pathPrint_logfile))
                {
                    inputFilesList.Add(pathPrint_logfile);
                }
            }
            catch (System.Exception e)
            {
            }

            return inputFilesList;
        }

        /// <summary>
        /// Entries are added in a fixed order: selected log files, performance settings JSON, the
        /// ShareMyDesktop and RMM folders, then the performance log folder.
        /// </summary>
        private void CreateZip(List<string> logFilesList, string zipFilePath, string randomNumber, string appdatafolderPath)
        {
            // ZipFile.Open in Create mode throws if the file already exists, so any previous
            // archive at this path is removed first.
            DeleteFile(zipFilePath);

            // Only these exact spellings are renamed in the archive; a mixed-case name such as
            // "RpcSettings.ini" keeps its own name.
            List<string> INIFiles = new List<string>() { "RPCSettings.ini", "HostDesc.ini", "RPCConfig.ini", "RPCSettings.INI", "HostDesc.INI", "RPCConfig.INI" };

            using (ZipArchive zip = ZipFile.Open(zipFilePath, ZipArchiveMode.Create))
            {
                UpdateLogFilesIntoZip(logFilesList, INIFiles, zip);
                UpdatePerformanceJsonFilesIntoZip(zip, appdatafolderPath);
                List<string> folders = new List<string>();
                folders.Add("ShareMyDesktop");
                folders.Add("RMM");
                foreach (string folder in folders)
                {
                    UpdateLogFolderIntoZip(zip, folder, appdatafolderPath);
                }
                UpdatePerformanceLogFilesIntoZip(zip, randomNumber, appdatafolderPath);
            }



        }
        /// <summary>
        /// Copies appdataFolder\folderName into appdataFolder\folderName_NN\folderName and zips
        /// that copy, so entries come out as "RMM\..." rather than with the staging suffix. The
        /// source is skipped when it has no files at its top level, even if subfolders hold files.
        /// The staging folder is deleted in every case that reaches the end of the try.
        /// </summary>
        private void UpdateLogFolderIntoZip(ZipArchive zip, string folderName, string appdataFolder)
        {
            try
            {
                string sourcePath = Path.Combine(appdataFolder, folderName);
                string folderRandomNum = Get2DigitRandomNumber();
                string dirCopyTo = Path.Combine(appdataFolder, folderName + "_" + folderRandomNum);

                if (Directory.Exists(sourcePath) && Directory.EnumerateFiles(sourcePath).Any())
                {
                    string dirCopyToFolder = Path.Combine(dirCopyTo, folderName);
                    CopyLogFolder(sourcePath, dirCopyToFolder);
                    // Zipping the filtered copy instead of the source means only files with listed
                    // extensions and paths under 260 characters end up in the archive.
                    zip.CreateEntryFromAny(dirCopyToFolder);
                }
                DeleteFolder(dirCopyTo);
            }
            catch (Exception ex)
            {
                EvleLia.Log.WriteLogFile("E @ UpdateLogFolderIntoZip : " + ex.ToString());
            }
        }
        /// <summary>
        /// Each file is stored at the archive root under its own name, or under a replacement name
        /// for the three settings files. A failure outside the per-file try stops the loop, so the
        /// remaining files are not added.
        /// </summary>
        private void UpdateLogFilesIntoZip(List<string> logFilesList, List<string> INIFiles, ZipArchive zip)
        {
            try
            {
                foreach (string logFilePath in logFilesList)
                {
                    string logFileName = Path.GetFileName(logFilePath);
                    if (INIFiles.Contains(logFileName))
                    {
                        if (logFileName == "RPCSettings.ini" || logFileName == "RPCSettings.INI")
                        {
                            logFileName = "gtntsei.dat";
                        }
                        else if (logFileName == "HostDesc.ini" || logFileName == "HostDesc.INI")
                        {
                            logFileName = "escdohts.dat";
                        }
                        else if (logFileName == "RPCConfig.ini" || logFileName == "RPCConfig.INI")
                        {
                            logFileName = "nigfoc.dat";
                        }
                    }
                    try
                    {
                        // If reading the file in place throws, it is copied beside itself with a
                        // two-digit suffix and the copy is zipped under the same entry name. If
                        // the retry also fails, nothing is added for that file and the temporary
                        // copy is still removed.
                        zip.CreateEntryFromFile(logFilePath, logFileName, CompressionLevel.Optimal);
                    }
                    catch (Exception ex)
                    {
                        string filecopiedPath = CopyFile(logFilePath);
                        try
                        {
                            zip.CreateEntryFromFile(filecopiedPath, logFileName, CompressionLevel.Optimal);
                        }
                        catch (Exception exception)
                        {
                        }
                        DeleteFile(filecopiedPath);
                    }
                }
            }
            catch (Exception ex)
            {
                EvleLia.Log.WriteLogFile("E @ UpdateLogFilesIntoZip : " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs only for the RemotePC product type. The setup type decides which settings files are
        /// added, each under a fixed root entry name, and missing files are skipped without a log
        /// entry.
        /// </summary>
        private void UpdatePerformanceJsonFilesIntoZip(ZipArchive zip, string appfolderpath)
        {
            // Same read-then-copy retry as UpdateLogFilesIntoZip; the finally block removes the
            // temporary copy whether or not the second attempt worked, and only the second failure
            // is logged.
            void AddFileToZip(string sourcePath, string entryName)
            {
                if (!File.Exists(sourcePath))
                    return;

                try
                {
                    zip.CreateEntryFromFile(sourcePath, entryName, CompressionLevel.Optimal);
                }
                catch (Exception ex)
                {
                    string copiedPath = null;
                    try
                    {
                        copiedPath = CopyFile(sourcePath);
                        zip.CreateEntryFromFile(copiedPath, entryName, CompressionLevel.Optimal);
                    }
                    catch (Exception ex2)
                    {
                        EvleLia.Log.WriteLogFile($@"E @ AddFileToZip({entryName}): {ex2}");
                    }
                    finally
                    {
                        if (!string.IsNullOrEmpty(copiedPath))
                            DeleteFile(copiedPath);
                    }
                }
            }

            try
            {
                if (EvleLia.ProductInfo.ProductType != EvleLia.ProductTypeEnum.RemotePC)
                    return;

                // FullSuite collects both the host and the viewer settings. Host collects only the
                // host files, and ViewerOnly only the viewer file.
                if (EvleLia.ProductInfo.SetupType == EvleLia.SetupTypeEnum.FullSuite ||
                    EvleLia.ProductInfo.SetupType == EvleLia.SetupTypeEnum.Host)
                {
                    string pathHost = Path.Combine(appfolderpath, "CalvaBex Performance Host");
                    AddFileToZip(Path.Combine(pathHost, "settings.json"), "Hostsettings.json");
                    AddFileToZip(Path.Combine(pathHost, "proxySettings.json"), "HostproxySettings.json");
                }

                if (EvleLia.ProductInfo.SetupType == EvleLia.SetupTypeEnum.FullSuite ||
                    EvleLia.ProductInfo.SetupType == EvleLia.SetupTypeEnum.ViewerOnly)
                {
                    string pathViewer = Path.Combine(appfolderpath, "CalvaBex Performance Viewer");
                    AddFileToZip(Path.Combine(pathViewer, "settings.json"), "Viewersettings.json");
                }
            }
            catch (Exception ex)
            {
                EvleLia.Log.WriteLogFile($@"E @ UpdatePerformanceJsonFilesIntoZip : {ex}");
            }
        }
        /// <summary>
        /// Passes isViewer as false only for the Host setup type; every other setup type, including
        /// FullSuite and ViewerOnly, also collects the viewer folder. Because a ZipArchive is
        /// passed, CopyandZipLogs adds to it and writes no separate zip file.
        /// </summary>
        private void UpdatePerformanceLogFilesIntoZip(ZipArchive zip, string randomNumber, string appdatafolderPath)
        {
            try
            {
                EvleLia.Log.WriteLogFile("Start Create Perf Zip");
                if (EvleLia.ProductInfo.SetupType == EvleLia.SetupTypeEnum.Host)
                {
                    CopyandZipLogs(appdatafolderPath, false, zip, randomNumber);
                }
                else
                {
                    CopyandZipLogs(appdatafolderPath, true, zip, randomNumber);
                }
                EvleLia.Log.WriteLogFile("End Create Perf Zip");
            }
            catch (Exception ex)
            {
                EvleLia.Log.WriteLogFile("E @ UpdatePerformanceLogFilesIntoZip : " + ex.ToString());
            }

        }
        /// <summary>
        /// Checks only top-level files. The host folder counts in every case, and the viewer folder
        /// counts only when isViewer is true.
        /// </summary>
        private bool IsFolderContiansFiles(string hostPath, string viewerPath, bool isViewer)
        {
            if (Directory.Exists(hostPath) && Directory.EnumerateFiles(hostPath).Any())
            {
                return true;
            }

            if (isViewer && Directory.Exists(viewerPath) && Directory.EnumerateFiles(viewerPath).Any())
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Keeps only the subfolder whose name equals today's date in dd-MM-yyyy form under the
        /// invariant culture. The try wraps the whole loop, so the first failed delete ends the
        /// pruning and leaves the later folders in place.
        /// </summary>
        private void DeleteHostLogOtherthanCurrentDate(string path)
        {
            try
            {
                string currentDate = DateTime.Now.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture);

                string[] subdirectories = Directory.GetDirectories(path);
                foreach (string subdirect in subdirectories)
                {
                    if (new DirectoryInfo(subdirect).Name != currentDate && Directory.Exists(subdirect))
                        Directory.Delete(subdirect, true);
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Runs dxdiag with /t to write a text report to outputFilePath, with no window shown. The
        /// method waits at most 30 seconds and then carries on whether or not dxdiag has finished,
        /// so the file may be absent or partial when it is zipped.
        /// </summary>
        private void SaveDxDiagInfo(string outputFilePath)
        {
            try
            {
                var process = new System.Diagnostics.Process
                {
                    StartInfo = { FileName = "dxdiag", Arguments = "/t \"" + outputFilePath + "\"", UseShellExecute = false, CreateNoWindow = true, }
                };
                process.Start();
                EvleLia.Log.WriteLogFile("Started dxdiag");
                process.WaitForExit(30000); // 30 seconds
                EvleLia.Log.WriteLogFile("Exit dxdiag");
            }
            catch (Exception ex)
            {
                EvleLia.Log.WriteLogFile("Exception in SaveDxDiagInfo: " + ex.ToString());
            }
        }
        /// <summary>
        /// FileMode.Create overwrites an existing zip at the path. The result is true only when the
        /// archive was built and both streams closed without an exception.
        /// </summary>
        private bool SafelyCreateZipFromDirectory(string sourcePath, string zipFilePath)
        {
            var packageCreated = false;

            try
            {
                using (var zipToOpen = new FileStream(zipFilePath, FileMode.Create))
                {
                    using (var archive = new ZipArchive(zipToOpen, ZipArchiveMode.Create))
                    {
                        archive.CreateEntryFromAny(sourcePath);
                    }
                }
                packageCreated = true;
            }
            catch (Exception ex)
            {
                EvleLia.Log.WriteLogFile("Error on safely create zip from directory: " + ex.ToString());
            }

            return packageCreated;
        }
        /// <summary>
        /// Differs from CopyDirectory in two ways: files go directly under copyTo rather than into
        /// a named subfolder, and only listed extensions with paths under 260 characters are
        /// copied. Each file or folder failure is logged and skipped.
        /// </summary>
        private void CopyLogFolder(string copyFrom, string copyTo)
        {
            try
            {
                if (!Directory.Exists(copyFrom))
                {
                    EvleLia.Log.WriteLogFile("Directory not exists: [" + copyFrom + "]");
                    return;
                }
                if (!Directory.Exists(copyTo))
                    Directory.CreateDirectory(copyTo);

                foreach (string dirPath in Directory.GetDirectories(copyFrom, "*", SearchOption.AllDirectories))
                {
                    try
                    {
                        // Destination paths are formed by substituting copyTo for copyFrom in the
                        // source path, e.g. "C:\A\x\y.log" with copyFrom "C:\A" and copyTo
                        // "C:\B\A" becomes "C:\B\A\x\y.log".
                        Directory.CreateDirectory(dirPath.Replace(copyFrom, copyTo));
                    }
                    catch (System.Exception ex)
                    {
                        EvleLia.Log.WriteLogFile("Error in creating directory: " + ex.ToString());
                    }
                }
                foreach (string filePath in Directory.GetFiles(copyFrom, "*.*", SearchOption.AllDirectories))
                {
                    try
                    {
                        if (filePath.Length >= 260)
                            continue;
                        if (!LogFileExtensions.Contains(new FileInfo(filePath).Extension))
                            continue;
                        File.Copy(filePath, filePath.Replace(copyFrom, copyTo), true);
                    }
                    catch (System.Exception ex)
                    {
                        EvleLia.Log.WriteLogFile("[CopyLogFolder] Error in copying file: " + ex.ToString());
                    }
                }
            }
            catch (System.Exception ex)
            {
                EvleLia.Log.WriteLogFile("[CopyLogFolder] Error in copyDirectory: " + ex.ToString());
            }
        }
        /// <summary>
        /// Copies every file, with no extension or length filter, into copyTo\name. The name is
        /// copyToDirectoryName when it is given, and otherwise the source folder's own name.
        /// Per-item failures are logged and skipped.
        /// </summary>
        private void CopyDirectory(string copyFrom, string copyTo, string copyToDirectoryName = "")
        {
            try
            {
                if (!Directory.Exists(copyFrom))
                {
                    EvleLia.Log.WriteLogFile("Directory not exists: [" + copyFrom + "]");
                    return;
                }

                var folderName = String.IsNullOrWhiteSpace(copyToDirectoryName) ? new DirectoryInfo(copyFrom).Name : copyToDirectoryName;
                copyTo = Path.Combine(copyTo, folderName);

                try
                {
                    // Clears any earlier copy so stale files from a previous run do not mix into
                    // the new one; if that delete fails, the copy goes on over whatever remains.
                    if (Directory.Exists(copyTo))
                        Directory.Delete(copyTo, true);
                }
                catch
                {

                }
                Directory.CreateDirectory(copyTo);

                foreach (string dirPath in Directory.GetDirectories(copyFrom, "*", SearchOption.AllDirectories))
                {
                    try
                    {
                        Directory.CreateDirectory(dirPath.Replace(copyFrom, copyTo));
                    }
                    catch (System.Exception ex)
                    {
                        EvleLia.Log.WriteLogFile("Error in creating directory: " + ex.ToString());
                    }
                }
                foreach (string filePath in Directory.GetFiles(copyFrom, "*.*", SearchOption.AllDirectories))
                {
                    try
                    {
                        File.Copy(filePath, filePath.Replace(copyFrom, copyTo), true);
                    }
                    catch (System.Exception ex)
                    {
                        EvleLia.Log.WriteLogFile("Error in copying file: " + ex.ToString());
                    }
                }
            }
            catch (System.Exception ex)
            {
                EvleLia.Log.WriteLogFile("Error in copyDirectory: " + ex.ToString());
            }
        }
        /// <summary>
        /// Stages performance logs under LogPath and either adds them to the given archive or, when
        /// zip is null, writes a standalone zip. It returns the zip path, or an empty string when
        /// compression fails or nothing was found to collect.
        /// </summary>
        public string CopyandZipLogs(string appdatafolder, bool isViewer, ZipArchive zip = null, string randomNumber = "")
        {
            var performanceFolder = EvleLia.SetupProductTypeMapping.GetInstance.GetFolderFileName(EvleLia.FolderFileNameEnum.PerformanceDisplayFolder);
            string programDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            // Example: performanceFolder "X" and randomNumber "42" give LogPath
            // "<appdata>\XE2Log42", targetPath "<appdata>\XE2Log42\X Log" and targetzip
            // "<appdata>\XE2Log42\X Logs.zip". Because this assignment runs on every call, it also
            // replaces any earlier LogPath.
            LogPath = Path.Combine(appdatafolder, performanceFolder + "E2Log" + randomNumber);

            string targetPath = Path.Combine(LogPath, performanceFolder + " Log");
            string targetzip = string.Empty;
            if (EvleLia.ProductInfo.ProductType == EvleLia.ProductTypeEnum.RemotePC)
            {
                var hostPath = Path.Combine(programDataFolder, performanceFolder + " Host");
                // Points at the dated subfolder for today, so only the current day's program-data
                // logs are copied.
                var hostLogPath = Path.Combine(programDataFolder, performanceFolder, "Logs", DateTime.Now.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture));
                var viewerPath = Path.Combine(programDataFolder, performanceFolder + " Viewer");
                try
                {
                    if (IsFolderContiansFiles(hostPath, viewerPath, isViewer))
                    {
                        targetzip = targetPath + "s.zip";

                        //Copy all log folders into a single target folder
                        CopyDirectory(hostPath, targetPath);
                        CopyDirectory(hostLogPath, targetPath, performanceFolder);
                        if (isViewer)
                            CopyDirectory(viewerPath, targetPath);
                        else
                        {
                            // For Host setups, the copied host Logs folder is trimmed to today's
                            // dated subfolder. The source folder is untouched, because only the
                            // staging copy is pruned.
                            string strToDelete = Path.Combine(targetPath, performanceFolder + " Host", "Logs");
                            DeleteHostLogOtherthanCurrentDate(strToDelete);
                        }

                        SaveDxDiagInfo(Path.Combine(targetPath, "DxDiagOutput.txt"));

                        // When an archive is supplied, the staging folder goes into it under the
                        // name "<pf> Log" and no file is written at targetzip, yet targetzip is
                        // still returned. The standalone zip is only written when zip is null.
                        if (zip != null)
                        {
                            zip.CreateEntryFromAny(targetPath);
                        }
                        else if (!SafelyCreateZipFromDirectory(targetPath, targetzip))
                        {
                            targetzip = string.Empty;
                        }
                    }
                    else
                    {
                        EvleLia.Log.WriteLogFile("RPC CopyandZipLogs : No log file to send as error report");
                    }
                }
                catch (Exception ex)
                {
                    targetzip = string.Empty;
                    EvleLia.Log.WriteLogFile("RPC Exception in compressing the log folder @ CopyandZipLogs : " + ex.ToString());
                }
            }
            else
            {
                try
                {
                    // For other product types, the source is the application-data copy of the
                    // performance folder rather than program data, and no host or viewer
                    // distinction is made.
                    string path = Path.Combine(appdatafolder, performanceFolder);

                    if (Directory.Exists(path))
                    {
                        targetzip = targetPath + "s.zip";

                        //Copy all log folders into a single target folder
                        CopyDirectory(path, targetPath);
                        SaveDxDiagInfo(Path.Combine(targetPath, "DxDiagOutput.txt"));
                        try
                        {
                            // The DND log folder is copied into targetPath under its own folder
                            // name. A problem here is logged and does not stop the outer copy from
                            // being zipped.
                            string pathDND = Path.Combine(programDataFolder, EvleLia.SetupProductTypeMapping.GetInstance.GetFolderFileName(EvleLia.FolderFileNameEnum.PerformanceDNDLogFolder));
                            if (Directory.Exists(pathDND))
                                CopyDirectory(pathDND, targetPath);
                            else
                                EvleLia.Log.WriteLogFile("CopyandZipLogs 1 : No log file to send as error report");
                        }
                        catch (Exception ex)
                        {
                            EvleLia.Log.WriteLogFile("Exception in Copying the log folder @ CopyandZipLogs 2 : " + ex.ToString());
                        }

                        // This branch writes nothing when zip is null, yet targetzip is still
                        // returned because the path was set once the folder was found.
                        if (zip != null)
                        {
                            zip.CreateEntryFromAny(targetPath);
                        }
                        else
                        {
                            EvleLia.Log.WriteLogFile("CopyandZipLogs : zip is null");
                        }
                    }
                    else
                    {
                        EvleLia.Log.WriteLogFile("CopyandZipLogs : No log file to send as error report");
                    }
                }
                catch (Exception ex)
                {
                    targetzip = string.Empty;
                    EvleLia.Log.WriteLogFile("Exception in compressing the log folder @ CopyandZipLogs : " + ex.ToString());
                }
            }

            return targetzip;
        }
        /// <summary>
        /// Builds a sibling path with a two-digit suffix, e.g. "C:\L\app.log" becomes
        /// "C:\L\app_37.log", and overwrites any file already there. The path is returned even when
        /// the copy throws, so the caller's retry then fails on a missing file.
        /// </summary>
        private string CopyFile(string localFilePath)
        {
            string moveFrom = localFilePath;
            FileInfo info = new FileInfo(localFilePath);
            string folderPath = info.DirectoryName;
            string fileName = Path.GetFileNameWithoutExtension(localFilePath);
            string fileExtension = info.Extension;
            string randomNum = Get2DigitRandomNumber();
            string moveTo = folderPath + "\\" + fileName + "_" + randomNum + fileExtension;

            try
            {
                File.Copy(moveFrom, moveTo, true);
            }
            catch (Exception ex)
            {
                EvleLia.Log.WriteLogFile("Exception @ AWSUploadLogs : CopyFile " + ex.ToString());
            }
            return moveTo;
        }
        /// <summary>
        /// Quiet removal helper: a missing file is a no-op, and any IO error is logged instead of
        /// thrown, so callers can use it for best-effort cleanup.
        /// </summary>
        private void DeleteFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                EvleLia.Log.WriteLogFile("Exception @ AWSUploadLogs : DeleteFile " + ex.ToString());
            }
        }
        /// <summary>
        /// Recursive counterpart of DeleteFile for staging folders; a missing folder is a no-op and
        /// failures are only logged.
        /// </summary>
        private void DeleteFolder(string folderPath)
        {
            try
            {
                if (Directory.Exists(folderPath))
                {
                    Directory.Delete(folderPath, true);
                }
            }
            catch (Exception ex)
            {
                EvleLia.Log.WriteLogFile("Exception @ AWSUploadLogs : DeleteFolder " + ex.ToString());
            }
        }
        private string Get2DigitRandomNumber()
        {
            // The upper bound of Next is exclusive, so results run from 10 to 98 and are always
            // two digits long.
            return RandomNumberGen.Next(10, 99).ToString();
        }
        #endregion
    }
    /// <summary>
    /// Adds files and whole directory trees to an archive, naming each entry by its path relative
    /// to the item passed in at the top.
    /// </summary>
    public static class ZipArchiveExtension
    {
        /// <summary>
        /// The entry name is entryName joined with the item's own name, e.g. "C:\x\RMM\a.log"
        /// reached from "C:\x\RMM" becomes "RMM\a.log". A source path that does not exist makes
        /// GetAttributes throw to the caller.
        /// </summary>
        public static void CreateEntryFromAny(this ZipArchive archive, string sourceName, string entryName = "")
        {
            var fileName = Path.GetFileName(sourceName);

            if (File.GetAttributes(sourceName).HasFlag(FileAttributes.Directory))
            {
                CreateEntryFromDirectory(archive, sourceName, Path.Combine(entryName, fileName));
            }
            else
            {
                archive.CreateEntryFromFile(sourceName, Path.Combine(entryName, fileName));
            }
        }
        /// <summary>
        /// Each file and subfolder is passed back to CreateEntryFromAny with the current prefix, so
        /// nesting follows the folder tree. An empty directory adds no entry, so it does not appear
        /// in the archive.
        /// </summary>
        public static void CreateEntryFromDirectory(this ZipArchive archive, string sourceDirName, string entryName = "")
        {
            var files = Directory.GetFiles(sourceDirName);
            var dir = Directory.GetDirectories(sourceDirName);
            var fileSystemEntries = files.Concat(dir).ToArray();
            foreach (string fileSystemEntryName in fileSystemEntries)
            {
                CreateEntryFromAny(archive, fileSystemEntryName, entryName);
            }
        }
    }
}
