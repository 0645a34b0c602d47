/*
 * Wires the cloud storage engine into an Autofac container. It registers config, context, session
 * and client types for seven storage backends, then registers factory delegates that choose a
 * concrete implementation by matching the runtime type of an ICloudConfig. The delegates build on
 * each other: the provider factory calls the context factory, and the context and stream-context
 * factories call the session factory for CIFS, FTP and SFTP. An unsupported config or OAuth kind
 * is not caught when the container is built; the delegate throws ArgumentOutOfRangeException only
 * when it is invoked.
 */
using System;
using System.Net;
using Autofac;
using TELLERA.Clouds.Engine.CloudContexts.Amazon.Classes;
using TELLERA.Clouds.Engine.CloudContexts.Azure;
using TELLERA.Clouds.Engine.CloudContexts.Cifs;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.CloudContexts.Dropbox.Classes;
using TELLERA.Clouds.Engine.CloudContexts.Ftp.Classes;
using TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Classes;
using TELLERA.Clouds.Engine.CloudContexts.Sftp;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.Clouds.Engine.CloudProvider.Classes;
using TELLERA.Clouds.Engine.CloudProvider.Interfaces;
using TELLERA.OAuthorization;
using TELLERA.OAuthorization.Classes;
using TELLERA.OAuthorization.Enums;
using TELLERA.OAuthorization.Interfaces;

namespace TELLERA.Clouds.Engine
{
    /// <summary>
    /// Autofac module whose Load runs when the module is registered on a ContainerBuilder and that
    /// builder is built.
    /// </summary>
    public class CloudModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Nested module registration; the Dropbox and Google credential interfaces resolved in
            // the delegates below must be registered in the container, or those calls fail with a
            // resolution exception.
            builder.RegisterModule<OAuthorizationModule>();

            // Config types are registered AsSelf as well, so they can be resolved by concrete
            // class; AsImplementedInterfaces alone would expose only their interfaces.
            builder.RegisterType<S3CloudConfig>().AsSelf().AsImplementedInterfaces();
            // When several registered types expose the same interface, a plain Autofac resolve
            // returns the last one registered; the delegates below instead pick the implementation
            // from the config's type.
            builder.RegisterType<S3Cloud>().AsImplementedInterfaces();
            builder.RegisterType<S3StreamCloud>().AsImplementedInterfaces();

            builder.RegisterType<AzureCloudConfig>().AsSelf().AsImplementedInterfaces();
            builder.RegisterType<AzureCloud>().AsImplementedInterfaces();
            builder.RegisterType<AzureStreamCloud>().AsImplementedInterfaces();

            builder.RegisterType<CifsCloudConfig>().AsSelf().AsImplementedInterfaces();
            builder.RegisterType<CifsSession>().AsImplementedInterfaces();
            // Registered by concrete type only, so the container can build it as itself; it is the
            // client type argument of ICloudSession<CifsClient> used below.
            builder.RegisterType<CifsClient>();
            builder.RegisterType<CifsCloud>().AsImplementedInterfaces();
            builder.RegisterType<CifsStreamCloud>().AsImplementedInterfaces();

            builder.RegisterType<DropboxCloudConfig>().AsSelf().AsImplementedInterfaces();
            builder.RegisterType<DropboxCloud>().AsImplementedInterfaces();
            builder.RegisterType<DropboxStreamCloud>().AsImplementedInterfaces();

            builder.RegisterType<FtpCloudConfig>().AsSelf().AsImplementedInterfaces();
            builder.RegisterType<FtpSession>().AsImplementedInterfaces();
            // FluentFTP's client is registered by concrete type so it can be resolved directly,
            // matching the ICloudSession<FluentFTP.FtpClient> cast used for FTP contexts.
            builder.RegisterType<FluentFTP.FtpClient>();
            builder.RegisterType<FtpCloud>().AsImplementedInterfaces();
            builder.RegisterType<FtpStreamCloud>().AsImplementedInterfaces();

            builder.RegisterType<GoogleDriveCloudConfig>().AsSelf().AsImplementedInterfaces();
            builder.RegisterType<GoogleDriveCloud>().AsImplementedInterfaces();
            builder.RegisterType<GoogleDriveStreamCloud>().AsImplementedInterfaces();

            builder.RegisterType<SftpCloudConfig>().AsSelf().AsImplementedInterfaces();
            builder.RegisterType<SftpSession>().AsImplementedInterfaces();
            builder.RegisterType<SftpClientBridge>();
            builder.RegisterType<SftpCloud>().AsImplementedInterfaces();
            builder.RegisterType<SftpStreamCloud>().AsImplementedInterfaces();

