/*
 * Builds one storage context per backend (S3, FTP, SFTP, CIFS, Azure, Dropbox, Google Drive), each
 * in a plain form and a stream form, all sharing the logger given to the factory. Every method
 * checks that the config is the backend's concrete config type before building anything. FTP, SFTP
 * and CIFS plain contexts get their session from CloudCoreFactory, while their stream variants
 * build a session directly. Dropbox and Google Drive also require OAuth credentials, which are
 * checked before the config.
 */
using TELLERA.Clouds.Engine.CloudContexts.Amazon.Classes;
using TELLERA.Clouds.Engine.CloudContexts.Azure;
using TELLERA.Clouds.Engine.CloudContexts.Cifs;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.CloudContexts.Dropbox.Classes;
using TELLERA.Clouds.Engine.CloudContexts.Ftp.Classes;
using TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Classes;
using TELLERA.Clouds.Engine.CloudContexts.Sftp;
using TELLERA.Clouds.Engine.Core;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.OAuthorization.Interfaces;
using System;

namespace TELLERA.Clouds.Engine
{
    /// <summary>
    /// Holds no state except the logger, so one instance can build any number of contexts and every
    /// context it builds shares that logger.
    /// </summary>
    public class CloudFactory
    {
        /// <summary>
        /// Set once in the constructor and never null after it, so each Create method can pass it
        /// on without checking.
        /// </summary>
        private readonly ICloudLogger _logger;


        /// <summary>
        /// Throws at construction rather than later, so a missing logger fails before any context
        /// is built.
        /// </summary>
        public CloudFactory(ICloudLogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }


        #region S3
        /// <summary>
        /// A null config and a config of another type both fail the pattern match, so both raise
        /// ArgumentNullException with the parameter name cloudConfig.
        /// </summary>
        public ICloudContext CreateS3(ICloudConfig config)
        {
            if (!(config is S3CloudConfig cloudConfig))
            {
                throw new ArgumentNullException(nameof(cloudConfig));
            }

            return new S3Cloud(cloudConfig, _logger);
        }
        #endregion


        #region S3Stream
        /// <summary>
        /// Uses the same S3CloudConfig type as CreateS3; only the returned context type differs.
        /// </summary>
        public ICloudStreamContext CreateS3Stream(ICloudConfig config)
        {
            if (!(config is S3CloudConfig cloudConfig))
            {
                throw new ArgumentNullException(nameof(cloudConfig));
            }

            return new S3StreamCloud(cloudConfig, _logger);
        }
        #endregion




        #region Ftp
        /// <summary>
        /// Returns a context built around a session supplied by CloudCoreFactory instead of one
        /// built here.
        /// </summary>
        public ICloudContext CreateFtp(ICloudConfig config)
        {
            if (!(config is FtpCloudConfig cloudConfig))
            {
                throw new ArgumentNullException(nameof(cloudConfig));
            }

            // The cast uses as, so if CreateCloudSession returns an object that is not an
            // FtpClient session, the value passed to FtpCloud is null rather than an exception
            // being thrown here.
            Core.Interfaces.ICloudSession<FluentFTP.FtpClient> cloudSession = CloudCoreFactory.CreateCloudSession(cloudConfig, _logger) as Core.Interfaces.ICloudSession<FluentFTP.FtpClient>;
            return new FtpCloud(cloudConfig, cloudSession, _logger);
        }

        /// <summary>
        /// Unlike CreateFtp, builds its own FtpSession directly from the config and logger without
        /// going through CloudCoreFactory.
        /// </summary>
        public ICloudStreamContext CreateFtpStream(ICloudConfig config)
        {
            if (!(config is FtpCloudConfig cloudConfig))
            {
                throw new ArgumentNullException(nameof(cloudConfig));
            }

            FtpSession session = new FtpSession(cloudConfig, _logger);

            return new FtpStreamCloud(cloudConfig, session, _logger);
        }
        #endregion




        #region Sftp
        /// <summary>
        /// Follows the same pattern as CreateFtp, with the session typed over SftpClientBridge.
        /// </summary>
        public ICloudContext CreateSftp(ICloudConfig config)
        {

            if (!(config is SftpCloudConfig cloudConfig))
            {
                throw new ArgumentNullException(nameof(cloudConfig));
            }

            // As with FTP, a session of another type reaches SftpCloud as null through the as
            // cast.
            Core.Interfaces.ICloudSession<SftpClientBridge> cloudSession = CloudCoreFactory.CreateCloudSession(cloudConfig, _logger) as Core.Interfaces.ICloudSession<SftpClientBridge>;
            return new SftpCloud(cloudConfig, cloudSession, _logger);
        }

