using System;
using System.Net;

namespace TELLERA.OAuthorization.Classes
{
    public class HttpException : Exception
    {
        private const string ErrorMessage = "Code: {0}. Message: {1}";

        public HttpException(HttpWebResponse response, string jsonText = "")
            : base(string.Format(
                ErrorMessage, 
                (int)response.StatusCode,
                response.StatusDescription + ". " + jsonText))
        {
            Code = response.StatusCode;
        }

        public HttpException(HttpStatusCode code, string message, string jsonText = "")
            : base(string.Format(
                ErrorMessage, 
                (int)code,
                message + ". " + jsonText))
        {
            Code = code;
        }

        public HttpStatusCode Code { get; }
    }
}
