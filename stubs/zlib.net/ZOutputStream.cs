// Stand-in for zlib.net's ZOutputStream: a write-side zlib stream that compresses (with a level) or inflates (without one) into the wrapped stream.
using System.IO;
using Ionic.Zlib;

namespace zlib
{
    public static class zlibConst
    {
        public const int Z_DEFAULT_COMPRESSION = -1;
    }

    public class ZOutputStream : Stream
    {
        private readonly ZlibStream inner;

        public ZOutputStream(Stream output)
        {
            inner = new ZlibStream(output, CompressionMode.Decompress, true);
        }

        public ZOutputStream(Stream output, int level)
        {
            CompressionLevel zlevel = level < 0 ? CompressionLevel.Default : (CompressionLevel)level;
            inner = new ZlibStream(output, CompressionMode.Compress, zlevel, true);
        }

        private bool finished;

        public void finish()
        {
            if (finished)
                return;
            finished = true;
            inner.Close();
        }

        public override void Write(byte[] buffer, int offset, int count) => inner.Write(buffer, offset, count);
        public override void Flush() => inner.Flush();
        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new System.NotSupportedException();
        public override long Position { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }
        public override int Read(byte[] buffer, int offset, int count) => throw new System.NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new System.NotSupportedException();
        public override void SetLength(long value) => throw new System.NotSupportedException();

        /// <summary>
        /// Disposing only finishes the zlib stream. Both constructors pass leaveOpen true, so the
        /// wrapped stream stays open. zlib.net's ZOutputStream closes the wrapped stream when it is
        /// closed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                finish();
            base.Dispose(disposing);
        }
    }
}
