using System;

namespace TELLERA.Clouds.Engine.Core.Interfaces
{
    /// <summary>
    /// The caller's log, which every cloud operation writes its progress and failures to.
    /// </summary>
    public interface ICloudLogger
    {
        void Info(string message);

        void Warning(string message);

        void Warning(Exception exception);

        void Error(string message);
    }
}
