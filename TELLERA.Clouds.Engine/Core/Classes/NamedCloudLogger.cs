/*
 * Decorator that prefixes each message with the cloud's name and a colon before passing it to the
 * wrapped logger, so name "Disk" and "Done" become "Disk: Done". The exception overload wraps the
 * original as the inner exception of a new one that carries the prefixed message.
 */
using System;
using TELLERA.Clouds.Engine.Core.Interfaces;

namespace TELLERA.Clouds.Engine.Core.Classes
{
    internal class NamedCloudLogger : ICloudLogger
    {
        private readonly ICloudLogger _logger;
        private readonly string _cloudName;

        public NamedCloudLogger(ICloudLogger logger, string cloudName)
        {
            _logger = logger;
            _cloudName = cloudName;
        }

        private string NamedMessage(string message)
        {
            return _cloudName + ": " + message;
        }

        public void Info(string message)
        {
            this._logger.Info(NamedMessage(message));
        }

        public void Warning(string message)
        {
            this._logger.Warning(NamedMessage(message));
        }

        public void Warning(Exception exception)
        {
            this._logger.Warning(new Exception(NamedMessage(exception.Message), exception));
        }

        public void Error(string message)
        {
            this._logger.Error(NamedMessage(message));
        }
    }
}
