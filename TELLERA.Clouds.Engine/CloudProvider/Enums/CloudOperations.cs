namespace TELLERA.Clouds.Engine.CloudProvider.Enums
{
    public enum CloudOperations
    {
        Upload,
        Download
    }
}
