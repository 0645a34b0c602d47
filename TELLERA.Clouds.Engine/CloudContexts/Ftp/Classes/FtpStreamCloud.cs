using FluentFTP;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.Core.Interfaces;

namespace TELLERA.Clouds.Engine.CloudContexts.Ftp.Classes
{
    /// <summary>
    /// A streamed upload to an FTP server through one data connection, whose parts must come in
    /// order, and streamed reads by token.
    /// </summary>
    public class FtpStreamCloud : FtpBaseCloud, ICloudStreamContext
    {
        public FtpStreamCloud(FtpCloudConfig config, ICloudSession<FtpClient> session, ICloudLogger logger)
            : base(config, session, logger)
        {
        }

        public long PartSize => Config.PartLength;
    }
}
