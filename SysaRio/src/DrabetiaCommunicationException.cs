/*
 * Signals that the remote service could not be reached; the parameterless constructor supplies a
 * default message, the others pass theirs to Exception.
 */
using System;

namespace SysaRio
{
    public class DrabetiaCommunicationException : Exception
    {
        public DrabetiaCommunicationException() : base("Unable to contact DRABETIA Api")
        {
        }

        public DrabetiaCommunicationException(string message) : base(message)
        {
        }

        public DrabetiaCommunicationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
