namespace TELLERA.OAuthorization.Interfaces
{
    public interface IOAuthorizationCredentials
    {
        byte[] Id { get; }
        byte[] Secret { get; }
    }
}
