using System;
using System.Net;
using TELLERA.OAuthorization.Classes;
using TELLERA.OAuthorization.Interfaces;

namespace TELLERA.OAuthorization
{
    public static class OAuthorizationFactory
    {
        public static IDropboxOAuthCredentials CreateDropboxOAuthCredentials(byte[] id, byte[] secret)
        {
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }
            
            if (secret == null)
            {
                throw new ArgumentNullException(nameof(secret));
            }

            return new DropboxOAuthCredentials {Id = id, Secret = secret};
        }

        public static IGoogleDriveOAuthCredentials CreateGoogleDriveOAuthCredentials(byte[] id, byte[] secret)
        {
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }
            
            if (secret == null)
            {
                throw new ArgumentNullException(nameof(secret));
            }

            return new GoogleDriveOAuthCredentials {Id = id, Secret = secret};
        }

        public static IOAuthorization2Client CreateDropboxAuthorization2Client(
            IOAuthorizationCredentials credentials, 
            IWebProxy proxy)
        {
            return new DropBoxOAuthorization2Client(credentials, proxy);
        }

        public static IOAuthorization2Client CreateGoogleAuthorization2Client(
            IOAuthorizationCredentials credentials, 
            IWebProxy proxy)
        {
            return new GoogleOAuthorization2Client(credentials, proxy);
        }
    }
}
