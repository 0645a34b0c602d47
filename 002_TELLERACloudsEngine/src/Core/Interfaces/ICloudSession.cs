namespace TELLERA.Clouds.Engine.Core.Interfaces
{
    /// <summary>
    /// Specifies the interface of a cloud session that exposes a typed client.
    /// </summary>
    public interface ICloudSession<out T> : ICloudSession
    {
        /// <summary>
        /// Gets the client.
        /// </summary>
        /// <value>
        /// The client.
        /// </value>
        T Client { get; }
    }
}
