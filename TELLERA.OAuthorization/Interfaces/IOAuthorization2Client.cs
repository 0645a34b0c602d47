using System;
using System.Threading;
using TELLERA.OAuthorization.Classes;

namespace TELLERA.OAuthorization.Interfaces
{
    public interface IOAuthorization2Client
    {
        void StartRefreshTimer();
			
        void StopRefreshTimer();

        string GetAuthorizationCode(CancellationToken cancellationToken);
		
        OAuthToken GetAutorizationToken(string code);

        string RefreshAccessToken(string refreshToken);
		
        event Action AccessTokenExpiredEvent;
    }
}
