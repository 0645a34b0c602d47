/*
 * Adds S3 or FTP cloud configurations through separate overloads, and deletes a configuration by
 * its Guid.
 */
using TELLERA.Clouds.Engine.CloudContexts.Amazon.Classes;
using TELLERA.Clouds.Engine.CloudContexts.Ftp.Classes;
using System;

namespace TELLERA.Clouds.Engine.Core.Interfaces
{
    public interface ICloudsConfigBuilder
    {
        void Add(S3CloudConfig config);

        void Add(FtpCloudConfig config);

        void Delete(Guid configId);
    }
}
