namespace SAP.Connector.Rfc
{
    using System;

    #region enum RFC_RC
    /// <summary>
    /// Return codes
    /// </summary>
    public enum RFC_RC
    {
        /// <summary>
        /// Call succeeded
        /// </summary>
        RFC_OK = 0,

        /// <summary>
        /// Internal error in RFC Library
        /// </summary>
        RFC_FAILURE,

        /// <summary>
        /// Values are implicit and count up from 0: RFC_EXCEPTION is 2, RFC_CLOSED is 6 and
        /// RFC_CANCELED is 20. The connection code casts library integers to this enum, so
        /// inserting or reordering members changes their meaning.
        /// </summary>
        RFC_EXCEPTION,

        RFC_SYS_EXCEPTION,

        RFC_CALL,

        RFC_INTERNAL_COM,

        RFC_CLOSED,

        RFC_RETRY,

        /// <summary>
        /// No valid TID in RFC Library
        /// </summary>
        RFC_NO_TID,

        /// <summary>
        /// Execution of the callback function completed
        /// </summary>
        RFC_EXECUTED,

        /// <summary>
        /// Synchronization completed
        /// </summary>
        RFC_SYNCHRONIZE,

        /// <summary>
        /// Execution failure due to insufficient memory
        /// </summary>
        RFC_MEMORY_INSUFFICIENT,

        /// <summary>
        /// Version conflict between the RFC Library and the application
        /// </summary>
        RFC_VERSION_MISMATCH,

        RFC_NOT_FOUND,

        /// <summary>
        /// Requested call is not supported
        /// </summary>
        RFC_CALL_NOT_SUPPORTED,

        /// <summary>
        /// Caller is not a valid owner of the requested connection.
        /// </summary>
        RFC_NOT_OWNER,

        RFC_NOT_INITIALIZED,

        RFC_SYSTEM_CALLED,

        RFC_INVALID_HANDLE,

        RFC_INVALID_PARAMETER,

        /// <summary>
        /// Last member, with value 20.
        /// </summary>
        RFC_CANCELED
    }
    #endregion
}
