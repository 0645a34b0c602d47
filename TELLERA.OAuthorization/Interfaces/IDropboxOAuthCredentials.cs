namespace TELLERA.OAuthorization.Interfaces
{
    public interface IDropboxOAuthCredentials : IOAuthorizationCredentials
    {
    }
}
