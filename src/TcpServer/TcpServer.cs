using System.Windows.Forms;
using System.Threading;

namespace TcpServer
{
    // Implements a simple memory manager for allocating buffers
    class MemoryManager
    {
        byte[] memory;
        Address[] freeAddress;
        Address[] usedAddress;
        int used;
        int free;

        /// <summary>
        /// size is the byte length of the one backing array. count fixes the capacity of both the
        /// free and used tables, whose entries start out null.
        /// </summary>
        public MemoryManager(int size, int count)
        {
            this.memory = new byte[size];
            this.freeAddress = new Address[count];
            this.usedAddress = new Address[count];
        }

        public int Alloc(int size)
        {
            int a = free;
            int pos;
            foreach (Address item in this.freeAddress)
            {
                if (item.Length > size)
                {
                    this.usedAddress[used].Offset = item.Offset;
                    this.usedAddress[used].Length = size;
                    // Address is a class, so these writes change the entry held in freeAddress
                    // itself rather than a copy.
                    item.Offset += size;
                    item.Length -= size;
                    Interlocked.Increment(ref used);
                    pos = item.Offset;
                    return pos;
                }
                else
                {
                    if (item.Length == size)
                    {
                        Interlocked.Increment(ref used);
                        Interlocked.Decrement(ref free);
                        pos = item.Offset;
                        return pos;
                    }
                }
                a++;
                if (a > free)
                {
                    break;
                }
            }
            // -1 signals that no free block was taken for this request.
            return -1;
        }

        public void Free(Address address)
        {
            for (int i = 0; i < this.freeAddress.Length; i++)
            {

            }
        }
    }

    // internal class being stored in free or used
    class Address
    {
        /// <summary>
        /// Offset and Length are byte positions within the manager's memory array.
        /// </summary>
        public int Offset { get; set; }
        public int Length { get; set; }
    }
}
