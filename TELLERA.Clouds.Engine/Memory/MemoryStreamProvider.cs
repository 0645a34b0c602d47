using System.IO;

namespace TELLERA.Memory.Stream.Classes
{
    public static class MemoryStreamProvider
    {
        /// <summary>
        /// A read-only stream over the buffer, without copying it.
        /// </summary>
        public static MemoryStream GetStream(byte[] buffer)
        {
            return new MemoryStream(buffer, false);
        }
    }
}
