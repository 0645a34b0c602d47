// ReSharper disable once CheckNamespace
namespace TELLERA.Clouds.Engine.Core.Classes
{
    /// <summary>
    /// A block of bytes and its position in the target file.
    /// </summary>
    public class CloudUploadData
    {
        public byte[] Data { get; set; }

        public long Offset { get; set; }
    }
}
