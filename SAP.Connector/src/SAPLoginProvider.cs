using System;
using System.Web.UI;

namespace SAP.Connector
{
    /// <summary>
    /// Connections for the user of a web page's session. A login form posts sap-user and
    /// sap-password (and sap-client, sap-language where given); the logon joins the destination's
    /// connection string and is kept in the page's Session for the session's later requests.
    /// </summary>
    public sealed class SAPLoginProvider
    {
        private const string SessionKey = "SAP.Connector.SAPLoginProvider:";

        private SAPLoginProvider() { }

        /// <summary>
        /// The connection of this page's session to the configuration's default destination.
        /// </summary>
        public static Connection GetSAPConnection(Page page)
        {
            return GetSAPConnection(page, Config.Instance.GetDestinationByName(null));
        }

        /// <summary>
        /// The connection of this page's session to the destination; null when neither the request
        /// nor the session holds a logon.
        /// </summary>
        public static Connection GetSAPConnection(Page page, IDestination destination)
        {
            string baseString = (destination == null) ? "" : destination.ConnectionString;
            string key = SessionKey + baseString;
            string connString = null;

            string user = page.Request.Form["sap-user"];
            string password = page.Request.Form["sap-password"];
            if (user != null && user.Length > 0 && password != null)
            {
                connString = baseString + " USER=" + user + " PASSWD=" + password;
                string client = page.Request.Form["sap-client"];
                if (client != null && client.Length > 0)
                    connString += " CLIENT=" + client;
                string language = page.Request.Form["sap-language"];
                if (language != null && language.Length > 0)
                    connString += " LANG=" + language;
                page.Session[key] = connString;
            }
            else if (page.Session != null)
            {
                connString = page.Session[key] as string;
            }

            if (connString == null)
                return null;
            return Connection.GetConnection(connString.Trim());
        }
    }
}
