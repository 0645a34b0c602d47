using TELLERA.OAuthorization.Interfaces;

namespace TELLERA.OAuthorization.Classes
{
    internal class GoogleDriveOAuthCredentials : IGoogleDriveOAuthCredentials
    {
        public byte[] Id { get; set; }
        public byte[] Secret { get; set; }
    }
}
