using System;

namespace SAP.Connector
{
    /// <summary>
    /// Specialized interface for RfcXXXClient objects.
    /// </summary>
    public interface IRfcClient
    {
        /// <summary>
        /// Request synchronous invocation of the function module with the specified function module parameters.
        /// </summary>
        /// <param name="proxy">The SAPClient uses this connection factory</param>
        /// <param name="method">function module name</param>
        /// <param name="methodParamsIn">function module parameters, can be only IN params</param>
        /// <returns>function module parameters, the rest of output params</returns>
        object[] RfcInvoke (SAPClient proxy, string method, object[] methodParamsIn) ;

        /// <summary>
        /// qRFC function
        /// Request asynchronous invocation of the function module using qRFC
        /// Attention: the TID and the qRFC queue name are determined and may not be changed by the application!
        /// After that you are to notiy qRFC status of the TID and QRFC name using RfcTransactionalState interface
        /// </summary>
        /// <param name="proxy">The SAPClient uses this connection factory</param>
        /// <param name="method">function module name</param>
        /// <param name="methodParamsIn">function module parameters, can be only IN params</param>
        /// <param name="qItem">qRFC queue item</param>
        void qRfcInvoke (SAPClient proxy, string method, object[] methodParamsIn, RfcQueueItem qItem) ;

        /// <summary>
        /// tRFC function
        /// Request asynchronous Stateless/Transactional invocation of the function module using tRFC
        /// Attention: the TID is determined and may not be changed by the application!
        /// After that you are to commit or roll back the sent TID using RfcTransactionalState interface
        /// </summary>   
        /// <param name="proxy">The SAPClient uses this connection factory</param>
        /// <param name="method">function module name</param>
        /// <param name="methodParamsIn">function module parameters, can be only IN params</param>
        void tRfcInvoke (SAPClient proxy, string method, object[] methodParamsIn, RfcTID tid) ;

        /// <summary>
        /// TID confirmation function
        /// Confirms the notification of the outcome of the TID to the SAP System
        /// </summary>
        /// <param name="proxy">The SAPClient uses this connection factory</param>
        /// <param name="tid">The TID to confirm</param>
        void ConfirmTID (SAPClient proxy, RfcTID tid) ;

        /// <summary>
        /// The Begin* method starts an async stateless invocation of the function module.
        /// </summary>
        /// <param name="proxy">The SAPClient uses this connection factory</param>
        /// <param name="method">function module name</param>
        /// <param name="methodParamsIn">function module parameters, can be only IN params</param>
        /// <param name="callback">Callback-Method, will be invoked, when method call is finished</param>
        /// <param name="asyncState">optional async state information</param>
        /// <returns>async result object, to be used with the related End* method and/or AsyncWaitHandle</returns>
        IAsyncResult BeginRfcInvoke (SAPClient proxy, string method, object[] methodParamsIn, AsyncCallback callback, object asyncState) ;

        /// <summary>
        /// The End* method call for an async stateless operation, 
        /// will return the function module parameters and wait for the methods execution to be finished.
        /// </summary>
        /// <param name="proxy">The SAPClient uses this connection factory</param>
        /// <param name="ar">async result object, returned by the related Begin* method call</param>
        /// <returns>function module parameters, the rest of output params</returns>
        object[] EndRfcInvoke (SAPClient proxy, IAsyncResult ar) ;
    }
}
