/*
 * Connects SAP clients to a web endpoint by URL and keeps a server session through a session_mode
 * query parameter. The connection string is split into a UriBuilder and a case-insensitive query
 * dictionary, and user and password are lifted from query keys into the builder. Before each call,
 * BeforeCall moves a small state machine forward: the first call sends session_mode=1, the second
 * removes it, and later calls leave the URL as it is. CloseResources pings the last used client
 * while in shuttingDown mode, then returns to uninitialized, as setting ConnectionString also
 * does.
 */
using System;
using System.Net;
using System.Text;
using System.Collections.Specialized;
namespace SAP.Connector
{
    #region SoapConnection

    /// <summary>
    /// Summary for SoapConnection
    /// 
    /// The SOAPConnection class is used for creating connections to Web AS 6.10 and higher.
    /// The URI string describes the location and server settings.
    /// 
    /// ConnectionString parameters
    /// Supported Protocols 
    ///   http, https
    /// Host Address
    ///   IPv4 IP address
    ///   DNS hostname
    ///   NetBIOS name
    /// Required Query Parameters
    ///   service=*            Port of SAPMetaFrame and SAPlogonService
    /// Additional Parameters (BasicAuth.)
    /// 
    ///   username             (default set on connection level, may be overwritten with 
    ///                        parameter on method call level, see parameters for 
    ///                        method call)      
    ///   password
    ///   client               defines the client, the user should login to 
    ///   language             defines the language, the user should login in
    /// </summary>
    [Serializable]
    public class SoapConnection : Connection
    {
        /// <summary>
        /// Holds scheme, host, port, path and credentials; its query is rewritten from queryString
        /// whenever a URL is built.
        /// </summary>
        private UriBuilder uriBuilder;
        private SoapConnection.QueryString queryString;
        /// <summary>
        /// Client of the most recent call; CloseResources pings through it and does nothing more if
        /// no call was ever made.
        /// </summary>
        private SAPClient lastClient;
        /// <summary>
        /// Starts uninitialized so that the first call opens a new session.
        /// </summary>
        private SoapConnection.Mode mode = SoapConnection.Mode.uninitialized;

        /// <summary>
        /// Creates a connection from a connection string.
        /// </summary>
        public SoapConnection(string connString) : base()
        {
            // An empty string gives a default UriBuilder; a null string skips that branch and goes
            // to the UriBuilder constructor.
            ConnectionString = connString;
        }

        /// <summary>
        /// Creates a connection for the given destination.
        /// </summary>
        /// <param name="dest"></param>
        public SoapConnection(IDestination dest)
            : base(dest)
        {
            // The URL itself starts empty; the destination is passed only to the base class.
            ConnectionString = "";
        }

        public SoapConnection() : base()
        {
            ConnectionString = "";
        }

