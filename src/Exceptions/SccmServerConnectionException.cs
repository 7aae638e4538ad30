/*
 * Wraps a COM failure while connecting a WMI scope; ConnectToSccmServer turns it into false, while
 * GetAllSccmPrograms lets it reach the caller.
 */
using System;

namespace BraviDor.SccmConnector.Exceptions
{
    public class SccmServerConnectionException : Exception
    {
        public SccmServerConnectionException() {}

        public SccmServerConnectionException(string message) : base(message) { }

        public SccmServerConnectionException(string message, Exception innerException) : base(message, innerException) { }
    }
}
