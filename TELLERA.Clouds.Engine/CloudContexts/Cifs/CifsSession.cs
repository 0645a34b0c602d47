using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Interfaces;

namespace TELLERA.Clouds.Engine.CloudContexts.Cifs
{
    /// <summary>
    /// Wraps one CifsClient built from the config, after SftpSession.
    /// </summary>
    public class CifsSession : CloudSession<CifsClient>
    {
        public CifsSession(CifsCloudConfig config, ICloudLogger logger)
            : base(config, logger)
        {
            Client = new CifsClient(config);
        }

        public override bool IsConnected => Client.IsConnected;

        protected override void ConnectClient()
        {
            Client.Connect();
        }

        protected override void DisconnectClient()
        {
            Client.Disconnect();
        }
    }
}
