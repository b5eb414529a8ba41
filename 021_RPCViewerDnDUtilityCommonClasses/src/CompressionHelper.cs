/*
 * Compresses and restores byte arrays with zlib, building fresh in-memory streams on each call so
 * no state is kept between calls; UncompressData takes what CompressData returns.
 */
using System.IO;

namespace RPCViewerDnDUtility.CommonClasses
{
    public class CompressionHelper
    {
        public byte[] CompressData(byte[] inData)
        {
            using (var outMemoryStream = new MemoryStream())
            using (var outZStream = new zlib.ZOutputStream(outMemoryStream, zlib.zlibConst.Z_DEFAULT_COMPRESSION))
            {
                outZStream.Write(inData, 0, inData.Length);
                // finish pushes the last buffered compressed bytes into the memory stream, so
                // reading the array before it would give truncated output.
                outZStream.finish();
                return outMemoryStream.ToArray();
            }
        }

        public byte[] UncompressData(byte[] inData)
        {
            if (inData == null)
            {
                RPCViewerDnDLog.WriteLogFile("UncompressData: inData is null");
                return null;
            }

            using (var outMemoryStream = new MemoryStream())
            using (var outZStream = new zlib.ZOutputStream(outMemoryStream))
            using (Stream inMemoryStream = new MemoryStream(inData))
            {
                var bytes = new byte[1024 * 1024];
                int count;
                while ((count = inMemoryStream.Read(bytes, 0, bytes.Length)) > 0)
                {
                    outZStream.Write(bytes, 0, count);
                }
                outZStream.finish();
                return outMemoryStream.ToArray();
            }
        }
    }
}
