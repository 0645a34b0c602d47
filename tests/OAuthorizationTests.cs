using System;
using System.Net;
using System.Text;
using System.Threading;
using TELLERA.OAuthorization;
using TELLERA.OAuthorization.Classes;
using TELLERA.OAuthorization.Interfaces;
using Xunit;

namespace TELLERA.Tests
{
    /// <summary>
    /// Both sign-in clients against the stand-in sign-in service that the README's test command
    /// starts, with the stand-in browser following the sign-in page.
    /// </summary>
    public class OAuthorizationTests
    {
        private static byte[] Bytes(string text) => Encoding.UTF8.GetBytes(text);

        private static IOAuthorization2Client[] Clients(string id = "backend-test", string secret = "backend-secret") => new[]
        {
            OAuthorizationFactory.CreateDropboxAuthorization2Client(OAuthorizationFactory.CreateDropboxOAuthCredentials(Bytes(id), Bytes(secret)), null),
            OAuthorizationFactory.CreateGoogleAuthorization2Client(OAuthorizationFactory.CreateGoogleDriveOAuthCredentials(Bytes(id), Bytes(secret)), null)
        };

        private static string Code(IOAuthorization2Client client) =>
            client.GetAuthorizationCode(new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token);

        [Fact]
        public void CodeIsExchangedForATokenThatRefreshes()
        {
            foreach (var client in Clients())
            {
                var code = Code(client);
                Assert.Matches("^[0-9a-f]{32}$", code);

                var token = client.GetAutorizationToken(code);
                Assert.NotEmpty(token.AccessToken);
                Assert.NotEmpty(token.RefreshToken);
                Assert.Equal(2, token.Expires);

                var accessToken = client.RefreshAccessToken(token.RefreshToken);
                Assert.NotEmpty(accessToken);
                Assert.NotEqual(token.AccessToken, accessToken);
            }
        }

        [Fact]
        public void RefreshTimerRaisesExpiryUntilStopped()
        {
            var client = Clients()[1];
            client.RefreshAccessToken(client.GetAutorizationToken(Code(client)).RefreshToken);
            var expired = new SemaphoreSlim(0);
            client.AccessTokenExpiredEvent += () => expired.Release();

            client.StartRefreshTimer();
            Assert.True(expired.Wait(TimeSpan.FromSeconds(5)));
            client.StopRefreshTimer();
            while (expired.Wait(0)) { }
            Assert.False(expired.Wait(TimeSpan.FromSeconds(3)));
        }

        [Fact]
        public void RefusalsAreReported()
        {
            var error = Assert.Throws<Exception>(() => Code(Clients("stranger")[0]));
            Assert.Contains("Cannot get authorization code: unauthorized_client", error.Message);

            error = Assert.Throws<Exception>(() => Clients()[1].GetAutorizationToken("never-issued"));
            Assert.Equal("Error: invalid_grant. Description: The code or refresh token was not issued to this client.", error.Message);

            var httpError = Assert.Throws<HttpException>(() => Clients(secret: "wrong")[0].RefreshAccessToken("any"));
            Assert.Equal(HttpStatusCode.Unauthorized, httpError.Code);
        }
    }
}
