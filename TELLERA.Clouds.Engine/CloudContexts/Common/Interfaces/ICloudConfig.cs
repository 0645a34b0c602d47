namespace TELLERA.Clouds.Engine.CloudContexts.Common.Interfaces
{
    /// <summary>
    /// The settings of one storage; the factories pick the storage type from the config's type.
    /// </summary>
    public interface ICloudConfig
    {
    }
}
