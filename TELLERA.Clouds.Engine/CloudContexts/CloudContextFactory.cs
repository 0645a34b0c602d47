/*
 * Builds a cloud context for a configuration by matching the configuration's runtime type and
 * passing it to the matching creation method of a CloudFactory that holds the logger. Two entry
 * points use the same dispatch. One returns an ICloudContext and the other an ICloudStreamContext.
 * Only the Dropbox and Google Drive branches receive the OAuth credentials; the other branches
 * never see them, so for those kinds the credentials may stay null.
 */
using TELLERA.Clouds.Engine.CloudContexts.Amazon.Classes;
using TELLERA.Clouds.Engine.CloudContexts.Azure;
using TELLERA.Clouds.Engine.CloudContexts.Cifs;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.CloudContexts.Dropbox.Classes;
using TELLERA.Clouds.Engine.CloudContexts.Ftp.Classes;
using TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Classes;
using TELLERA.Clouds.Engine.CloudContexts.Sftp;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.OAuthorization.Interfaces;
using System;

namespace TELLERA.Clouds.Engine.CloudContexts
{
    /// <summary>
    /// Static factory class
    /// </summary>
    public static class CloudContextFactory
    {
        /// <summary>
        /// Factory method for Cloud object.
        /// </summary>
        /// <param name="config">A cloud configuration object.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="credentials">For clouds which use oAuth authorization. The credentials.</param>
        public static ICloudContext CreateCloudContextByConfig(ICloudConfig config, ICloudLogger logger,
            IOAuthorizationCredentials credentials = null)
        {
            // A new CloudFactory is built with the given logger on every call; no factory instance
            // is kept between calls.
            var cloudFactory = new CloudFactory(logger);
            // Cases are tested from top to bottom and the first matching type wins, so a
            // configuration type derived from another listed type would be handled by the earlier
            // case.
            switch (config)
            {
                case FtpCloudConfig _:
                    return cloudFactory.CreateFtp(config);
                case SftpCloudConfig _:
                    return cloudFactory.CreateSftp(config);
                case CifsCloudConfig _:
                    return cloudFactory.CreateCifs(config);
                case S3CloudConfig _:
                    return cloudFactory.CreateS3(config);
                case AzureCloudConfig _:
                    return cloudFactory.CreateAzure(config);
                case DropboxCloudConfig _:
                    // Credentials are forwarded as given, including null when the caller kept the
                    // default.
                    return cloudFactory.CreateDropbox(config, credentials);
                case GoogleDriveCloudConfig _:
                    return cloudFactory.CreateGoogleDrive(config, credentials);
                default:
                    // A null config matches no type pattern and also ends up here, as does any
                    // configuration type not listed. Both surface as ArgumentOutOfRangeException
                    // rather than ArgumentNullException.
                    throw new ArgumentOutOfRangeException(nameof(config));
            }
        }

        /// <summary>
        /// Same type dispatch as CreateCloudContextByConfig, but each branch calls the stream
        /// variant of the creation method, so the two switches must list the same cloud kinds.
        /// </summary>
        public static ICloudStreamContext CreateCloudStreamContextByConfig(ICloudConfig config, ICloudLogger logger, IOAuthorizationCredentials credentials = null)
        {
            var cloudFactory = new CloudFactory(logger);
            switch (config)
            {
                case FtpCloudConfig _:
                    return cloudFactory.CreateFtpStream(config);
                case SftpCloudConfig _:
                    return cloudFactory.CreateSftpStream(config);
                case CifsCloudConfig _:
                    return cloudFactory.CreateCifsStream(config);
                case S3CloudConfig _:
                    return cloudFactory.CreateS3Stream(config);
                case AzureCloudConfig _:
                    return cloudFactory.CreateAzureStream(config);
                case DropboxCloudConfig _:
                    return cloudFactory.CreateDropboxStream(config, credentials);
                case GoogleDriveCloudConfig _:
                    return cloudFactory.CreateGoogleDriveStream(config, credentials);
                default:
                    throw new ArgumentOutOfRangeException(nameof(config));
            }
        }
    }
}
