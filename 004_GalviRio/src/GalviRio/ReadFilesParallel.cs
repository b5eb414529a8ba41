/*
 * Returns the tail of a text log, starting at a line boundary, as a UTF-8 string. The disposable
 * part only records that disposal happened and frees nothing. ReadLogFile opens the file with
 * ReadWrite sharing so it can read a log another process still has open for writing. It returns an
 * empty string when the file is missing or any step throws.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace GalviRio
{
    public class ReadFilesParallel : IDisposable
    {

        #region IDisposable Support
        private bool disposedValue; // To detect redundant calls

        /// <summary>
        /// Only sets the flag; there is no managed or unmanaged resource to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposedValue)
            {
                return;
            }

            disposedValue = true;
        }

        ~ReadFilesParallel()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        public string ReadLogFile(string logpath, int readLenInKB = 30)
        {
            string LogMsg = string.Empty;
            try
            {
                if (File.Exists(logpath))
                {
                    FileStream fstream = new FileStream(logpath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                    if (fstream != null)
                    {
                        long fsize = fstream.Length;
                        long seekpos = 0;

                        // With the default 30 KB, only files longer than 30720 bytes are trimmed:
                        // a 100000-byte file starts the scan at byte 69280, while a 30000-byte
                        // file is read whole from byte 0.
                        if (fsize - (readLenInKB * 1024L) > 0)
                        {
                            seekpos = (int)(fsize - (readLenInKB * 1024L));

                            // Scans backward to the nearest CR or LF so the text starts at a line
                            // instead of mid-line, and the final forward seek steps past that
                            // break character. If no break exists before the start of the file,
                            // the backward seek runs off the start, throws, and the method returns
                            // an empty string.
                            fstream.Seek((int)-(readLenInKB * 1024), SeekOrigin.End);
                            char ch = Convert.ToChar(fstream.ReadByte());
                            while ((ch != '\n') && (ch != '\r'))
                            {
                                fstream.Seek(-1, SeekOrigin.Current);
                                ch = Convert.ToChar(fstream.ReadByte());
                                fstream.Seek(-1, SeekOrigin.Current);
                            }
                            seekpos = fstream.Seek(1, SeekOrigin.Current);
                        }

                        // The buffer covers exactly the bytes from the chosen start to the end,
                        // and a single Read call fills it.
                        byte[] logbytes = new byte[fsize - seekpos];

                        if (logbytes != null)
                        {
                            fstream.Read(logbytes, 0, (int)(fsize - seekpos));
                            // Starting just after a CR or LF, both single-byte in UTF-8, means the
                            // decoded text never begins inside a multi-byte character.
                            LogMsg = Encoding.UTF8.GetString(logbytes);
                        }

                        fstream.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ ReadLogFile " + logpath + " Returning Empty Log Data [" + ex.ToString() + "]");
            }
            return LogMsg;
        }
    }
}
