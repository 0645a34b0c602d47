namespace TELLERA.OAuthorization.Interfaces
{
    public interface IGoogleDriveOAuthCredentials : IOAuthorizationCredentials
    {
    }
}
