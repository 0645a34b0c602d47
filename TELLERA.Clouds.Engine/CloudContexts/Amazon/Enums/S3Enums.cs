namespace TELLERA.Clouds.Engine.CloudContexts.Amazon.Enums
{
    public enum S3Protocol
    {
        Https,
        Http
    }

    /// <summary>
    /// The storage class that uploads ask for.
    /// </summary>
    public enum S3StorageClassType
    {
        Standard,
        ReducedRedundancy,
        StandardInfrequentAccess
    }
}
