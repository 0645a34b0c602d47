/*
 * Two ICloudLogger implementations: one writes every message to System.Diagnostics.Trace whatever
 * its level, the other throws NotImplementedException from every method.
 */
using TELLERA.Clouds.Engine.Core.Interfaces;
using System;
using System.Diagnostics;

namespace TELLERA.Clouds.Engine.Core.Helpers
{
    /// <summary>
    /// Empty logger stub
    /// </summary>
    public class EmptyLoggerStub: ICloudLogger
    {
        public void Info(string message)
        {
            Trace.WriteLine(message);
        }

        public void Warning(string message)
        {
            Trace.WriteLine(message);
        }

        public void Warning(Exception exception)
        {
            // Only the top-level Message is written; inner exceptions and the stack trace are not.
            Trace.WriteLine(exception.Message);
        }

        public void Error(string message)
        {
            Trace.WriteLine(message);
        }
    }

    /// <summary>
    /// Stub with generate exceptions for all methods
    /// </summary>
    internal class LoggerWithException: ICloudLogger
    {
        /// <summary>
        /// Passed to CloudSessionHelper.DoInAttempt, a failed attempt's Warning call throws here,
        /// and the outer catch there turns that into an UnknownCloudException.
        /// </summary>
        public void Info(string message)
        {
            throw new NotImplementedException();
        }

        public void Warning(string message)
        {
            throw new NotImplementedException();
        }

        public void Warning(Exception exception)
        {
            throw new NotImplementedException();
        }

        public void Error(string message)
        {
            throw new NotImplementedException();
        }
    }
}
