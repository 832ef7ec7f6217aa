/*
 * Runs RFC servers under an SAPServerHost against the test backend's gateway. Each TestServer
 * registers under the program ID after -a, and TestServer.CallWhenRegistered calls it through the
 * gateway. A reply of "served by" plus that ID shows which server answered. One test walks the
 * host through start, pause, continue, removal and stop. The other restarts the backend and checks
 * that the host's answer from OnServerException decides how the server registers again.
 */
using System;
using System.Diagnostics;
using System.Threading;
using SAP.Connector;
using Xunit;

namespace SAP.Connector.Tests
{
    public class ServerHostTests : IClassFixture<BackendFixture>
    {
        private readonly BackendFixture backend;

        public ServerHostTests(BackendFixture backend)
        {
            this.backend = backend;
        }

        class ReconnectingHost : SAPServerHost
        {
            /// <summary>
            /// Public and mutable, so the test can switch from Reconnect to AutoReconnect between
            /// restarts.
            /// </summary>
            public ActionOnServerException Action = ActionOnServerException.Reconnect;
            public int Exceptions;

            public override ActionOnServerException OnServerException(SAPServer server, Exception e)
            {
                // Counts each server exception reported to the host; the test only needs at least
                // one.
                Exceptions++;
                return Action;
            }
        }

        static void WaitFor(SAPServer server, SAPServerStatus status)
        {
            // Polls every 100 ms up to 100 times, about 10 s. It then asserts, so a timeout fails
            // showing the status it saw.
            for (int i = 0; i < 100 && server.ServerStatus != status; i++)
                Thread.Sleep(100);
            Assert.Equal(status, server.ServerStatus);
        }

        [Fact]
        public void HostStartsPausesContinuesAndStopsItsServers()
        {
            string gw = " -glocalhost -xsapgw" + backend.SystemNumber;
            SAPServerHost host = new SAPServerHost();
            TestServer a = new TestServer("-aHOSTA" + gw, host);
            TestServer b = new TestServer("-aHOSTB" + gw, host);
            // Servers built with the host are added to it; before Start the host reports
            // StartPending.
            Assert.Equal(SAPServerStatus.StartPending, host.ServerHostStatus);

            host.Start();
            Assert.Equal(SAPServerStatus.Running, host.ServerHostStatus);
            Assert.Equal("served by HOSTA", TestServer.CallWhenRegistered(backend.GatewayConnectionString("HOSTA"), 10));
            Assert.Equal("served by HOSTB", TestServer.CallWhenRegistered(backend.GatewayConnectionString("HOSTB"), 10));

            host.Pause();
            Assert.Equal(SAPServerStatus.Paused, host.ServerHostStatus);
            WaitFor(a, SAPServerStatus.Paused);
            WaitFor(b, SAPServerStatus.Paused);
            // While paused, a call to HOSTA fails with RfcCommunicationException.
            Assert.Throws<RfcCommunicationException>(() => TestServer.CallWhenRegistered(backend.GatewayConnectionString("HOSTA"), 0));

            host.Continue();
            Assert.Equal(SAPServerStatus.Running, host.ServerHostStatus);
            Assert.Equal("served by HOSTB", TestServer.CallWhenRegistered(backend.GatewayConnectionString("HOSTB"), 10));

            host.RemoveSAPServer(b);
            Assert.Equal(SAPServerStatus.Stopped, b.ServerStatus);
            // Removing b stops it and leaves a as the host's only component.
            Assert.Single(host.Components);

            host.Stop();
            Assert.Equal(SAPServerStatus.Stopped, host.ServerHostStatus);
            // WaitForExit waits up to 5 s for the host to end after Stop.
            Assert.True(host.WaitForExit(5000));
            host.RemoveAllSAPServers();
            Assert.Empty(host.Components);
        }

        [Fact]
        public void ServerRegistersAgainAfterTheBackendDroppedIt()
        {
            ReconnectingHost host = new ReconnectingHost();
            TestServer server = new TestServer("-aHOSTR -glocalhost -xsapgw" + backend.SystemNumber, host);
            host.Start();
            TestServer.CallWhenRegistered(backend.GatewayConnectionString("HOSTR"), 10);

            backend.Restart();
            Assert.Equal("served by HOSTR", TestServer.CallWhenRegistered(backend.GatewayConnectionString("HOSTR"), 10));
            // The restart dropped the registration. The host was told at least once and, answering
            // Reconnect, the server registered again.
            Assert.True(host.Exceptions >= 1);

            // AutoReconnect waits the reconnect interval (SAP.Connector.SAPServer.ReconnectInterval,
            // at least 10 seconds) before it registers again.
            host.Action = ActionOnServerException.AutoReconnect;
            Stopwatch watch = Stopwatch.StartNew();
            backend.Restart();
            TestServer.CallWhenRegistered(backend.GatewayConnectionString("HOSTR"), 20);
            // The bound is 9.5 s rather than 10 s, leaving a half-second margin on the wait.
            Assert.True(watch.Elapsed.TotalSeconds >= 9.5, watch.Elapsed.ToString());
            host.Stop();
        }
    }
}
