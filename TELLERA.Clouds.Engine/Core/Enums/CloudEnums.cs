namespace TELLERA.Clouds.Engine.Core.Enums
{
    /// <summary>
    /// What a stream context reports of a streamed upload.
    /// </summary>
    public enum CloudResponse
    {
        Started,
        Closed
    }

    /// <summary>
    /// What the writer of a streamed upload asks for: a part, or the end.
    /// </summary>
    public enum CloudWriterCommands
    {
        Upload,
        Close
    }

    public enum CloudProxyType
    {
        None,
        Socks4,
        Socks5,
        HttpConnect
    }
}