        /// <summary>
        /// Builds its own SftpSession rather than asking CloudCoreFactory for one.
        /// </summary>
        public ICloudStreamContext CreateSftpStream(ICloudConfig config)
        {
            if (!(config is SftpCloudConfig cloudConfig))
            {
                throw new ArgumentNullException(nameof(cloudConfig));
            }

            SftpSession session = new SftpSession(cloudConfig, _logger);

            return new SftpStreamCloud(cloudConfig, session, _logger);
        }
        #endregion




        #region Cifs
        /// <summary>
        /// Follows the same pattern as CreateFtp, with the session typed over CifsClient.
        /// </summary>
        public ICloudContext CreateCifs(ICloudConfig config)
        {
            if (!(config is CifsCloudConfig cloudConfig))
            {
                throw new ArgumentNullException(nameof(cloudConfig));
            }

            Core.Interfaces.ICloudSession<CifsClient> cloudSession = CloudCoreFactory.CreateCloudSession(cloudConfig, _logger) as Core.Interfaces.ICloudSession<CifsClient>;
            return new CifsCloud(cloudConfig, cloudSession, _logger);
        }

        /// <summary>
        /// Builds its own CifsSession rather than asking CloudCoreFactory for one.
        /// </summary>
        public ICloudStreamContext CreateCifsStream(ICloudConfig config)
        {
            if (!(config is CifsCloudConfig cloudConfig))
            {
                throw new ArgumentNullException(nameof(cloudConfig));
            }

            CifsSession session = new CifsSession(cloudConfig, _logger);

            return new CifsStreamCloud(cloudConfig, session, _logger);
        }
        #endregion



        #region Azure

        /// <summary>
        /// Azure contexts take no session object; the config and logger go straight to the
        /// constructor.
        /// </summary>
        public ICloudContext CreateAzure(ICloudConfig config)
        {
            if (!(config is AzureCloudConfig cloudConfig))
            {
                throw new ArgumentNullException(nameof(cloudConfig));
            }

            return new AzureCloud(cloudConfig, _logger);
        }

        /// <summary>
        /// Mirrors CreateAzure but returns the stream context.
        /// </summary>
        public ICloudStreamContext CreateAzureStream(ICloudConfig config)
        {
            if (!(config is AzureCloudConfig cloudConfig))
            {
                throw new ArgumentNullException(nameof(cloudConfig));
            }

            return new AzureStreamCloud(cloudConfig, _logger);
        }
        #endregion




        #region Dropbox

        /// <summary>
        /// Credentials are checked before the config, so when both are wrong the error names
        /// oAuthCredentials.
        /// </summary>
        public ICloudContext CreateDropbox(ICloudConfig config, IOAuthorizationCredentials oAuthCredentials)
        {
            if (oAuthCredentials == null)
            {
                throw new ArgumentNullException(nameof(oAuthCredentials));
            }

            if (!(config is DropboxCloudConfig cloudConfig))
            {
                throw new ArgumentNullException(nameof(cloudConfig));
            }

            return new DropboxCloud(cloudConfig, _logger, oAuthCredentials);
        }


        /// <summary>
        /// Same check order as CreateDropbox; the credentials are passed to the stream context
        /// unchanged.
        /// </summary>
        public ICloudStreamContext CreateDropboxStream(ICloudConfig config, IOAuthorizationCredentials oAuthCredentials)
        {
            if (oAuthCredentials == null)
            {
                throw new ArgumentNullException(nameof(oAuthCredentials));
            }

            if (!(config is DropboxCloudConfig cloudConfig))
            {
                throw new ArgumentNullException(nameof(cloudConfig));
            }

            return new DropboxStreamCloud(cloudConfig, _logger, oAuthCredentials);
        }
        #endregion




        #region GoogleDrive

        /// <summary>
        /// Checks credentials first, then the config type, as the Dropbox methods do.
        /// </summary>
        public ICloudContext CreateGoogleDrive(ICloudConfig config, IOAuthorizationCredentials oAuthCredentials)
        {
            if (oAuthCredentials == null)
            {
                throw new ArgumentNullException(nameof(oAuthCredentials));
            }

            if (!(config is GoogleDriveCloudConfig cloudConfig))
            {
                throw new ArgumentNullException(nameof(cloudConfig));
            }

            return new GoogleDriveCloud(cloudConfig, _logger, oAuthCredentials);
        }

        /// <summary>
        /// Mirrors CreateGoogleDrive but returns the stream context.
        /// </summary>
        public ICloudStreamContext CreateGoogleDriveStream(ICloudConfig config, IOAuthorizationCredentials oAuthCredentials)
        {
            if (oAuthCredentials == null)
            {
                throw new ArgumentNullException(nameof(oAuthCredentials));
            }

            if (!(config is GoogleDriveCloudConfig cloudConfig))
            {
                throw new ArgumentNullException(nameof(cloudConfig));
            }

            return new GoogleDriveStreamCloud(cloudConfig, _logger, oAuthCredentials);
        }
        #endregion
    }
}
