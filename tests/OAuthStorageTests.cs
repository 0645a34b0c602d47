using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces;
using TELLERA.Clouds.Engine.CloudContexts.Dropbox.Classes;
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
        private static readonly IGoogleDriveOAuthCredentials GoogleCredentials = OAuthorizationFactory.CreateGoogleDriveOAuthCredentials(
            Encoding.UTF8.GetBytes("backend-test"), Encoding.UTF8.GetBytes("backend-secret"));

        protected override IOAuthorizationCredentials Credentials => GoogleCredentials;

        private static readonly Lazy<string> RefreshToken = new Lazy<string>(() =>
        {
            var client = OAuthorizationFactory.CreateGoogleAuthorization2Client(GoogleCredentials, null);
            return client.GetAutorizationToken(client.GetAuthorizationCode(CancellationToken.None)).RefreshToken;
        });

        private string _refreshToken;

        protected override ICloudConfig Config(bool wrongPassword = false) => new GoogleDriveCloudConfig
        {
            Path = "/" + Folder, RefreshToken = wrongPassword ? "refused" : _refreshToken ?? RefreshToken.Value
        };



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
        public void DownloadsAFileWhoseNameHoldsAPlus()
        {
            // Another Drive client made it: the engine's own uploads refuse such names.
            var accessToken = OAuthorizationFactory.CreateGoogleAuthorization2Client(GoogleCredentials, null).RefreshAccessToken(RefreshToken.Value);
            var client = new GoogleDriveClient(new GoogleDriveRequestFactory(null), () => accessToken);
            client.SimpleUpload(client.CreateCloudItem("/" + Folder, "Q+A.bak", false).Id, Encoding.UTF8.GetBytes("answers"));
            var target = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Folder)).FullName;

            var files = Provider().Download("Q+A.bak", target, false);

            Assert.Equal("answers", File.ReadAllText(files.Single()));
        }

        [Fact]
        public void ATokenWithoutTheDriveScopeIsRefused()
        {
            _refreshToken = SignIn(OAuthorizationFactory.CreateGoogleAuthorization2Client(GoogleCredentials, null), "GOOGLE_AUTH_URL", "");
            Assert.Throws<AccessDeniedCloudException>(() => Provider().List());
        }

        /// <summary>
        /// A refresh token for the scope, from a code that the sign-in page gives without a browser.
        /// </summary>
        internal static string SignIn(IOAuthorization2Client client, string authorizeUrlVariable, string scope)
        {
            var request = (HttpWebRequest)WebRequest.Create(Environment.GetEnvironmentVariable(authorizeUrlVariable)
                + "?client_id=backend-test&redirect_uri=http://127.0.0.1/&scope=" + Uri.EscapeDataString(scope));
            request.AllowAutoRedirect = false;
            using (var response = request.GetResponse())
            {
                return client.GetAutorizationToken(Regex.Match(response.Headers["Location"], "code=(\\w+)").Groups[1].Value).RefreshToken;
            }
        }
    }

    /// <summary>
    /// Dropbox against the stand-in Dropbox API, signed in through the stand-in sign-in service.
    /// </summary>
    public class DropboxStorageTests : StorageTests
    {
        private static readonly IDropboxOAuthCredentials DropboxCredentials = OAuthorizationFactory.CreateDropboxOAuthCredentials(
            Encoding.UTF8.GetBytes("backend-test"), Encoding.UTF8.GetBytes("backend-secret"));

        protected override IOAuthorizationCredentials Credentials => DropboxCredentials;

        private static readonly Lazy<string> RefreshToken = new Lazy<string>(() =>
            GoogleDriveStorageTests.SignIn(OAuthorizationFactory.CreateDropboxAuthorization2Client(DropboxCredentials, null), "DROPBOX_AUTH_URL", ""));

        private string _refreshToken;

        protected override ICloudConfig Config(bool wrongPassword = false) => new DropboxCloudConfig
        {
            Path = "/" + Folder, RefreshToken = wrongPassword ? "refused" : _refreshToken ?? RefreshToken.Value
        };



        [Fact]
        public void UploadsALargeFileInASessionAndListsPageByPage()
        {
            var file = Path.Combine(Path.GetTempPath(), Folder + ".bak");
            var content = Enumerable.Range(0, CloudConsts.BufferSize * 2 + 3000).Select(i => (byte)(i % 251)).ToArray();
            File.WriteAllBytes(file, content);
            var provider = WithFiles("a.bak", "b.bak", "c.bak");

            Assert.Single(provider.Upload(new[] { file }));
            var uploaded = provider.List().Single(item => item.Name == Folder + ".bak");
            Assert.Equal(content.Length, uploaded.FileSize);
            Assert.Equal(content.Skip(CloudConsts.BufferSize * 2 - 10).Take(2000), provider.ReadBytesFromFile(uploaded, CloudConsts.BufferSize * 2 - 10, 2000));
        }

        [Fact]
        public void ATokenWithoutTheWriteScopeIsRefused()
        {
            _refreshToken = GoogleDriveStorageTests.SignIn(OAuthorizationFactory.CreateDropboxAuthorization2Client(DropboxCredentials, null), "DROPBOX_AUTH_URL", "files.content.read");
            var provider = Provider();
            Assert.Empty(provider.List());
            Assert.Throws<AccessDeniedCloudException>(() => provider.PrepareFolder("y"));
        }
    }
}
