using System;

namespace TELLERA.Clouds.Engine.Core.Interfaces
{
    /// <summary>
    /// A connection to a storage server; Execute connects and disconnects around an action unless
    /// the session is already connected.
    /// </summary>
    public interface ICloudSession
    {
        bool Connect();

        void Disconnect();

        bool IsConnected { get; }

        void Execute(Action action, bool useAttempt = false);

        T Execute<T>(Func<T> action, bool useAttempt = false);

        void Break();

        bool UseAttemptShortlist { get; set; }

        event Action<Exception> ConnectionAttempt;
    }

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
