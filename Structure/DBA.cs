using System;

namespace Structure
{
    /// <summary>
    /// event arguments for all dba events
    /// </summary>
    public class DBAEventArgs : EventArgs
    {
        /// <summary>
        /// message code telling what kind of message is send
        /// </summary>
        public int MessageCode { get; internal set; }

        /// <summary>
        /// code used for detailled information about e.g. an error code
        /// </summary>
        public int DetailCode { get; internal set; }

        /// <summary>
        /// text describing message event
        /// </summary>
        public string Message { get; internal set; }

        /// <summary>
        /// dba methode invoking the error
        /// </summary>
        public string MethodeName { get; internal set; }

        /// <summary>
        /// exception caught
        /// </summary>
        public Exception ThrownException { get; internal set; }

        /// <summary>
        /// tag field to add additional information
        /// </summary>
        public object Tag { get; internal set; }
    }

    /// <summary>
    /// Exception that carries only a message, with no inner exception or extra data.
    /// </summary>
    public class ReferenceNotFoundException : Exception
    {
        /// <summary>
        /// The message is passed unchanged to the base Exception.
        /// </summary>
        public ReferenceNotFoundException(string message)
            : base(message)
        {
        }
    }
}
