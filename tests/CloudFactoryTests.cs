using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Autofac;
using TELLERA.Clouds.Engine;
using TELLERA.Clouds.Engine.CloudContexts;
using TELLERA.Clouds.Engine.CloudContexts.Amazon.Classes;
using TELLERA.Clouds.Engine.CloudContexts.Azure;
using TELLERA.Clouds.Engine.CloudContexts.Cifs;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.CloudContexts.Dropbox.Classes;
using TELLERA.Clouds.Engine.CloudContexts.Ftp.Classes;
using TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Classes;
using TELLERA.Clouds.Engine.CloudContexts.Sftp;
using TELLERA.Clouds.Engine.CloudProvider;
using TELLERA.Clouds.Engine.CloudProvider.Classes;
using TELLERA.Clouds.Engine.CloudProvider.Interfaces;
using TELLERA.Clouds.Engine.Core;
using TELLERA.Clouds.Engine.Core.Interfaces;
using TELLERA.OAuthorization;
using TELLERA.OAuthorization.Classes;
using TELLERA.OAuthorization.Enums;
using TELLERA.OAuthorization.Interfaces;
using Xunit;

namespace TELLERA.Tests
{
    /// <summary>
    /// The static factories and the Autofac module, from each config type to what it builds.
    /// </summary>
    public class CloudFactoryTests
    {
        private class UnknownConfig : ICloudConfig
        {
        }

        private class Logger : ICloudLogger
        {
            public readonly List<string> Lines = new List<string>();
            public void Info(string message) => Lines.Add(message);
            public void Warning(string message) => Lines.Add(message);
            public void Warning(Exception exception) => Lines.Add(exception.Message);
            public void Error(string message) => Lines.Add(message);
        }

        private static readonly byte[] Id = Encoding.UTF8.GetBytes("backend-test");
        private readonly Logger _logger = new Logger();
        private readonly IDropboxOAuthCredentials _dropbox = OAuthorizationFactory.CreateDropboxOAuthCredentials(Id, Id);
        private readonly IGoogleDriveOAuthCredentials _google = OAuthorizationFactory.CreateGoogleDriveOAuthCredentials(Id, Id);

        /// <summary>
        /// Each config type with its context and stream context types.
        /// </summary>
        public static IEnumerable<object[]> Configs => new[]
        {
            new object[] { new SftpCloudConfig { HostAddress = "127.0.0.1", UserName = "u", Password = "p" }, typeof(SftpCloud), typeof(SftpStreamCloud) },
            new object[] { new FtpCloudConfig { HostAddress = "127.0.0.1", UserName = "u", Password = "p" }, typeof(FtpCloud), typeof(FtpStreamCloud) },
            new object[] { new CifsCloudConfig { Server = "127.0.0.1" }, typeof(CifsCloud), typeof(CifsStreamCloud) },
            new object[] { new S3CloudConfig(), typeof(S3Cloud), typeof(S3StreamCloud) },
            new object[] { new AzureCloudConfig(), typeof(AzureCloud), typeof(AzureStreamCloud) },
            new object[] { new DropboxCloudConfig(), typeof(DropboxCloud), typeof(DropboxStreamCloud) },
            new object[] { new GoogleDriveCloudConfig(), typeof(GoogleDriveCloud), typeof(GoogleDriveStreamCloud) }
        };

        private IOAuthorizationCredentials CredentialsFor(ICloudConfig config) =>
            config is DropboxCloudConfig ? _dropbox : (IOAuthorizationCredentials)_google;

        private IContainer Container()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<CloudModule>();
            builder.RegisterInstance(_dropbox).As<IDropboxOAuthCredentials>();
            builder.RegisterInstance(_google).As<IGoogleDriveOAuthCredentials>();
            return builder.Build();
        }