            // Registered by interface; the last delegate in Load also builds NamedCloudLogger
            // directly with new to wrap a given logger.
            builder.RegisterType<NamedCloudLogger>().AsImplementedInterfaces();
            builder.RegisterType<CloudProvider.Classes.CloudProvider>().AsImplementedInterfaces();
            builder.RegisterType<ContainerableCloudProvider>().AsImplementedInterfaces();
            builder.RegisterType<CloudStreamProvider>().AsImplementedInterfaces();

            builder.RegisterType<CloudItemInfo>();
            builder.RegisterType<CloudProgressCalculator>().AsImplementedInterfaces();

            // The context passed to a registration lambda is only valid during that resolve, so
            // resolving IComponentContext gives a lasting context that the returned delegate can
            // use later. Example: calling it with Google and proxy p returns a
            // GoogleOAuthorization2Client built from the resolved Google credentials and p.
            builder.Register<Func<OAuthCompliantType, WebProxy, IOAuthorization2Client>>(context =>
            {
                var c = context.Resolve<IComponentContext>();

                return (type, proxy) =>
                {
                    switch(type)
                    {
                        case OAuthCompliantType.Dropbox:
                            return new DropBoxOAuthorization2Client(c.Resolve<IDropboxOAuthCredentials>(), proxy);

                        case OAuthCompliantType.Google:
                            return new GoogleOAuthorization2Client(c.Resolve<IGoogleDriveOAuthCredentials>(), proxy);

                        // Any other enum value throws, and the exception carries the rejected
                        // value.
                        default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
                    }
                };
            });


            // Only CIFS, FTP and SFTP configs have sessions; every other config, and null, which
            // matches no type pattern, reaches default and throws. Nothing is resolved from the
            // container, so no context is captured.
            builder.Register<Func<ICloudConfig, ICloudLogger, ICloudSession>>(context =>
            {
                return (config, logger) =>
                {
                    switch(config)
                    {
                        case CifsCloudConfig cifsCloudConfig: return new CifsSession(cifsCloudConfig,logger);
                        case FtpCloudConfig ftpCloudConfig: return new FtpSession(ftpCloudConfig, logger);
                        case SftpCloudConfig sftpCloudConfig: return new SftpSession(sftpCloudConfig, logger);
                        default: throw new ArgumentOutOfRangeException(nameof(config));
                    }
                };
            });

            // The session factory is resolved on each invocation rather than once, so each context
            // gets a fresh session from the current registration.
            builder.Register<Func<ICloudConfig, ICloudLogger, ICloudContext>>(context =>
            {
                var c = context.Resolve<IComponentContext>();

                return (config, logger) =>
                {
                    var sessionFactoryHandler = c.Resolve<Func<ICloudConfig, ICloudLogger, ICloudSession>>();

                    switch(config)
                    {
                        case AzureCloudConfig azureCloudConfig: return new AzureCloud(azureCloudConfig, logger);

                        case CifsCloudConfig cifsCloudConfig:
                            // The as cast gives null instead of throwing when the session does not
                            // implement ICloudSession<CifsClient>, so a type mismatch would reach
                            // the constructor as a null session.
                            return new CifsCloud(cifsCloudConfig, 
                                                    sessionFactoryHandler(cifsCloudConfig, logger) as ICloudSession<CifsClient>,
                                                            logger);

                        case S3CloudConfig s3CloudConfig: return new S3Cloud(s3CloudConfig, logger);

                        case SftpCloudConfig sftpCloudConfig:
                            return new SftpCloud(sftpCloudConfig, 
                                                    sessionFactoryHandler(sftpCloudConfig, logger) as ICloudSession<SftpClientBridge>,
                                                            logger);

                        case FtpCloudConfig ftpCloudConfig:
                            return new FtpCloud(ftpCloudConfig, 
                                                    sessionFactoryHandler(ftpCloudConfig, logger) as ICloudSession<FluentFTP.FtpClient>, 
                                                             logger);

                        case DropboxCloudConfig dropboxCloudConfig:
                            // Dropbox and Google contexts get their OAuth credentials resolved
                            // from the container on every call instead of a session.
                            return new DropboxCloud(dropboxCloudConfig, logger, c.Resolve<IDropboxOAuthCredentials>());

                        case GoogleDriveCloudConfig googleDriveCloudConfig:
                            return new GoogleDriveCloud(googleDriveCloudConfig, logger, c.Resolve<IGoogleDriveOAuthCredentials>());

                        // A null config or a config type not listed above lands here, with config
                        // included as the actual value.
                        default: throw new ArgumentOutOfRangeException(nameof(config), config, null);
                    }
                };
            });

