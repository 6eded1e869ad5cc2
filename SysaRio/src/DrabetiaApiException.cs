/*
 * Exception for a failed Drabetia API request that keeps its HTTP status code; every constructor
 * stores the code and appends it to the message.
 */
using System;

namespace SysaRio
{
    public class DrabetiaApiException : Exception
    {
        public int HttpCode { get; }

        public DrabetiaApiException(int httpCode)
            : base(string.Format("DRABETIA API request error (HttpCode={0})", httpCode))
        {
            HttpCode = httpCode;
        }

        /// <summary>
        /// For example, code 401 with message "Login failed" gives "Login failed (HttpCode=401)".
        /// </summary>
        public DrabetiaApiException(int httpCode, string message)
            : base(string.Format("{0} (HttpCode={1})", message, httpCode))
        {
            HttpCode = httpCode;
        }

        public DrabetiaApiException(int httpCode, string message, Exception innerException)
            : base(string.Format("{0} (HttpCode={1})", message, httpCode), innerException)
        {
            HttpCode = httpCode;
        }
    }
}