        [Theory]
        [MemberData(nameof(Configs))]
        public void EachConfigGetsItsContextsAndProviders(ICloudConfig config, Type context, Type streamContext)
        {
            var credentials = CredentialsFor(config);
            Assert.IsType(context, CloudContextFactory.CreateCloudContextByConfig(config, _logger, credentials));
            Assert.IsType(streamContext, CloudContextFactory.CreateCloudStreamContextByConfig(config, _logger, credentials));
            var provider = config is AzureCloudConfig ? typeof(ContainerableCloudProvider) : typeof(CloudProvider);
            Assert.IsType(provider, CloudProviderFactory.CreateCloudProvider(config, _logger, credentials));
            Assert.IsType<CloudStreamProvider>(CloudProviderFactory.CreateCloudStreamProvider(config, _logger, credentials));

            using (var container = Container())
            {
                Assert.IsType(provider, container.Resolve<Func<ICloudConfig, ICloudLogger, ICloudProvider>>()(config, _logger));
                Assert.IsType<CloudStreamProvider>(container.Resolve<Func<ICloudConfig, ICloudLogger, ICloudStreamProvider>>()(config, _logger));
            }
        }

        [Fact]
        public void TheModuleBuildsSessionsSignInClientsCalculatorsAndNamedLoggers()
        {
            using (var container = Container())
            {
                var sessions = container.Resolve<Func<ICloudConfig, ICloudLogger, ICloudSession>>();
                Assert.IsType<CifsSession>(sessions(new CifsCloudConfig(), _logger));
                Assert.IsType<FtpSession>(sessions(new FtpCloudConfig { HostAddress = "127.0.0.1", UserName = "u", Password = "p" }, _logger));
                Assert.IsType<SftpSession>(sessions(new SftpCloudConfig { HostAddress = "127.0.0.1", UserName = "u", Password = "p" }, _logger));

                var signIn = container.Resolve<Func<OAuthCompliantType, WebProxy, IOAuthorization2Client>>();
                Assert.IsType<DropBoxOAuthorization2Client>(signIn(OAuthCompliantType.Dropbox, null));
                Assert.IsType<GoogleOAuthorization2Client>(signIn(OAuthCompliantType.Google, null));

                var percents = new List<int>();
                var progress = container.Resolve<Func<Action<int>, ICloudProgressCalculator>>()(percents.Add);
                progress.Complete();
                Assert.Equal(new[] { 0, 100 }, percents);

                container.Resolve<Func<ICloudLogger, string, ICloudLogger>>()(_logger, "SFTP").Info("connected");
                CloudCoreFactory.CreateNamedCloudLogger(_logger, "FTP").Warning(new Exception("lost"));
                Assert.Equal(new[] { "SFTP: connected", "FTP: lost" }, _logger.Lines);
            }
        }

        [Fact]
        public void ConfigsOfNoKnownTypeAreRefused()
        {
            foreach (var config in new ICloudConfig[] { new UnknownConfig(), null })
            {
                Assert.Throws<ArgumentOutOfRangeException>(() => CloudContextFactory.CreateCloudContextByConfig(config, _logger));
                Assert.Throws<ArgumentOutOfRangeException>(() => CloudContextFactory.CreateCloudStreamContextByConfig(config, _logger));
                Assert.Throws<ArgumentOutOfRangeException>(() => CloudCoreFactory.CreateCloudSession(config, _logger));
                using (var container = Container())
                {
                    Assert.Throws<ArgumentOutOfRangeException>(() => container.Resolve<Func<ICloudConfig, ICloudLogger, ICloudProvider>>()(config, _logger));
                    Assert.Throws<ArgumentOutOfRangeException>(() => container.Resolve<Func<ICloudConfig, ICloudLogger, ICloudSession>>()(config, _logger));
                }
            }

            Assert.Throws<ArgumentNullException>(() => new CloudFactory(_logger).CreateS3(new AzureCloudConfig()));
            Assert.Throws<ArgumentNullException>(() => new CloudFactory(_logger).CreateDropbox(new DropboxCloudConfig(), null));
            Assert.Throws<ArgumentOutOfRangeException>(() => Container().Resolve<Func<OAuthCompliantType, WebProxy, IOAuthorization2Client>>()((OAuthCompliantType)7, null));
        }
    }
}
