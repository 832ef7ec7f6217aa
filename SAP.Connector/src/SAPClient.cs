using System;
using System.Collections;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using SAP.Connector.Design;

namespace SAP.Connector
{
    /// <summary>
    /// Base of the proxies that call function modules. The proxy's RfcMethod methods hand their
    /// calls to SAPInvoke (and its Begin/End pair), tRfcInvoke or qRfcInvoke; over a SoapConnection
    /// they go out as SOAP, over any other connection through the RFC library.
    /// </summary>
    [Designer(typeof(SAPClientDesigner))]
    [WebServiceBinding(Name = "SAPClient", Namespace = "urn:sap-com:document:sap:rfc:functions")]
    public abstract class SAPClient : SoapHttpClientProtocol, IListSource
    {
        private Connection connection = null;
        private SAPServerBase callbackServer = null;
        private IRfcClient rfcClient = null;

        /// <summary>
        /// Reads the SAP/Connector section before the first proxy is made: under Mono the web
        /// services base replaces the configuration system with one that no longer finds it.
        /// </summary>
        static SAPClient()
        {
            Config config = Config.Instance;
        }

        protected SAPClient()
        {
        }

        /// <summary>
        /// Takes its connection from Connection.GetConnection, pooled when auto pooling is on.
        /// </summary>
        protected SAPClient(string connectionString)
        {
            connection = Connection.GetConnection(connectionString);
        }

        [Category("SAP"), Description("The connection the calls of this proxy use.")]
        public Connection Connection
        {
            get { return connection; }
            set { connection = value; }
        }

        /// <summary>
        /// The server whose RfcMethod methods serve the backend's callbacks during a call.
        /// </summary>
        [Category("SAP"), DefaultValue(null), Description("The server that serves callbacks from the SAP system.")]
        public SAPServerBase CallbackServer
        {
            get { return callbackServer; }
            set { callbackServer = value; }
        }

        /// <summary>
        /// One RFC client for the proxy, so that a Begin call and its End meet the same instance.
        /// </summary>
        private IRfcClient RfcClient
        {
            get
            {
                if (rfcClient == null)
                    rfcClient = RfcConnectorLoader.GetRfcClient();
                return rfcClient;
            }
        }

        private bool IsSoap
        {
            get { return connection is SoapConnection; }
        }

        private void BeforeCall()
        {
            if (connection != null)
                connection.BeforeCall(this);
        }

        /// <summary>
        /// Calls the function module of the proxy method named method with its input arguments and
        /// returns its output arguments in the order of the method's parameters.
        /// </summary>
        protected object[] SAPInvoke(string method, object[] args)
        {
            BeforeCall();
            if (IsSoap)
                return Invoke(method, args);
            return RfcClient.RfcInvoke(this, method, args);
        }

        protected IAsyncResult BeginSAPInvoke(string method, object[] args, AsyncCallback callback, object asyncState)
        {
            BeforeCall();
            if (IsSoap)
                return BeginInvoke(method, args, callback, asyncState);
            return RfcClient.BeginRfcInvoke(this, method, args, callback, asyncState);
        }

        protected object[] EndSAPInvoke(IAsyncResult asyncResult)
        {
            if (IsSoap)
                return EndInvoke(asyncResult);
            return RfcClient.EndRfcInvoke(this, asyncResult);
        }

        /// <summary>
        /// Sends the call as a tRFC under the given TID; the backend runs it once per TID.
        /// </summary>
        protected void tRfcInvoke(string method, object[] args, RfcTID tid)
        {
            BeforeCall();
            RfcClient.tRfcInvoke(this, method, args, tid);
        }

        /// <summary>
        /// Puts the call into the backend's queue named in qItem.
        /// </summary>
        protected void qRfcInvoke(string method, object[] args, RfcQueueItem qItem)
        {
            BeforeCall();
            RfcClient.qRfcInvoke(this, method, args, qItem);
        }

        /// <summary>
        /// Tells the backend that the transaction of tid is done, so it may forget the TID.
        /// </summary>
        public void ConfirmTID(RfcTID tid)
        {
            BeforeCall();
            RfcClient.ConfirmTID(this, tid);
        }

        /// <summary>
        /// Calls RFC_PING.
        /// </summary>
        [RfcMethod(AbapName = "RFC_PING")]
        [SoapDocumentMethod("urn:sap-com:document:sap:rfc:functions:RFC_PING",
            RequestNamespace = "urn:sap-com:document:sap:rfc:functions", RequestElementName = "RFC_PING",
            ResponseNamespace = "urn:sap-com:document:sap:rfc:functions", ResponseElementName = "RFC_PING.Response")]
        public void Ping()
        {
            SAPInvoke("Ping", new object[0]);
        }

        /// <summary>
        /// Stops the tables among args from raising change events while a call fills them.
        /// </summary>
        public void TurnOffChangeNotification(object[] args)
        {
            if (args == null) return;
            foreach (object o in args)
            {
                SAPTable table = o as SAPTable;
                if (table != null)
                    table.ChangeNotification = false;
            }
        }

        /// <summary>
        /// Turns change notification of the tables among args back on, on the control's thread, so
        /// the controls bound to them refresh.
        /// </summary>
        public void RefreshBoundTables(object[] args, Control control)
        {
            if (args == null) return;
            if (control != null && control.InvokeRequired)
            {
                control.Invoke(new RefreshHandler(RefreshBoundTables), new object[] { args, null });
                return;
            }
            foreach (object o in args)
            {
                SAPTable table = o as SAPTable;
                if (table != null)
                    table.ChangeNotification = true;
            }
        }

        private delegate void RefreshHandler(object[] args, Control control);

        #region IListSource

        bool IListSource.ContainsListCollection
        {
            get { return false; }
        }

        IList IListSource.GetList()
        {
            return new SAPClientPseudoList(this);
        }

        #endregion
    }
}
