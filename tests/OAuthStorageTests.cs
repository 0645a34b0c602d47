using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Classes;
using TELLERA.Clouds.Engine.Core.Classes;
using TELLERA.Clouds.Engine.Core.Exceptions;
using TELLERA.OAuthorization;
using TELLERA.OAuthorization.Interfaces;
using Xunit;

namespace TELLERA.Tests
{
    /// <summary>
    /// Google Drive against the stand-in Drive API, signed in through the stand-in sign-in service
    /// with a refresh token that the Google sign-in client got for the Drive scope.
    /// </summary>
    public class GoogleDriveStorageTests : StorageTests
    {
        private static readonly IGoogleDriveOAuthCredentials Credentials = OAuthorizationFactory.CreateGoogleDriveOAuthCredentials(
            Encoding.UTF8.GetBytes("backend-test"), Encoding.UTF8.GetBytes("backend-secret"));

        private static readonly Lazy<string> RefreshToken = new Lazy<string>(() =>
        {
            var client = OAuthorizationFactory.CreateGoogleAuthorization2Client(Credentials, null);
            return client.GetAutorizationToken(client.GetAuthorizationCode(CancellationToken.None)).RefreshToken;
        });

        private string _refreshToken;

        protected override ICloudConfig Config(bool wrongPassword = false) => new GoogleDriveCloudConfig
        {
            Path = "/" + Folder, RefreshToken = wrongPassword ? "refused" : _refreshToken ?? RefreshToken.Value
        };

        protected override ICloudContext Context(ICloudConfig config) => new GoogleDriveCloud((GoogleDriveCloudConfig)config, Logger, Credentials);

        protected override ICloudStreamContext StreamContext(ICloudConfig config) => new GoogleDriveStreamCloud((GoogleDriveCloudConfig)config, Logger, Credentials);

        [Fact]
        public void UploadsAFileOverTheBufferSizeResumably()
        {
            var file = Path.Combine(Path.GetTempPath(), Folder + ".bak");
            var content = Enumerable.Range(0, CloudConsts.BufferSize + 3000).Select(i => (byte)(i % 251)).ToArray();
            File.WriteAllBytes(file, content);
            var provider = Provider();

            Assert.Single(provider.Upload(new[] { file }));
            Assert.Equal(content.Skip(CloudConsts.BufferSize - 10).Take(2000), provider.ReadBytesFromFile(provider.List().Single(), CloudConsts.BufferSize - 10, 2000));
        }

        [Fact]
        public void ATokenWithoutTheDriveScopeIsRefused()
        {
            var request = (HttpWebRequest)WebRequest.Create(Environment.GetEnvironmentVariable("GOOGLE_AUTH_URL") + "?client_id=backend-test&redirect_uri=http://127.0.0.1/");
            request.AllowAutoRedirect = false;
            string code;
            using (var response = request.GetResponse())
            {
                code = Regex.Match(response.Headers["Location"], "code=(\\w+)").Groups[1].Value;
            }

            _refreshToken = OAuthorizationFactory.CreateGoogleAuthorization2Client(Credentials, null).GetAutorizationToken(code).RefreshToken;
            Assert.Throws<AccessDeniedCloudException>(() => Provider().List());
        }
    }
}
