using TELLERA.OAuthorization.Interfaces;

namespace TELLERA.OAuthorization.Classes
{
    internal class DropboxOAuthCredentials : IDropboxOAuthCredentials
    {
        public byte[] Id { get; set; }
        public byte[] Secret { get; set; }
    }
}