        /// <summary>
        /// See class documentation.
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                // PrepareSAPClient may have changed the query, for example session_mode, so it is
                // copied back before the string is built.
                uriBuilder.Query = queryString.ToString();
                return uriBuilder.ToString();
            }
            set
            {
                ParseUrl(value);
                // A new URL always starts a new session on the next call.
                mode = SoapConnection.Mode.uninitialized;
            }
        }

        private void ParseUrl(string url)
        {
            if (url == "")
            {
                uriBuilder = new UriBuilder();
                queryString = new SoapConnection.QueryString("");
            }
            else
            {
                uriBuilder = new UriBuilder(url);
                queryString = new SoapConnection.QueryString(uriBuilder.Query);
                // "password" wins over "sap-password" and "username" over "sap-user". For example,
                // ?sap-user=u&password=p gives UserName u and Password p. The keys also stay in
                // the query dictionary.
                string password = queryString["password"];
                if (password == null)
                    password = queryString["sap-password"];
                if (password != null)
                    uriBuilder.Password = password;
                string username = queryString["username"];
                if (username == null)
                    username = queryString["sap-user"];
                if (username != null)
                    uriBuilder.UserName = username;
            }
        }

        public override bool IsOpen
        {
            get { return mode != SoapConnection.Mode.uninitialized; }
        }

        protected override void CloseResources()
        {
            if (lastClient != null)
            {
                // The ping runs while mode is shuttingDown, so if it goes through BeforeCall it is
                // sent with session_mode=2.
                mode = SoapConnection.Mode.shuttingDown;
                try
                {
                    lastClient.Ping();
                }
                catch (Exception ex)
                {
                    // A failed ping is only traced, and the state is reset anyway.
                    NCoTrace.WriteError("Couldn't do RFC_PING to close session state: " + ex.Message);
                }
            }
            // Closed: the next call opens a new session with session_mode=1.
            mode = SoapConnection.Mode.uninitialized;
        }

        protected internal override void BeforeCall(SAPClient sapclient)
        {
            base.BeforeCall(sapclient);
            // Kept so that CloseResources can end the session with the same client.
            lastClient = sapclient;

            // There is no running case, so from the second call on the query keeps session_mode
            // removed.
            switch (mode)
            {
                case SoapConnection.Mode.uninitialized:
                    PrepareSAPClient(sapclient, "1");
                    mode = SoapConnection.Mode.firstNormalCall;
                    break;
                case SoapConnection.Mode.firstNormalCall:
                    PrepareSAPClient(sapclient, null);
                    mode = SoapConnection.Mode.running;
                    break;
                case SoapConnection.Mode.shuttingDown:
                    PrepareSAPClient(sapclient, "2");
                    break;
            }
        }

        private string GetUrlWithoutUserPassword()
        {
            // Unlike the ConnectionString getter, this builds the URL by hand and leaves out
            // UserName and Password.
            uriBuilder.Query = queryString.ToString();
            StringBuilder builder = new StringBuilder();
            builder.Append(uriBuilder.Scheme);
            builder.Append(@"://");
            builder.Append(uriBuilder.Host);
            if (uriBuilder.Port != -1)
            {
                builder.Append(":");
                builder.Append(uriBuilder.Port);
            }
            // Adds a separator when the path lacks a leading slash.
            if (uriBuilder.Path.Length != 0 && uriBuilder.Path[0] != '/')
                builder.Append('/');
            builder.Append(uriBuilder.Path);
            builder.Append(uriBuilder.Query);
            builder.Append(uriBuilder.Fragment);
            return builder.ToString();
        }

        private void PrepareSAPClient(SAPClient client, string sessionMode)
        {
            if (sessionMode != null)
                queryString["session_mode"] = sessionMode;
            else
                queryString.Remove("session_mode");

            client.Url = GetUrlWithoutUserPassword();

            // Credentials the client already has are kept, and both a user name and a password are
            // needed to add new ones.
            if (client.Credentials == null && uriBuilder.UserName.Length > 0 && uriBuilder.Password.Length > 0)
            {
                client.Credentials = new NetworkCredential(uriBuilder.UserName, uriBuilder.Password);
            }

            client.PreAuthenticate = true;
        }

        internal class QueryString : StringDictionary
        {
            public QueryString(string queryString)
            {
                // Strings of two characters or fewer, such as "?" or "?a", give an empty
                // dictionary. A leading '?' from UriBuilder.Query is dropped.
                if (queryString.Length <= 2)
                    return;
                if (queryString[0] == '?')
                    queryString = queryString.Substring(1);
                foreach (string pair in queryString.Split(new char[1] { '&' }))
                {
                    string[] keyAndValue = pair.Split(new char[1] { '=' });
                    // Pairs such as "a=b=c" or "flag" are skipped. StringDictionary lowercases
                    // keys and Add throws on a duplicate, so "?x=1&X=2" throws.
                    if (keyAndValue.Length == 2)
                        this.Add(keyAndValue[0], keyAndValue[1]);
                }
            }

            public QueryString()
            {
            }

            public override string ToString()
            {
                if (this.Count == 0)
                    return "";
                StringBuilder stringBuilder = new StringBuilder();
                foreach (System.Collections.DictionaryEntry dictionaryEntry in this)
                    stringBuilder.AppendFormat("{0}={1}&", dictionaryEntry.Key, dictionaryEntry.Value);
                // Drops the trailing '&'. For example, {a=1, b=2} gives "a=1&b=2", in the
                // dictionary's enumeration order.
                stringBuilder.Remove(stringBuilder.Length - 1, 1);
                return stringBuilder.ToString();
            }
        }

        private enum Mode
        {
            /// <summary>
            /// BeforeCall moves uninitialized to firstNormalCall and firstNormalCall to running.
            /// CloseResources sets shuttingDown and then uninitialized again.
            /// </summary>
            uninitialized,
            firstNormalCall,
            running,
            shuttingDown,
        }
    }

    #endregion
}
