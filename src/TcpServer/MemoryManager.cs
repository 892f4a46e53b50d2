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
        /// free and used tables; the free table starts with one block covering the whole array.
        /// </summary>
        public MemoryManager(int size, int count)
        {
            this.memory = new byte[size];
            this.freeAddress = new Address[count];
            this.usedAddress = new Address[count];
            this.freeAddress[0] = new Address { Offset = 0, Length = size };
            this.free = 1;
        }

        public int Alloc(int size)
        {
            int a = 0;
            int pos;
            foreach (Address item in this.freeAddress)
            {
                if (a >= free)
                {
                    break;
                }
                if (item.Length > size)
                {
                    this.usedAddress[used] = new Address();
                    this.usedAddress[used].Offset = item.Offset;
                    this.usedAddress[used].Length = size;
                    // Address is a class, so these writes change the entry held in freeAddress
                    // itself rather than a copy.
                    item.Offset += size;
                    item.Length -= size;
                    Interlocked.Increment(ref used);
                    pos = item.Offset - size;
                    return pos;
                }
                else
                {
                    if (item.Length == size)
                    {
                        // The whole block moves to the used table; the last free entry takes its slot.
                        this.usedAddress[used] = item;
                        this.freeAddress[a] = this.freeAddress[free - 1];
                        this.freeAddress[free - 1] = null;
                        Interlocked.Increment(ref used);
                        Interlocked.Decrement(ref free);
                        pos = item.Offset;
                        return pos;
                    }
                }
                a++;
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
