namespace TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Enums
{
    public enum GoogleItemType
    {
        File,
        Folder
    }
}
