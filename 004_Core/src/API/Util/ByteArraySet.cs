using System;
using System.Collections.Generic;

namespace SelreVel.Core.API.Util
{
    /// <summary>
    /// A pool of byte arrays of one size: arrays given back are handed out again instead of new ones.
    /// </summary>
    public class ByteArraySet
    {
        private readonly Stack<byte[]> free = new Stack<byte[]>();
        private readonly int maxFree;
        private readonly int arraySize;

        public ByteArraySet(int maxFree, int arraySize)
        {
            this.maxFree = maxFree;
            this.arraySize = arraySize;
        }

        public byte[] getByteArray()
        {
            lock (free)
            {
                if (free.Count > 0)
                    return free.Pop();
            }
            return new byte[arraySize];
        }

        public void recycleByteArray(byte[] array)
        {
            if (array == null || array.Length != arraySize)
                return;
            Array.Clear(array, 0, array.Length);
            lock (free)
            {
                if (free.Count < maxFree)
                    free.Push(array);
            }
        }
    }
}
