/*
 * Splits one byte array into fixed-size blocks and hands their offsets out and back through a
 * stack. All changes to the stack happen under a lock on it, so GetBlock and FreeBlock can be
 * called from several threads.
 */
using System.Collections.Generic;

namespace ExcelPlus
{
    /// <summary>
    /// 缓冲区块管理器：一个字节数组按块大小切分，按块分配和回收.
    /// </summary>
    public class BlockManager
    {
        private byte[] bufferBlock;

        // 空闲块的偏移量.
        private Stack<int> freeOffsets = new Stack<int>();

        public BlockManager(int totalBytes, int blockSize)
        {
            bufferBlock = new byte[totalBytes];
            // Pushing from the end makes the first GetBlock pop the lowest offset. With 12 bytes
            // and blocks of 4, the pushes are 8, 4 and 0, and 0 is popped first. When the size is
            // not a multiple, the spare bytes sit at the start: 10 and 4 give offsets 6 and 2.
            for (int offset = totalBytes - blockSize; offset >= 0; offset -= blockSize)
            {
                freeOffsets.Push(offset);
            }
        }

        /// <summary>
        /// 整个缓冲区.
        /// </summary>
        public byte[] BufferBlock
        {
            get { return bufferBlock; }
        }

        /// <summary>
        /// 接收时读取的缓冲区，与 BufferBlock 是同一个数组.
        /// </summary>
        public byte[] ReceiveBufferBlock
        {
            get { return bufferBlock; }
        }

        /// <summary>
        /// 分配一个空闲块，没有空闲块时返回false.
        /// </summary>
        public bool GetBlock(ref int offset)
        {
            lock (freeOffsets)
            {
                if (freeOffsets.Count == 0)
                {
                    // offset is left as it was on failure, so callers must check the result before
                    // using it.
                    return false;
                }
                offset = freeOffsets.Pop();
                return true;
            }
        }

        /// <summary>
        /// 回收一个块.
        /// </summary>
        public void FreeBlock(int offset)
        {
            lock (freeOffsets)
            {
                // The offset is pushed exactly as given, so each block should be freed once and
                // only with an offset this manager handed out.
                freeOffsets.Push(offset);
            }
        }
    }
}
