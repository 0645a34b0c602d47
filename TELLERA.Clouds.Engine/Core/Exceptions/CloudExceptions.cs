using System;
using TELLERA.Clouds.Engine.Properties;

namespace TELLERA.Clouds.Engine.Core.Exceptions
{
    /// <summary>
    /// Cloud exception
    /// </summary>
    public class CloudException : Exception
    {
        /// <summary>
        /// Defaults to true. The retry loop in CloudSessionHelper rethrows at once when this is
        /// false.
        /// </summary>
        public bool CanAttempt { get; set;}

        public CloudException(string message, Exception innerException = null) : base(message, innerException)
        {
            CanAttempt = true;
        }
    }

    /// <summary>
    /// There are no more attempt exception
    /// </summary>
    public class NoMoreAttemptCloudException : CloudException
    {
        public NoMoreAttemptCloudException(string message, Exception ex) : 
            base(String.Format(Resources.CloudConnectionHelper_DoInAttempts_There_are_no_more_attempts_, message), ex)
        {
            // NoMoreAttemptCloudException, UnknownCloudException, AbortCloudException and the
            // other subclasses here set CanAttempt to false. Only a plain CloudException stays
            // retryable.
            CanAttempt = false;
        }
    }

    /// <summary>
    /// Unknown error had occurred cloud exception
    /// </summary>
    public class UnknownCloudException : CloudException
    {
        public UnknownCloudException(Exception innerException) : 
            base(Resources.CloudConnectionHelper_DoInAttempt_Unknown_error_occurred_during_attempts, innerException)
        {
            CanAttempt = false;
        }
    }

    /// <summary>
    /// Uses for terminate attempts
    /// </summary>
    public class AbortCloudException : CloudException
    {
        public AbortCloudException() : base(@"Operation aborted")
        {
            // AbortCloudException cannot be retried, so an abort raised inside an action is not
            // retried either.
            CanAttempt = false;
        }

        public AbortCloudException(String message) : base(message)
        {
            CanAttempt = false;
        }
    }

    /// <summary>
    /// Uses for terminate attempts, when operation does not have permissions to destination folder
    /// </summary>
    public class AccessDeniedCloudException : CloudException
    {
        public AccessDeniedCloudException() : base(@"Access denied")
        {
            // AccessDeniedCloudException is also caught by type and rethrown directly by
            // DoInAttempt, whatever CanAttempt holds.
            CanAttempt = false;
        }

        public AccessDeniedCloudException(Exception innerException) : base("Access denied", innerException)
        {
            CanAttempt = false;
        }


        public AccessDeniedCloudException(string message) : base(message)
        {
            CanAttempt = false;
        }
    }

    /// <summary>
    /// Attempt to create <seealso cref="CloudException"/>, when the file already exists
    /// </summary>
    public class FileAlreadyExistsCloudException : CloudException
    {
        /// <summary>
        /// Create <seealso cref="CloudException"/> when the file already exists
        /// </summary>
        /// <param name="fileName">File name</param>
        public FileAlreadyExistsCloudException(String fileName) : base(String.Format(Resources.File_already_exists, fileName))
        {
            CanAttempt = false;
        }
    }

    /// <summary>
    /// Unknown local access token
    /// </summary>
    public class UnknownTokenCloudException : CloudException
    {
        /// <summary>
        /// Unknown local access token (need to open instance)
        /// </summary>
        /// <param name="token">Token</param>
        public UnknownTokenCloudException(Int32 token) : base(String.Format(Resources.UnknownToken, token))
        {
            CanAttempt = false;
        }
    }

    /// <summary>
    /// Can not use seek or other method to change stream position
    /// </summary>
    public class StreamPositionCloudException : CloudException
    {
        /// <summary>
        /// With a null message, the localized stream-position text is used instead.
        /// </summary>
        public StreamPositionCloudException(String message = null) : base(message ?? Resources.StreamPositionException)
        {
            CanAttempt = false;
        }
    }
}
