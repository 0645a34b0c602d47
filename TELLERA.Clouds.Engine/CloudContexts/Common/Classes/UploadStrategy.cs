namespace TELLERA.Clouds.Engine.CloudContexts.Common.Classes
{
    public enum UploadType
    {
        Whole,
        MultiUpload
    }

    /// <summary>
    /// How a file goes up: whole, or in PartsCount parts.
    /// </summary>
    public class UploadStrategy
    {
        public UploadType Type { get; set; }

        public int PartsCount { get; set; }
    }
}
