using System;
using SAP.Connector.Rfc;

namespace SAP.Connector
{
    /// <summary>
    /// Error reported by the RFC library or the partner system.
    /// </summary>
    [Serializable]
    public class RfcException : Exception
    {
        private RFC_ERROR_GROUP group = RFC_ERROR_GROUP.RFC_ERROR_PROGRAM;
        private string errorCode = "";

        public RfcException(string message) : base(message)
        {
        }

        public RfcException(RFC_ERROR_GROUP group, string key, string message) : base(message)
        {
            this.group = group;
            this.errorCode = key;
        }

        /// <summary>
        /// The error group of the library's error record.
        /// </summary>
        public RFC_ERROR_GROUP ErrorGroup
        {
            get { return group; }
        }

        /// <summary>
        /// The key of the error record; for an ABAP exception, the exception's name.
        /// </summary>
        public string ErrorCode
        {
            get { return errorCode; }
        }
    }

    [Serializable]
    public class RfcLogonException : RfcException
    {
        public RfcLogonException(string key, string message)
            : base(RFC_ERROR_GROUP.RFC_ERROR_LOGON_FAILURE, key, message) { }
    }

    [Serializable]
    public class RfcCommunicationException : RfcException
    {
        public RfcCommunicationException(string key, string message)
            : base(RFC_ERROR_GROUP.RFC_ERROR_COMMUNICATION, key, message) { }
    }

    [Serializable]
    public class RfcSystemException : RfcException
    {
        public RfcSystemException(string key, string message)
            : base(RFC_ERROR_GROUP.RFC_ERROR_SYSTEM_FAILURE, key, message) { }
    }

    /// <summary>
    /// An exception raised by the function module; ErrorCode is its name. A server method throws
    /// it to raise that exception in the caller.
    /// </summary>
    [Serializable]
    public class RfcAbapException : RfcException
    {
        public RfcAbapException(string key, string message)
            : base(RFC_ERROR_GROUP.RFC_ERROR_ABAP_EXCEPTION, key, message) { }
    }

    /// <summary>
    /// A value could not be converted between .NET and RFC.
    /// </summary>
    [Serializable]
    public class RfcMarshalException : Exception
    {
        public RfcMarshalException(string message) : base(message) { }
        public RfcMarshalException(string message, Exception inner) : base(message, inner) { }
    }
}
