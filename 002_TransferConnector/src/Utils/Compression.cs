/*
 * Gzip-compresses and decompresses byte arrays as two pairs. Compress adds a fixed four-byte
 * trailer after the gzip data. Decompress inflates input only when it begins with the gzip magic
 * bytes and ends with that trailer; any other input comes back unchanged. The attachment pair uses
 * plain gzip with no trailer, so its output must go through DecompressAttachment rather than
 * Decompress.
 */
using System.IO;
using System.IO.Compression;

namespace TransferConnector.Utils
{
    public class Compression
    {
        /// <summary>
        /// A count of 0 compresses the whole array; any other value compresses only the first count
        /// bytes.
        /// </summary>
        public static byte[] Compress(byte[] inputBytes, int count = 0)
        {
            using (var outputStream = new MemoryStream())
            {
                // leaveOpen is true, so disposing the gzip stream writes its footer but keeps
                // outputStream open for the trailer bytes.
                using (var compressionStream = new GZipStream(outputStream, CompressionMode.Compress, true))
                    compressionStream.Write(inputBytes, 0, count == 0 ? inputBytes.Length : count);

                outputStream.WriteByte(0xfb);
                outputStream.WriteByte(0x01);
                outputStream.WriteByte(0x02);
                outputStream.WriteByte(0x03);

                outputStream.Flush();

                return outputStream.ToArray();
            }
        }

        public static byte[] CompressAttachment(byte[] inputBytes)
        {
            using (var outputStream = new MemoryStream())
            {
                using (var compressionStream = new GZipStream(outputStream, CompressionMode.Compress, true))
                    compressionStream.Write(inputBytes, 0, inputBytes.Length);

                return outputStream.ToArray();
            }
        }

        public static byte[] Decompress(byte[] inputData)
        {
            // At least six bytes are required: two for the gzip header 0x1f 0x8b and four for the
            // trailer.
            if ((inputData.Length >= 6) && (inputData[inputData.Length - 4] == 0xfb) &&
                (inputData[inputData.Length - 3] == 0x01) && (inputData[inputData.Length - 2] == 0x02) &&
                (inputData[inputData.Length - 1] == 0x03) && (inputData[0] == 0x1f) && (inputData[1] == 0x8b))
            {
                // The trailer is cut off so that only gzip data reaches the decompressor.
                using (var inputStream = new MemoryStream(inputData, 0, inputData.Length - 4))
                using (var outputStream = new MemoryStream())
                {
                    using (var decompressionStream = new GZipStream(inputStream, CompressionMode.Decompress))
                        decompressionStream.CopyTo(outputStream);

                    return outputStream.ToArray();
                }
            }
            else
            {
                return inputData;
            }
        }

        public static byte[] DecompressAttachment(byte[] compressedBytes)
        {
            using (var inputStream = new MemoryStream(compressedBytes))
            using (var decompressionStream = new GZipStream(inputStream, CompressionMode.Decompress))
            using (var outputStream = new MemoryStream())
            {
                decompressionStream.CopyTo(outputStream);
                return outputStream.ToArray();
            }
        }
    }
}
