using SmartAssembly.Attributes;

namespace TELLERA.OAuthorization.Enums
{
    [DoNotObfuscateType]
    public enum OAuthCompliantType
    {
        Dropbox = 0,
        Google = 1
    }
}
