/*
 * Prints or opens files received from the host, turns the user's host-to-viewer selection into
 * queued transfer requests, and hands queued requests to free transfer channels. PrintImage reads
 * per-host INI keys to choose between a printer dialog and the stored printer, then prints TIFFs
 * frame by frame through objPrintDoc_PrintPage and other files as XPS. Read_from_INI fills the
 * preference fields that the XPS print ticket is built from. HostToViewer_Click enqueues a
 * MultipleSelectedJson on MultipleTransferQue, and two endless loops, ReadTransferMessages and
 * ReadTransferWaitMessages, each wait on a semaphore, dequeue one message and start it on a free
 * channel. Channels other than 0 first get a per-channel connection from CheckForSocketConnection,
 * which announces the channel over the shared SocketCommunication link before connecting.
 */
using GongSolutions.Wpf.DragDrop;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Printing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;


namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for FileTransferMainUI.xaml
    /// </summary>
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        /// <summary>
        /// Either shows PrinterDailog or takes the printer stored in the INI, then prints, opens
        /// the file with its associated program, or does nothing, depending on App.bContinue,
        /// App.P2LP and App.P2D. Any exception not caught by an inner handler lands in the outer
        /// catch, which opens the original file instead.
        /// </summary>
        public void PrintImage(String strFilePath)
        {
            RPCFTLog.WriteLogFile("PrintImage = [" + strFilePath + "]");
            RPCFTLog.WriteLogFile("Printed File extension  [" + Path.GetExtension(strFilePath) + "]");
            try
            {
                // The key carries App.hostMacID, so each host has its own setting; a missing,
                // empty or "0" value means the dialog is shown.
                string sFileValue = new IniFile("RPCSettings.ini").Read("DontShowPrintDailoge_" + App.hostMacID, "RPCPrinter");
                RPCFTLog.WriteLogFile("PrinterDailogValue : " + sFileValue);
                if (String.IsNullOrEmpty(sFileValue) || sFileValue == "0")
                {
                    PrinterDailog dailog = new PrinterDailog();
                    dailog.ShowDialog();
                    RPCFTLog.WriteLogFile("Selected printer : With Dailog [" + App.SelectedPrinter + "]");
                }
                else
                {
                    try
                    {
                        // Only this branch refreshes the preference fields and sets App.bContinue
                        // to true; in the dialog branch both are left as they were before this
                        // call, apart from anything the dialog itself sets.
                        Read_from_INI();
                        App.bContinue = true;
                        StringBuilder sb = new StringBuilder(256);
                        int res = sb.Capacity;

                        // The printer used here comes from the DefaultPrinter key of the
                        // RPCPrinter section, not from Default_Printer_Name, which Read_from_INI
                        // stores in App.DefaultPrinter.
                        App.SelectedPrinter = new IniFile("RPCSettings.ini").Read("DefaultPrinter", "RPCPrinter");
                        RPCFTLog.WriteLogFile("Default printer : Without Dailog [" + App.SelectedPrinter + "]");

                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("Exception in GetDefaultPrinter  [" + ex.ToString() + "]");
                    }
                }

                if (App.bContinue)
                {
                    // Both per-host flags are read on every call, so the INI values override
                    // whatever App.P2LP and App.P2D held before.
                    string sPToLP = new IniFile("RPCSettings.ini").Read("PrintDocument_" + App.hostMacID, "RPCPrinter");
                    string sPToD = new IniFile("RPCSettings.ini").Read("OpenDocument_" + App.hostMacID, "RPCPrinter");

                    // The print flag is tested first, so when both keys are "1" printing wins;
                    // when neither is "1" both App flags keep their previous values.
                    if (sPToLP == "1")
                    {
                        App.P2LP = true;
                        App.P2D = false;
                    }
                    else if (sPToD == "1")
                    {
                        App.P2D = true;
                        App.P2LP = false;
                    }
                    if (App.P2LP)
                    {
                        if (!string.IsNullOrEmpty(App.SelectedPrinter))
                        {
                            // The extension is lower-cased before comparing, so "scan.TIF" and
                            // "scan.Tiff" also take the TIFF path.
                            if ((Path.GetExtension(strFilePath).ToLower() == ".tif") || (Path.GetExtension(strFilePath).ToLower() == ".tiff"))
                            {
                                try
                                {
                                    // objPrintImage, objDimension and intPage are fields shared
                                    // with objPrintDoc_PrintPage; intPage must be reset to 0
                                    // before Print() so that the first PrintPage event selects
                                    // frame 0.
                                    objPrintImage = System.Drawing.Image.FromFile(strFilePath);
                                    objDimension = new FrameDimension(Guid.Empty);
                                    intPage = 0;

                                    PrintDocument objPrintDoc = new PrintDocument();
                                    objPrintDoc.PrinterSettings.PrinterName = App.SelectedPrinter;
                                    objPrintDoc.PrintPage +=new PrintPageEventHandler(objPrintDoc_PrintPage);

                                    // If the printer name does not resolve to a valid printer,
                                    // nothing is printed, nothing is opened and nothing is logged.
                                    if (objPrintDoc.PrinterSettings.IsValid)
                                    {
                                        // Dispatcher.Invoke runs the status update on the window's
                                        // thread and waits for it, so the text is set before
                                        // printing starts.
                                        this.Dispatcher.Invoke(DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(delegate
                                        {
                                            Progress.Text = Properties.strings.Text_Startedthedocumentsprintingprocess;
                                        }));                                        
                                        // Print() raises PrintPage repeatedly and returns only
                                        // after the handler reports HasMorePages as false.
                                        objPrintDoc.Print();

                                        RPCFTLog.WriteLogFile("[Rpc-Printing] Actual print started.");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // When the image cannot be loaded or printed, the file is
                                    // started as a process, which hands it to the program
                                    // associated with its extension.
                                    RPCFTLog.WriteLogFile("[Rpc-Printing] Unable to print TIF: " + ex.ToString());
                                    System.Diagnostics.Process p = new System.Diagnostics.Process();
                                    p.StartInfo.FileName = strFilePath;
                                    p.Start();
                                }
                            }
                            else
                            {
                                try
                                {
                                    // XPS printing is only attempted on Windows 8 and above; older
                                    // systems go to the else branch and have the file opened.
                                    if (App.IsWindows8andAbove())
                                    {
                                        byte[] Xpsfile = null;

                                        // PDFs are converted to a fixed rpc.xps file under the
                                        // data path's product folder, so each call overwrites the
                                        // previous one; files with any other extension are read as
                                        // they are and treated as XPS by the rest of this branch.
                                        if (Path.GetExtension(strFilePath).ToLower() == ".pdf")
                                        {
                                            // Create a PdfDocument object
                                            Spire.Pdf.PdfDocument doc = new Spire.Pdf.PdfDocument();
                                            // Load file from disk
                                            doc.LoadFromFile(strFilePath.Trim());
                                            // Convert .pdf to .xps
                                            doc.SaveToFile(App.dataPath.TrimEnd('\\') + "\\" + ProductInfo.Name + "\\rpc.xps", Spire.Pdf.FileFormat.XPS);
                                            doc.Close();

                                            // The bytes are read only after doc.Close(), once the
                                            // converter has finished writing the XPS file.
                                            Xpsfile = File.ReadAllBytes(App.dataPath.TrimEnd('\\') + "\\" + ProductInfo.Name + "\\rpc.xps");
                                            // temppath is a field, and PrintPageHandler also opens
                                            // the document stored at this path.
                                            temppath = App.dataPath.TrimEnd('\\') + "\\" + ProductInfo.Name + "\\rpc.xps";
                                        }
                                        else
                                        {
                                            // The path is trimmed so that leading or trailing
                                            // spaces in strFilePath do not break the file read.
                                            Xpsfile = File.ReadAllBytes(strFilePath.Trim());
                                            temppath = strFilePath.Trim();
                                        }

                                        RPCFTLog.WriteLogFile("rpc xps path [" + strFilePath.Trim() + "]");
                                        string printername = App.SelectedPrinter;
                                        string filepath = temppath;
                                        IniFile file = new IniFile("RPCSettings.ini");
                                        // An empty Orientation key is the only switch between the
                                        // two print paths: empty sends the raw XPS bytes with the
                                        // queue's default settings, anything else builds a print
                                        // ticket from the fields Read_from_INI filled.
                                        if (String.IsNullOrEmpty(file.Read("Orientation", "Printer Preference")))
                                        {
                                            // AddJob creates a job on the local print server's
                                            // queue for the selected printer; the using blocks
                                            // close the job stream and job info after all bytes
                                            // are written.
                                            var printQueue = new PrintQueue(new PrintServer(), App.SelectedPrinter);

                                            using (var printSystemJobInfo = printQueue.AddJob())
                                            using (var documentStream = printSystemJobInfo.JobStream)
                                            {
                                                documentStream.Write(Xpsfile, 0, Xpsfile.Length);
                                            }
                                        }
                                        else
                                        {
                                            new PrintDocument();

                                            PrintQueue pq = new PrintQueue(new PrintServer(), printername);
                                            // UserPrintTicket is the starting point, so any
                                            // setting not overwritten below keeps the user's
                                            // default for that queue.
                                            PrintTicket printTicket = pq.UserPrintTicket;

                                            // The document is opened read-only from temppath,
                                            // which is either the converted rpc.xps or the
                                            // original file, and is disposed after the write.
                                            using (XpsDocument doc = new XpsDocument(filepath, FileAccess.Read))
                                            {
                                                var fixedDocSeq = doc.GetFixedDocumentSequence();

                                                // A null document sequence means nothing is
                                                // configured and nothing is printed.
                                                if (fixedDocSeq != null)
                                                {
                                                    RPCFTLog.WriteLogFile("Paper size name: " + paper_size_name);
                                                    // Orientation was parsed by Read_from_INI with
                                                    // Enum.TryParse, so an unparsable INI value reaches
                                                    // the ticket as the enum's default value.
                                                    printTicket.PageOrientation = Orientation;
                                                    // The colour and collation choices are only two-way:
                                                    // false in the fields always yields Monochrome and
                                                    // Uncollated.
                                                    printTicket.OutputColor = (color == true) ? OutputColor.Color : OutputColor.Monochrome;
                                                    printTicket.Collation = isCollate == true ? Collation.Collated : Collation.Uncollated;
                                                    string paperName = paper_size_name;
                                                    PageMediaSizeName mediaSizeName = PageMediaSizeName.Unknown;
                                                    
                                                    // The match is exact and case-sensitive: "A4" maps
                                                    // to ISOA4, while "a4", "A3" or an empty name hit
                                                    // the default case and leave the ticket's paper size
                                                    // unchanged.
                                                    switch (paperName)
                                                    {
                                                        case "Letter":
                                                            mediaSizeName = PageMediaSizeName.NorthAmericaLetter;
                                                            break;

                                                        case "A4":
                                                            mediaSizeName = PageMediaSizeName.ISOA4;
                                                            break;

                                                        case "A5":
                                                            mediaSizeName = PageMediaSizeName.ISOA5;
                                                            break;

                                                        case "Legal":
                                                            mediaSizeName = PageMediaSizeName.NorthAmericaLegal;
                                                            break;

                                                        case "Statement":
                                                            mediaSizeName = PageMediaSizeName.NorthAmericaStatement;
                                                            break;

                                                        case "Executive":
                                                            mediaSizeName = PageMediaSizeName.NorthAmericaExecutive;
                                                            break;

                                                        case "Tabloid":
                                                            mediaSizeName = PageMediaSizeName.NorthAmericaTabloid;
                                                            break;

                                                        case "A6":
                                                            mediaSizeName = PageMediaSizeName.ISOA6;
                                                            break;

                                                        case "B4":
                                                            mediaSizeName = PageMediaSizeName.ISOB4;
                                                            break;

                                                        default:
                                                            RPCFTLog.WriteLogFile("Unsupported paper size selected.");
                                                            break;
                                                    }

                                                    // Only set PageMediaSize if it's valid and supported
                                                    if (mediaSizeName != PageMediaSizeName.Unknown)
                                                    {
                                                        // Setting PageMediaSize only for a recognised name
                                                        // avoids replacing the user's paper size with an
                                                        // Unknown size.
                                                        printTicket.PageMediaSize = new PageMediaSize(mediaSizeName);
                                                        RPCFTLog.WriteLogFile($"Paper size modified successfully to: {mediaSizeName}");
                                                    }

                                                    // Duplex true always means long-edge binding; there
                                                    // is no setting here for short-edge duplex.
                                                    printTicket.Duplexing = (duplex == true) ? Duplexing.TwoSidedLongEdge : Duplexing.OneSided;
                                                    // paper_count and pages_PerSheet come from
                                                    // Int32.TryParse, so a missing or non-numeric INI
                                                    // value reaches the ticket as 0.
                                                    printTicket.CopyCount = paper_count;
                                                    printTicket.PagesPerSheet = pages_PerSheet;

                                                    RPCFTLog.WriteLogFile($"printTicket.PageOrientation: {printTicket.PageOrientation}");
                                                    RPCFTLog.WriteLogFile($"printTicket.OutputColor: {printTicket.OutputColor}");
                                                    RPCFTLog.WriteLogFile($"printTicket.Duplexing: {printTicket.Duplexing}");
                                                    RPCFTLog.WriteLogFile($"printTicket.CopyCount: {printTicket.CopyCount}");
                                                    RPCFTLog.WriteLogFile($"printTicket.Collation: {printTicket.Collation}");

                                                    // CreateXpsDocumentWriter binds the writer to this
                                                    // queue, and Write sends the whole sequence with the
                                                    // ticket in one call on this thread.
                                                    var xpsPrintJob = PrintQueue.CreateXpsDocumentWriter(pq);

                                                    xpsPrintJob.Write(fixedDocSeq, printTicket);                                                    
                                                }
                                            }
                                        }
                                        RPCFTLog.WriteLogFile("Before open the printed pdf file with default viewer" + strFilePath.Trim());
                                    }
                                    else
                                    {
                                        // Below Windows 8 nothing is sent to the printer; the file
                                        // is opened with its associated program for the user to
                                        // print.
                                        RPCFTLog.WriteLogFile("Opening the printed file since current OS is Windows 7 and below [" + strFilePath.Trim() + "]");
                                        System.Diagnostics.Process p = new System.Diagnostics.Process();
                                        p.StartInfo.FileName = strFilePath.Trim();
                                        p.Start();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any failure in conversion, reading or printing falls back to
                                    // opening the original file, not the converted XPS.
                                    RPCFTLog.WriteLogFile("[Rpc-Printing] Unable to print: " + ex.ToString() + Environment.NewLine + "Opening file to be printed...");
                                    System.Diagnostics.Process p1 = new System.Diagnostics.Process();
                                    p1.StartInfo.FileName = strFilePath.Trim();
                                    p1.Start();
                                }
                            }
                        }
                        else
                        {
                            // Without a selected printer the file is neither printed nor opened,
                            // only logged.
                            RPCFTLog.WriteLogFile("No Printer Selected");
                        }
                    }
                    else if (App.P2D)
                    {
                        // The open-document choice skips printing entirely and opens the trimmed
                        // path with its associated program.
                        RPCFTLog.WriteLogFile("User selected Open Document Option, printed file opened with default viewer");
                        System.Diagnostics.Process p = new System.Diagnostics.Process();
                        p.StartInfo.FileName = strFilePath.Trim();
                        p.Start();
                    }
                }
                else
                {
                    // App.bContinue false means the dialog returned without a choice, or the flag
                    // was not set earlier, so nothing is printed or opened.
                    RPCFTLog.WriteLogFile("User closed printerDailog without selecting any option");
                }
            }
            catch (Exception ex)
            {
                // If Process.Start here also fails, that exception leaves PrintImage uncaught.
                RPCFTLog.WriteLogFile("Exception in PrintImage: " + ex.ToString());

                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = strFilePath.Trim();
                p.Start();
            }
        }

        /// <summary>
        /// Copies the Printer Preference section of RPCSettings.ini into the fields the XPS print
        /// ticket is built from. Booleans are true only for exactly "true", "TRUE" or "True", so
        /// values such as "1" or "yes" become false, and integers fall back to 0 when they do not
        /// parse.
        /// </summary>
        public void Read_from_INI()
        {
            IniFile file = new IniFile("RPCSettings.ini");
            RPCFTLog.WriteLogFile("Inside read ini func()");

            App.DefaultPrinter = file.Read("Default_Printer_Name", "Printer Preference");

            string value = file.Read("Landscape", "Printer Preference");
            // Example: "True" sets Landscape to true, while "tRue", "1" or a missing key set it to
            // false.
            if (value == "true" || value == "TRUE" || value == "True")
            {
                Landscape = true;
            }
            else
            {
                Landscape = false;
            }
            // Enum.TryParse is case-sensitive here and writes the enum's default value into
            // Orientation when the text does not parse, including when the key is empty.
            Enum.TryParse(file.Read("Orientation", "Printer Preference"), out Orientation);

            string Isc = file.Read("Color", "Printer Preference");
            if (Isc == "true" || Isc == "TRUE" || Isc == "True")
            {
                color = true;
            }
            else
            {
                color = false;
            }

            string Isc_Collate = file.Read("Collate", "Printer Preference");
            if (Isc_Collate == "true" || Isc_Collate == "TRUE" || Isc_Collate == "True")
            {
                isCollate = true;
            }
            else
            {
                isCollate = false;
            }
            // The name is stored raw and matched later against the fixed list of paper names in
            // PrintImage.
            paper_size_name = file.Read("Paper Size Name", "Printer Preference");

            string Isd = file.Read("Duplex", "Printer Preference");
            if (Isd == "true" || Isd == "TRUE" || Isd == "True")
            {
                duplex = true;
            }
            else
            {
                duplex = false;
            }

            // Example: "2" gives paper_count 2, while "two" or an empty value gives 0, because
            // TryParse sets its out value to 0 on failure.
            Int32.TryParse(file.Read("Paper Count", "Printer Preference"), out paper_count);
            Int32.TryParse(file.Read("Pages Per Sheet", "Printer Preference"), out pages_PerSheet);
            
            RPCFTLog.WriteLogFile("All values read from ini");
        }

        /// <summary>
        /// Resets the static page counter so that a print run driven by PrintPageHandler starts
        /// again at the first page.
        /// </summary>
        private static void BeginPrintHandler(object sender, PrintEventArgs e)
        {
            currentPage = 0;
        }

        /// <summary>
        /// Prints the XPS document at temppath one page per PrintPage event, rendering each page to
        /// a bitmap and stretching it over the paper. It relies on currentPage having been reset by
        /// BeginPrintHandler, and when currentPage is already past the last page it draws nothing
        /// and HasMorePages stays false.
        /// </summary>
        private void PrintPageHandler(object sender, PrintPageEventArgs e)
        {
            //create xps doc and get visual manager
            XpsDocument doc = new XpsDocument(temppath, FileAccess.Read);
            // The document is reopened on every event, so each page is read from whatever file
            // temppath points to at that moment.
            var fixedDocSeq = doc.GetFixedDocumentSequence();
            if (currentPage < fixedDocSeq.DocumentPaginator.PageCount)
            {
                //get an element to print
                var page = fixedDocSeq.DocumentPaginator.GetPage(currentPage);
                //render it to bitmap
                System.Windows.Media.Imaging.RenderTargetBitmap bmp = new System.Windows.Media.Imaging.RenderTargetBitmap((int)page.Size.Width, (int)page.Size.Height, 96, 96, System.Windows.Media.PixelFormats.Default);
                // The page's size is cast to int at 96 DPI, so one device-independent unit becomes
                // one pixel; a Letter page of 816 by 1056 units becomes an 816 by 1056 pixel
                // bitmap.
                bmp.Render(page.Visual);

                //draw the bitmap to the print graphics  
                using (System.Drawing.Bitmap image = BitmapFromSource(bmp))
                {
                    using (Graphics g = e.Graphics)
                    {
                        // Drawing into PageBounds stretches the bitmap to the full sheet, margins
                        // included, whatever the bitmap's own size.
                        g.DrawImage(image, e.PageBounds);
                    }
                }


                // The counter advances only after the page has been drawn, so the next event
                // prints the following page.
                currentPage++;
                // Example: for a 3-page document the events leave currentPage at 1, 2 and 3,
                // giving HasMorePages true, true and then false.
                e.HasMorePages = currentPage < fixedDocSeq.DocumentPaginator.PageCount;

            }
        }
        /// <summary>
        /// Converts a WPF bitmap into a GDI+ bitmap by encoding it as BMP into memory and decoding
        /// that stream.
        /// </summary>
        private static System.Drawing.Bitmap BitmapFromSource(System.Windows.Media.Imaging.BitmapSource bitmapsource)
        {
            System.Drawing.Bitmap bitmap;
            using (System.IO.MemoryStream outStream = new System.IO.MemoryStream())
            {
                System.Windows.Media.Imaging.BitmapEncoder enc = new System.Windows.Media.Imaging.BmpBitmapEncoder();
                enc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapsource));
                enc.Save(outStream);
                // A GDI+ Bitmap created from a stream needs that stream for its whole lifetime, so
                // it is only used to make the copy below.
                using (System.Drawing.Bitmap streamBitmap = new System.Drawing.Bitmap(outStream))
                {
                    // The copy is independent of the memory stream, so the stream and the
                    // temporary bitmap can be disposed while the returned bitmap stays valid; the
                    // caller owns and must dispose it.
                    bitmap = new System.Drawing.Bitmap(streamBitmap);
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Prints one TIFF frame per PrintPage event, using the objPrintImage and intPage fields
        /// that PrintImage set before calling Print(). Example: for a 3-frame TIFF the calls select
        /// frames 0, 1 and 2, and after the third intPage is 3, which is not below 3, so printing
        /// stops.
        /// </summary>
        private void objPrintDoc_PrintPage(Object sender, PrintPageEventArgs ev)
        {
            objPrintImage.SelectActiveFrame(FrameDimension.Page, intPage);
            intPage++;

            // The frame is drawn at the page origin at its own size, without the stretching to the
            // page that PrintPageHandler does.
            ev.Graphics.DrawImage(objPrintImage, 0, 0);

            if (intPage < objPrintImage.GetFrameCount(FrameDimension.Page))
            {
                ev.HasMorePages = true;
            }
            else
            {
                ev.HasMorePages = false;
                RPCFTLog.WriteLogFile("[Rpc-Printing] Tiff Image last page executed.");

            }
        }

        /// <summary>
        /// Validates the source (right) and destination (left) paths, then queues the selected host
        /// items as one "h2v" transfer message. A path is rejected when it is empty, "\" or
        /// "Computer" after trailing backslashes are trimmed, and each rejection only shows a
        /// message box.
        /// </summary>
        private void HostToViewer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (RPCConstants.RightSourcePath != "" && RPCConstants.RightSourcePath.TrimEnd('\\') != "Computer" && RPCConstants.RightSourcePath != "\\")
                {
                    // TransferIndex advances on every click with a valid source, even if the
                    // request is rejected below. Example: from 4 it becomes 5, and the message
                    // carries 5 in multiple-transfer mode but 0 otherwise.
                    TransferIndex++;
                    RPCFTLog.WriteLogFile("HostToViewer_Click : " + TransferIndex);
                    int iTransferIndex = 0;
                    if (App.bSupportMultipleFT)
                    {
                        iTransferIndex = TransferIndex;
                    }

                    if (RPCConstants.LeftSourcePath != "\\" && RPCConstants.LeftSourcePath.TrimEnd('\\') != "Computer" && RPCConstants.LeftSourcePath != "")
                    {
                        // The write-permission check on the destination is only done in
                        // single-transfer mode and uses LongFilePathHandler, not
                        // IsDirectoryWritable.
                        if (!App.bSupportMultipleFT)
                        {
                            string serror = String.Empty;
                            if (!LongFilePathHandler.IsPathWritable(RPCConstants.LeftSourcePath.TrimEnd('\\') + "\\", out serror))
                            {
                                UpdateProgress(Properties.strings.Error_Anerroroccurredwhiletransferringfilesasthedestinationdoesnothavewritepermission + " : " + RPCConstants.LeftSourcePath, 0);
                                return;
                            }
                        }

                        if (RightFolderListing.SelectedItems.Count != 0)
                        {
                            List<FolderItem> selectedItems = new List<FolderItem>();

                            // After a single-item drag, the dragged row at m_iRightListIndex is
                            // sent instead of the selection. The "as" cast adds null for a row
                            // that is not a FolderItem, and an index error is only logged, leaving
                            // the list empty while the message is still queued.
                            if (m_bIsDragSingle && m_iRightListIndex >= 0 && RightFolderListing.SelectedItems.Count == 1)
                            {
                                try
                                {
                                    FolderItem sourceItem = RightFolderListing.Items[m_iRightListIndex] as FolderItem;
                                    selectedItems.Add(sourceItem);
                                }
                                catch (Exception ex)
                                {
                                    RPCFTLog.WriteLogFile("Exception : HostToViewer_Click : " + ex);
                                }
                            }
                            else
                                selectedItems = RightFolderListing.SelectedItems.Cast<FolderItem>().ToList();
                            // The drag state is cleared so the next click falls back to the normal
                            // selection.
                            m_bIsDragSingle = false;
                            m_iRightListIndex = -1;

                            MultipleSelectedJson msCommand = new MultipleSelectedJson();
                            msCommand.TransferType = "h2v";
                            msCommand.tansferindex = iTransferIndex;
                            msCommand.SelectedInputList = selectedItems;
                            msCommand.LeftPath = RPCConstants.LeftSourcePath;
                            msCommand.RightPath = RPCConstants.RightSourcePath;
                            // A null sender marks the request as coming from drag and drop; a
                            // button click always passes its control.
                            if (sender == null)
                                msCommand.DragnDrop = true;

                            // The message is only queued here; ReadTransferMessages dequeues it
                            // and chooses a channel.
                            MultipleTransferQue.GetInstance.EnqueMessage(msCommand);
                            if (App.bSupportMultipleFT)
                            {
                                // Job counts and the multi-transfer display are only maintained
                                // when multiple transfers are supported.
                                AddtoTotalNumberOfJobs(iTransferIndex);
                                UpdateMultipleTransferJobs();
                            }
                            RPCFTLog.WriteLogFile("HostToViewer_Click EnqueMessage : " + iTransferIndex);
                        }
                        else
                        {
                            // With nothing selected, the hint is shown in ReconnectionMessage and
                            // backupTimer is started with a 3-second interval, with
                            // backupTimer_Tick as its tick handler.
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                            {
                                ReconnectionMessage.Text = Properties.strings.Message_Selectfiles_folderstotransfer;
                                if (backupTimer != null)
                                {
                                    backupTimer.Interval = TimeSpan.FromMilliseconds(3000);
                                    backupTimer.IsEnabled = true;
                                    backupTimer.Tick += backupTimer_Tick;
                                }
                            }));
                        }
                    }
                    else
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                        {
                            CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_Selectvaliddestinationpath, 1);
                        }));
                    }
                }
                else
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                    {
                        CommonUtilityFunctions.ShowSmallMsgBox(this,Properties.strings.Message_Selectvalidsourcepaths, 1);
                    }));
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ HostToViewer_Click : " + ex.ToString());
            }
        }

        /// <summary>
        /// Tests write access by creating a randomly named file with DeleteOnClose, so the probe
        /// file is removed when the stream is disposed. On failure serror is set to "longpath",
        /// "accessdeneid" or "unknown"; on success it is left unchanged.
        /// </summary>
        public bool IsDirectoryWritable(string dirPath, ref string serror)
        {
            try
            {
                // Forward slashes become backslashes and trailing backslashes are trimmed before
                // one is added back; example: "C:/Data/" becomes "C:\Data\" plus a random name.
                string finalfilepath = dirPath.Replace("/", "\\").TrimEnd('\\') + "\\" + Path.GetRandomFileName();
                // Paths over the 248-character limit are rejected before touching the disk.
                if (CommonEnum.GetInstance.IsFilePathMoreThan248(finalfilepath))
                {
                    serror = "longpath";
                    return false;
                }

                // A buffer size of 1 is enough because nothing is written; creating the file is
                // the whole test.
                using (FileStream fs = File.Create(finalfilepath, 1, FileOptions.DeleteOnClose))
                {
                    RPCFTLog.WriteLogFile("Dir: " + dirPath + " is writable");
                }
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                RPCFTLog.WriteLogFile("Dir: " + dirPath + " doesn't have write permissions");
                serror = "accessdeneid";
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Dir: " + dirPath + " unknown exception : " + ex.ToString());
                serror = "unknown";
            }
            return false;
        }

        /// <summary>
        /// Never returns, so it has to run on its own thread. Each pass waits for one semaphore
        /// signal, dequeues at most one message and, if a channel is free, starts the transfer: on
        /// channel 0 directly on this thread, on any other channel on a new STA thread.
        /// </summary>
        private void ReadTransferMessages()
        {
            RPCFTLog.WriteLogFile("ReadTransferMessages Started");
            while (true)
            {
                try
                {
                    try
                    {
                        // If WaitOne throws, the loop sleeps 1.5 seconds and still checks the
                        // queue in this pass.
                        MultipleTransferQue.GetInstance.multipletransfermsgssemaphore.WaitOne();
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("E @ ReadTransferMessages WaitOne : " + ex.ToString());
                        System.Threading.Thread.Sleep(1500);
                    }

                    // These defaults, connections 0 and 1, are the pair used for channel 0; other
                    // channels replace them below.
                    int channelnumber = 0;
                    int con1 = 0;
                    int con2 = 1;

                    if (MultipleTransferQue.GetInstance.IsQueContainsMsgs())
                    {
                        RPCFTLog.WriteLogFile("IsQueContainsMsgs : true");
                        MultipleSelectedJson sTransferMsg = MultipleTransferQue.GetInstance.DequeMessage();
                        if (sTransferMsg != null)
                        {
                            int itansferindex = sTransferMsg.tansferindex;
                            RPCFTLog.WriteLogFile("itansferindex : " + itansferindex);
                            // IsAnyChannelFree reports the free channel through channelnumber,
                            // which all the code below depends on.
                            if (IsAnyChannelFree(ref channelnumber))
                            {
                                RPCFTLog.WriteLogFile("IsAnyChannelFree true itansferindex : " + itansferindex + ", channelnumber : " + channelnumber);

                                // Only a transfer on channel 0 disables hit testing on both panes,
                                // their refresh buttons and both listings; this loop does not turn
                                // it back on.
                                this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(delegate
                                {
                                    if (channelnumber == 0)
                                    {
                                        LeftTopPanel.IsHitTestVisible = false;
                                        RightTopPanel.IsHitTestVisible = false;
                                        LocalRefresh.IsHitTestVisible = false;
                                        RemoteRefresh.IsHitTestVisible = false;
                                        RightFolderListing.IsHitTestVisible = false;
                                        LeftFolderListing.IsHitTestVisible = false;
                                    }
                                }));


                                bool bUDPtransfer = false;

                                // Example: channel 2 uses connections 2 and 3 and is flagged as a
                                // UDP transfer.
                                if (channelnumber != 0)
                                {
                                    con1 = channelnumber;
                                    con2 = channelnumber + 1;
                                    bUDPtransfer = true;

                                    PopulateNewProgressBarViewModel(channelnumber, sTransferMsg, itansferindex, true);

                                    // channelnumber, con1, con2 and the message are declared
                                    // inside the loop body, so each new thread captures its own
                                    // copies and later passes cannot change them.
                                    Thread newthreadParaSetup = new Thread(() =>
                                    {
                                        CheckForSocketConnectionAndStartTransfer(channelnumber,con1, con2, sTransferMsg, itansferindex, bUDPtransfer);
                                    });
                                    newthreadParaSetup.SetApartmentState(ApartmentState.STA);
                                    newthreadParaSetup.Start();
                                }
                                else
                                {
                                    // Channel 0 does not go through CheckForSocketConnection and
                                    // runs on this loop's own thread.
                                    StartV2HOrH2VTransfer(channelnumber, con1, con2, sTransferMsg, itansferindex, bUDPtransfer);
                                }
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("IsAnyChannelFree false : " + itansferindex);

                                // With no free channel the message is not queued again here; only
                                // a progress entry is created, with false where a started transfer
                                // passes true.
                                PopulateNewProgressBarViewModel(channelnumber, sTransferMsg, itansferindex, false);
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("ReadTransferMessages sTransferMsg is NULL");
                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("IsQueContainsMsgs : false");
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("E @ ReadTransferMessages : " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Never returns, so it has to run on its own thread. It drains the wait queue one message
        /// per semaphore signal and restarts a waiting transfer only when a channel other than 0 is
        /// free, reusing that transfer's existing progress entry.
        /// </summary>
        private void ReadTransferWaitMessages()
        {
            RPCFTLog.WriteLogFile("ReadTransferWaitMessages Started");
            while (true)
            {
                try
                {
                    try
                    {
                        // As in ReadTransferMessages, a failed WaitOne leads to a 1.5-second pause
                        // followed by a queue check.
                        MultipleTransferQue.GetInstance.multipletransfermsgswaitsemaphore.WaitOne();
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("E @ ReadTransferWaitMessages WaitOne : " + ex.ToString());
                        System.Threading.Thread.Sleep(1500);
                    }
                    int channelnumber = 0;
                    int con1 = 0;
                    int con2 = 1;

                    if (MultipleTransferQue.GetInstance.IsWaitQueContainsMsgs())
                    {
                        RPCFTLog.WriteLogFile("IsWaitQueContainsMsgs : true");
                        MultipleSelectedJson sTransferMsg = MultipleTransferQue.GetInstance.DequeWaitMessage();
                        if (sTransferMsg != null)
                        {
                            int itansferindex = sTransferMsg.tansferindex;
                            RPCFTLog.WriteLogFile("itansferindex : " + itansferindex);
                            if (IsAnyChannelFree(ref channelnumber))
                            {
                                RPCFTLog.WriteLogFile("ReadTransferWaitMessages IsAnyChannelFree true itansferindex : " + itansferindex + ", channelnumber : " + channelnumber);
                                // Example: a free channel 3 gives connections 3 and 4.
                                if (channelnumber != 0)
                                {
                                    con1 = channelnumber;
                                    con2 = channelnumber + 1;

                                    // The progress entry is found by TransferIndex; FirstOrDefault
                                    // returns the first match or null when the transfer has no
                                    // entry.
                                    ProgressBarViewModel SelectedProgressBarViewModel = MultipleFTList.Where(x => x.TransferIndex == itansferindex).FirstOrDefault();
                                    if (SelectedProgressBarViewModel != null)
                                    {
                                        SelectedProgressBarViewModel.IsTransferGoingOn = true;
                                        SelectedProgressBarViewModel.ProgressBarCancelToolTip = "Cancel";
                                        SelectedProgressBarViewModel.ChannelNumber = channelnumber;
                                        RPCFTLog.WriteLogFile("ReadTransferWaitMessages SelectedProgressBarViewModel path : " + SelectedProgressBarViewModel.ProgressBarDisplayFilePath);

                                        // The transfer runs on this loop's thread and is always
                                        // flagged as UDP; no CheckForSocketConnection call is made
                                        // here.
                                        StartV2HOrH2VTransfer(channelnumber, con1, con2, sTransferMsg, itansferindex, true);
                                    }
                                    else
                                    {
                                        // Without a matching progress entry the transfer is not
                                        // started, and UpdateMultipleTransferChannel is passed the
                                        // channel that was found free.
                                        UpdateMultipleTransferChannel(channelnumber);
                                        RPCFTLog.WriteLogFile("ReadTransferWaitMessages SelectedProgressBarViewModel is null");
                                    }
                                }
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("ReadTransferWaitMessages IsAnyChannelFree false : " + itansferindex);
                            }

                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("ReadTransferWaitMessages sTransferMsg is NULL");
                        }
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("IsWaitQueContainsMsgs : false");
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("E @ ReadTransferWaitMessages : " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Entry point for the per-channel thread: connect, then transfer. Exceptions are caught
        /// and logged, because an exception left unhandled on a thread would end the process.
        /// </summary>
        public void CheckForSocketConnectionAndStartTransfer(int channelnumber, int con1, int con2, MultipleSelectedJson sTransferMsg, int itansferindex, bool bUDPtransfer)
        {
            try
            {
                CheckForSocketConnection(channelnumber);
                StartV2HOrH2VTransfer(channelnumber, con1, con2, sTransferMsg, itansferindex, bUDPtransfer);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ CheckForSocketConnectionAndStartTransfer : " + ex.ToString());
            }
        }

        /// <summary>
        /// Makes sure the channel has a ViewerMainClass in ViewerMainClassDic and, when it has no
        /// usable connection yet, sends the channel header over the shared socket and starts the
        /// connection. Returns true when a connection already existed or was started, and false
        /// after a send or start failure, which also starts a reconnection.
        /// </summary>
        public bool CheckForSocketConnection(int channelnumber, bool breconnection = false)
        {
            bool bStartCon = false;

            int port = 0;
            // A new channel always needs a connection; an existing one needs it again only when
            // its socket is missing.
            if (!ViewerMainClassDic.ContainsKey(channelnumber))
            {
                ViewerMainClassDic[channelnumber] = new ViewerMainClass(this, channelnumber);
                bStartCon = true;
                RPCFTLog.WriteLogFile(channelnumber + " -> CheckForSocketConnection - new obj");
            }
            else
            {
                // For connection types 2, 4 and 6 a reconnect is needed only when there is no web
                // socket client and UDP has not succeeded; for all other types a null LanSocket is
                // enough.
                if (App.connType == 2 || App.connType == 4 || App.connType == 6)
                {
                    if (ViewerMainClassDic[channelnumber].webSockClient == null && !ViewerMainClassDic[channelnumber].IsUDPConnSuccess)
                    {
                        bStartCon = true;
                        RPCFTLog.WriteLogFile(channelnumber + " -> CheckForSocketConnection old obj tcp");
                    }
                }
                else
                {
                    if (ViewerMainClassDic[channelnumber].LanSocket == null)
                    {
                        bStartCon = true;
                        RPCFTLog.WriteLogFile(channelnumber + " -> CheckForSocketConnection old obj lan");
                    }
                }
            }

            RPCFTLog.WriteLogFile(channelnumber + " -> bStartCon : " + bStartCon);

            if (bStartCon)
            {
                // A non-empty BestViewerAndHostProxy overrides App.proxy, and the same proxy is
                // both sent below and passed to StartConnection.
                string vproxy = App.proxy;
                if (!string.IsNullOrEmpty(App.BestViewerAndHostProxy))
                {
                    vproxy = App.BestViewerAndHostProxy;
                }

                try
                {
                    // The lock keeps the header bytes of different channels, and the dynamic
                    // client's port reply, from interleaving on the one shared SocketCommunication
                    // connection.
                    lock (_lockSend75Object)
                    {
                        // The header is a single byte of 75 followed by the channel number as 4
                        // bytes in machine byte order; on little-endian machines channel 2 is sent
                        // as 02 00 00 00.
                        byte[] sendTo75 = new byte[1];
                        sendTo75[0] = 75;
                        SocketCommunication.GetInstance.Send(sendTo75, 1);
                        byte[] ibuff = BitConverter.GetBytes(channelnumber);
                        SocketCommunication.GetInstance.Send(ibuff, 4);
                        // For connection types 1 and 3 the port is negotiated: a server or dynamic
                        // server picks a free port and sends it, and a dynamic client reads 4
                        // bytes from the other side. If neither version check passes, port stays
                        // 0.
                        if (App.connType == 1 || App.connType == 3)
                        {
                            if (VersionCheckForDynamicClientServerSupport())
                            {
                                if (lanConnectionType == LanConnectionType.server || lanConnectionType == LanConnectionType.dynamicserver)
                                {
                                    port = GetOpenPort();
                                    RPCFTLog.WriteLogFile(channelnumber + " -> FreePort : " + port);
                                    byte[] sPortNumber = BitConverter.GetBytes(port);
                                    SocketCommunication.GetInstance.Send(sPortNumber, 4);
                                }
                                else if (lanConnectionType == LanConnectionType.dynamicclient)
                                {
                                    byte[] recPortNumber = new byte[4];
                                    SocketCommunication.GetInstance.Receive(ref recPortNumber, 4);
                                    port = BitConverter.ToInt32(recPortNumber, 0);
                                    RPCFTLog.WriteLogFile(channelnumber + " -> Get FreePort : " + port);
                                }
                            }
                            else if (VersionCheckForPortNumberMultipleLanConnection())
                            {
                                port = GetOpenPort();
                                RPCFTLog.WriteLogFile(channelnumber + " -> FreePort : " + port);
                                byte[] sPortNumber = BitConverter.GetBytes(port);
                                SocketCommunication.GetInstance.Send(sPortNumber, 4);
                            }
                        }
                        else if (App.connType == 2 || App.connType == 4)
                        {
                            // With best-proxy support, types 2 and 4 send the proxy as a 4-byte
                            // length followed by its UTF-8 bytes; example: "ab" is sent as 02 00
                            // 00 00 61 62. Type 6 sends only the header.
                            if (VersionCheckForDynamicBestProxySupport())
                            {
                                byte[] sVproxyLengthArr = Encoding.UTF8.GetBytes(vproxy);
                                int iProxyLength = sVproxyLengthArr.Length;
                                byte[] sVproxyLength = BitConverter.GetBytes(iProxyLength);
                                SocketCommunication.GetInstance.Send(sVproxyLength, 4);
                                SocketCommunication.GetInstance.Send(sVproxyLengthArr, iProxyLength);
                                RPCFTLog.WriteLogFile(channelnumber + " -> vproxy : " + vproxy);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A send failure starts a reconnection and returns before StartConnection; the
                    // dictionary entry created above stays in place.
                    InitiateReconnection("CheckForSocketConnection send 75 protocol", 0, ex.ToString());
                    return false;
                }
                if (breconnection)
                {
                    // On reconnection there is a 3-second pause before StartConnection.
                    System.Threading.Thread.Sleep(3000);
                }
                // StartConnection receives the negotiated port, which is 0 when no port was
                // exchanged, and the chosen proxy.
                bool bstart = ViewerMainClassDic[channelnumber].StartConnection(port, vproxy);
                if (bstart)
                {
                    // Only a successful reconnection on types 2, 4 or 6, with UDP support and
                    // without a long-range connection, marks the object as a reconnection and
                    // starts sending its UDP local pair information.
                    if ((App.connType == 2 || App.connType == 4 || App.connType == 6) && (breconnection && VersionCheckForUdpSupport() && !bLongRangeConnection))
                    {
                        ViewerMainClassDic[channelnumber].bIsReconnection = true;
                        ViewerMainClassDic[channelnumber].StartSendUDPLocalPairInfoThread();
                    }
                }
                else
                {
                    // A failed start triggers a reconnection for types 1, 3, 2 and 4, while type 6
                    // only returns false.
                    if (App.connType == 1 || App.connType == 3)
                    {
                        InitiateReconnection("CheckForSocketConnection send 75 protocol lan", 0, "");
                    }
                    else if (App.connType == 2 || App.connType == 4)
                    {
                        InitiateReconnection("CheckForSocketConnection send 75 protocol tcp", 0, "");
                    }
                    return false;
                }
            }
            // Reached both when no new connection was needed and when StartConnection succeeded.
            return true;
        }
    }
}
