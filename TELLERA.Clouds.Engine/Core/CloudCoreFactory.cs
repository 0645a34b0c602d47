/*
 * Builds the engine's core objects and returns them only as interfaces: a progress calculator
 * around a 0–100 callback, a logger wrapper tied to a cloud name, and a session whose class is
 * chosen from the runtime type of the config passed in.
 */
using System;
using TELLERA.Clouds.Engine.CloudContexts.Cifs;
using TELLERA.Clouds.Engine.CloudContexts.Ftp.Classes;
using TELLERA.Clouds.Engine.CloudContexts.Sftp;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Interfaces;

namespace TELLERA.Clouds.Engine.Core
{
    /// <summary>
    /// Core factory
    /// </summary>
    public static class CloudCoreFactory
    {
        /// <summary>
        /// Create cloud progress calculator
        /// </summary>
        /// <param name="progressEvent">totally progress event from 0 to 100%</param>
        /// <returns>Cloud progress calculator</returns>
        public static ICloudProgressCalculator CreateCloudProgressCalculator(Action<int> progressEvent)
        {
            return new CloudProgressCalculator(progressEvent);
        }
        
        public static ICloudLogger CreateNamedCloudLogger(ICloudLogger logger, string cloudName)
        {
            return new NamedCloudLogger(logger, cloudName);
        }

        public static ICloudSession CreateCloudSession(CloudContexts.Common.Interfaces.ICloudConfig config, ICloudLogger logger)
        {
            // Type patterns are tested top to bottom, so a config class deriving from one listed
            // earlier would take that earlier branch.
            switch (config)
            {
                case CifsCloudConfig cifsConfig:
                    return new CifsSession(cifsConfig, logger);

                case FtpCloudConfig ftpConfig:
                    return new FtpSession(ftpConfig, logger);

                case SftpCloudConfig sftpConfig:
                    return new SftpSession(sftpConfig, logger);

                default:
                    // A null config matches none of the type patterns and ends up here too, like
                    // any config class not listed above.
                    throw new ArgumentOutOfRangeException("config");
            }
        }
    }
}
