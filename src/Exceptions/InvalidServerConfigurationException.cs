/*
 * Exception thrown when the server exposes no SMS_ProviderLocation instance, so no site code can
 * be read; the facade never catches it.
 */
using System;

namespace BraviDor.SccmConnector.Exceptions
{
    public class InvalidServerConfigurationException : Exception
    {
        public InvalidServerConfigurationException() {}

        public InvalidServerConfigurationException(string message) : base(message) { }

        public InvalidServerConfigurationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
