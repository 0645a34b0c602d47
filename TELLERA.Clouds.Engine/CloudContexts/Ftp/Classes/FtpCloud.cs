using FluentFTP;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.Core.Interfaces;

namespace TELLERA.Clouds.Engine.CloudContexts.Ftp.Classes
{
    /// <summary>
    /// Uploads, lists, downloads and deletes files on an FTP server.
    /// </summary>
    public class FtpCloud : FtpBaseCloud, ICloudContext
    {
        public FtpCloud(FtpCloudConfig config, ICloudSession<FtpClient> session, ICloudLogger logger)
            : base(config, session, logger)
        {
        }
    }
}
