/*
 * Wraps a deserialized service error in an exception whose message joins the code and text, which
 * are also kept as separate properties.
 */
using TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Classes;
using System;
namespace TELLERA.Clouds.Engine.CloudContexts.GoogleDrive.Exceptions
{
    internal class GoogleCloudServiceException : Exception
    {
        private const string ErrorMessage = "Code: {0}. Message: {1}";
        public int Code { get; }
        public string InternalMessage { get; }
        /// <summary>
        /// Both error and error.Error must be non-null; code 404 with "Not Found" gives "Code: 404.
        /// Message: Not Found".
        /// </summary>
        public GoogleCloudServiceException(GoogleCloudServiceError error) : base(string.Format(ErrorMessage, error.Error.Code, error.Error.Message))
        {
            Code = error.Error.Code;
            InternalMessage = error.Error.Message;
        }
    }
}
