using TELLERA.Clouds.Engine.CloudContexts.Amazon.Enums;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;

namespace TELLERA.Clouds.Engine.CloudContexts.Amazon.Classes
{
    /// <summary>
    /// A bucket and a path in it, the keys that reach it, and S3's own limits on uploads. ServiceUrl
    /// names an S3-compatible storage instead of Amazon's endpoint for the region.
    /// </summary>
    public class S3CloudConfig : ICloudConfig
    {
        private const long MegaByte = 1024 * 1024;

        public string AccessKey { get; set; }

        public string SecretKey { get; set; }

        public string Region { get; set; } = "us-east-1";

        public string ServiceUrl { get; set; }

        public S3Protocol Protocol { get; set; }

        public string Bucket { get; set; }

        public string Path { get; set; } = "";

        public S3StorageClassType StorageClass { get; set; }

        /// <summary>
        /// The size up to which a file goes up whole, and the size of the parts above it.
        /// </summary>
        public long EncourageFileSize { get; set; } = 10 * MegaByte;

        public long MinPartSize { get; set; } = 5 * MegaByte;

        public long MaxWholeFileSize { get; set; } = 5 * 1024 * MegaByte;

        public int MaxPartCount { get; set; } = 10000;

        public long MaxMultiparFileSize { get; set; } = 5 * 1024 * 1024 * MegaByte;

        public int TimeoutInSec { get; set; } = 600;

        public bool UseProxy { get; set; }

        public string ProxyServer { get; set; }

        public int ProxyPort { get; set; }

        public string ProxyUsername { get; set; }

        public string ProxyPassword { get; set; }
    }
}
