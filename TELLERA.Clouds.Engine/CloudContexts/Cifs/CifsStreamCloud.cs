using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.Core.Interfaces;

namespace TELLERA.Clouds.Engine.CloudContexts.Cifs
{
    /// <summary>
    /// A streamed upload to a network share, each part written at its offset, and streamed reads
    /// by token.
    /// </summary>
    public class CifsStreamCloud : CifsBaseCloud, ICloudStreamContext
    {
        public CifsStreamCloud(CifsCloudConfig config, ICloudSession<CifsClient> session, ICloudLogger logger)
            : base(config, session, logger)
        {
        }

        public long PartSize => Config.PartLength;
    }
}
