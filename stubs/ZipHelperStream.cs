// 替身：SharpZipLib 包中的 ZipHelperStream 是 internal 的，这里只写 NTTaggedData 调用的成员.
using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
    /// <summary>
    /// 在一个流上按小端字节序读写整数.
    /// </summary>
    public class ZipHelperStream : Stream
    {
        private Stream stream;

        public ZipHelperStream(Stream stream)
        {
            this.stream = stream;
            // The stub owns the wrapped stream by default, so disposing it also disposes that
            // stream; SharpZipLib's ZipHelperStream built from a Stream starts with IsStreamOwner
            // false.
            IsStreamOwner = true;
        }

        /// <summary>
        /// 关闭时是否同时关闭底层流.
        /// </summary>
        public bool IsStreamOwner { get; set; }

        public int ReadLEShort()
        {
            return ReadByteOrThrow() | (ReadByteOrThrow() << 8);
        }

        public int ReadLEInt()
        {
            return ReadLEShort() | (ReadLEShort() << 16);
        }

        public long ReadLELong()
        {
            return (uint)ReadLEInt() | ((long)ReadLEInt() << 32);
        }

        public void WriteLEShort(int value)
        {
            stream.WriteByte((byte)value);
            stream.WriteByte((byte)(value >> 8));
        }

        public void WriteLEInt(int value)
        {
            WriteLEShort(value);
            WriteLEShort(value >> 16);
        }

        public void WriteLELong(long value)
        {
            WriteLEInt((int)value);
            WriteLEInt((int)(value >> 32));
        }

        private int ReadByteOrThrow()
        {
            int value = stream.ReadByte();
            if (value < 0)
            {
                throw new EndOfStreamException();
            }
            return value;
        }

        public override bool CanRead { get { return stream.CanRead; } }
        public override bool CanSeek { get { return stream.CanSeek; } }
        public override bool CanWrite { get { return stream.CanWrite; } }
        public override long Length { get { return stream.Length; } }
        public override long Position { get { return stream.Position; } set { stream.Position = value; } }
        public override void Flush() { stream.Flush(); }
        public override int Read(byte[] buffer, int offset, int count) { return stream.Read(buffer, offset, count); }
        public override long Seek(long offset, SeekOrigin origin) { return stream.Seek(offset, origin); }
        public override void SetLength(long value) { stream.SetLength(value); }
        public override void Write(byte[] buffer, int offset, int count) { stream.Write(buffer, offset, count); }

        protected override void Dispose(bool disposing)
        {
            if (disposing && IsStreamOwner)
            {
                stream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
