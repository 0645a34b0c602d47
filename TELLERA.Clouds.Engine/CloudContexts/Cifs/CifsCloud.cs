using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.Core.Interfaces;

namespace TELLERA.Clouds.Engine.CloudContexts.Cifs
{
    /// <summary>
    /// Uploads, lists, downloads and deletes files on a network share.
    /// </summary>
    public class CifsCloud : CifsBaseCloud, ICloudContext
    {
        public CifsCloud(CifsCloudConfig config, ICloudSession<CifsClient> session, ICloudLogger logger)
            : base(config, session, logger)
        {
        }
    }
}