            // Mirrors the context factory case for case, including session creation and the as
            // casts, but builds the stream variant of each backend.
            builder.Register<Func<ICloudConfig, ICloudLogger, ICloudStreamContext>>(context =>
            {
                var c = context.Resolve<IComponentContext>();

                return (config, logger) =>
                {
                    var sessionFactoryHandler = c.Resolve<Func<ICloudConfig, ICloudLogger, ICloudSession>>();

                    switch(config)
                    {
                        case AzureCloudConfig azureCloudConfig: return new AzureStreamCloud(azureCloudConfig, logger);
                        case CifsCloudConfig cifsCloudConfig: return new CifsStreamCloud(cifsCloudConfig, sessionFactoryHandler(cifsCloudConfig, logger) as ICloudSession<CifsClient>, logger);
                        case S3CloudConfig s3CloudConfig: return new S3StreamCloud(s3CloudConfig, logger);
                        case SftpCloudConfig sftpCloudConfig: return new SftpStreamCloud(sftpCloudConfig, sessionFactoryHandler(sftpCloudConfig, logger) as ICloudSession<SftpClientBridge>, logger);
                        case FtpCloudConfig ftpCloudConfig: return new FtpStreamCloud(ftpCloudConfig, sessionFactoryHandler(ftpCloudConfig, logger) as ICloudSession<FluentFTP.FtpClient>, logger);
                        case DropboxCloudConfig dropboxCloudConfig: return new DropboxStreamCloud(dropboxCloudConfig, logger, c.Resolve<IDropboxOAuthCredentials>());
                        case GoogleDriveCloudConfig googleDriveCloudConfig: return new GoogleDriveStreamCloud(googleDriveCloudConfig, logger, c.Resolve<IGoogleDriveOAuthCredentials>());

                        default: throw new ArgumentOutOfRangeException(nameof(config), config, null);
                    }
                };
            });

            // Creates the context through the context factory and then chooses the provider class
            // from the capability the context exposes, not from the config type.
            builder.Register<Func<ICloudConfig, ICloudLogger, ICloudProvider>>(context =>
            {
                var c = context.Resolve<IComponentContext>();

                return (config, logger) =>
                {
                    var cloudContext = c.Resolve<Func<ICloudConfig, ICloudLogger, ICloudContext>>().Invoke(config, logger);

                    // Example: if the factory returns a context that implements
                    // IContainerableCloudContext, a ContainerableCloudProvider wraps it; any other
                    // context gets the plain CloudProvider.
                    switch(cloudContext)
                    {
                        case IContainerableCloudContext containerableCloudContext:
                            return new ContainerableCloudProvider(containerableCloudContext, logger);

                        default: return new CloudProvider.Classes.CloudProvider(cloudContext, logger);
                    }
                };
            });

            // Wraps a stream context the caller already has, with no config lookup and no logger.
            builder.Register<Func<ICloudStreamContext, ICloudStreamProvider>>(context =>
            {
                return streamCloudContext =>
                {
                    return new CloudStreamProvider(streamCloudContext);
                };
            });

            // Config-based variant that gives the same result as running the stream-context
            // factory and then the wrapper factory above.
            builder.Register<Func<ICloudConfig, ICloudLogger, ICloudStreamProvider>>(context =>
            {
                var c = context.Resolve<IComponentContext>();

                return (config, logger) =>
                {
                    var streamCloudContext = c.Resolve<Func<ICloudConfig, ICloudLogger, ICloudStreamContext>>().Invoke(config, logger);

                    return new CloudStreamProvider(streamCloudContext);
                };
            });

            // Each call builds a new calculator around the given Action<int> callback.
            builder.Register<Func<Action<int>, ICloudProgressCalculator>>(context =>
            {
                return progressEvent =>
                {
                    return new CloudProgressCalculator(progressEvent);
                };
            });

            // Decorates an existing logger with a cloud name and returns it typed as ICloudLogger,
            // so callers can use it wherever the original logger was accepted.
            builder.Register<Func<ICloudLogger, String, ICloudLogger>>(context =>
            {
                return (ICloudLogger logger, string cloudName) =>
                {
                    return new NamedCloudLogger(logger, cloudName);
                };
            });
        }
    }
}
