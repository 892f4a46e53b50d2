/*
 * Reads strings and Int32 values in BinaryWriter's layout from a byte buffer, starting at offset.
 * Strings are UTF-8 with a length prefix, and each read continues where the previous one stopped.
 */
using System.IO;
using System.Text;

namespace ExcelPlus
{
    /// <summary>
    /// 从消息缓冲区读取 BinaryWriter 格式的数据.
    /// </summary>
    internal class BitReader
    {
        private BinaryReader reader;

        public BitReader(byte[] buffer, int offset)
        {
            reader = new BinaryReader(new MemoryStream(buffer, offset, buffer.Length - offset), Encoding.UTF8);
        }

        public string ReadString()
        {
            return reader.ReadString();
        }

        public int ReadInt32()
        {
            return reader.ReadInt32();
        }
    }
}
