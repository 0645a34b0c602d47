namespace TELLERA.Clouds.Engine.CloudContexts.Common.Classes
{
    /// <summary>
    /// The file that a permission test transfers, and the remote or local folder it goes to.
    /// </summary>
    public class CloudTestEventArgs
    {
        public CloudTestEventArgs(string fileName, string path)
        {
            FileName = fileName;
            Path = path;
        }

        public string FileName { get; }

        public string Path { get; }
    }
}
