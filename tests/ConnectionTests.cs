/*
 * Checks that Connection.GetNewConnection picks the connection class from the form of the string:
 * an RFC parameter string gives an unopened SAP.Connector.SAPConnection that keeps the string, an
 * http URL gives a SoapConnection, and an empty string gives null.
 */
using SAP.Connector;
using Xunit;

namespace SAP.Connector.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ConnectionStringChoosesTheProtocol()
        {
            // An RFC string is served by SAP.Connector.Rfc, which the loader finds by name.
            Connection rfc = Connection.GetNewConnection("ASHOST=localhost SYSNR=00 CLIENT=000 USER=u PASSWD=p");
            Assert.Equal("SAP.Connector.SAPConnection", rfc.GetType().FullName);
            Assert.Equal("ASHOST=localhost SYSNR=00 CLIENT=000 USER=u PASSWD=p", rfc.ConnectionString);
            Assert.False(rfc.IsOpen);

            Assert.IsType<SoapConnection>(Connection.GetNewConnection("http://localhost:8000/sap/bc/soap/rfc?sap-client=000"));
            Assert.Null(Connection.GetNewConnection(""));
        }
    }
}
