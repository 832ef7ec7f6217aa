/*
 * Covers the connection pool and the open-connection limit, both driven by the global
 * Config.Instance.ConnectionPool settings, which tests set and put back in finally blocks.
 * SessionAndCalls reads the logon session and its call count from STFC_CONNECTION's reply; that is
 * how the tests tell whether a pooled connection kept its context. PooledIsOpen asks the pool for
 * a connection and reports whether it arrived open. Capacity and idle limits come from
 * tests/App.config.
 */
using System;
using System.Threading;
using SAP.Connector;
using Xunit;

namespace SAP.Connector.Tests
{
    public class PoolTests : IClassFixture<BackendFixture>
    {
        private readonly BackendFixture backend;

        public PoolTests(BackendFixture backend)
        {
            this.backend = backend;
        }

        /// <summary>
        /// The logon session and the calls in its context, as STFC_CONNECTION's RESPTEXT names them.
        /// </summary>
        static string SessionAndCalls(TestProxy proxy)
        {
            string echotext, resptext;
            proxy.StfcConnection("x", out echotext, out resptext);
            int at = resptext.IndexOf("SESSION=");
            // Takes the text from "SESSION=" up to, not including, " CLIENT=". For a reply "...
            // SESSION=S1 CALLS=2 CLIENT=000" the result is "SESSION=S1 CALLS=2". If either marker
            // is missing, IndexOf returns -1 and Substring throws.
            return resptext.Substring(at, resptext.IndexOf(" CLIENT=") - at);
        }

        static bool PooledIsOpen(string connectionString)
        {
            Connection conn = Connection.GetConnectionFromPool(connectionString);
            // IsOpen is read before Close, so it reflects the state in which the pool handed the
            // connection out.
            bool open = conn.IsOpen;
            conn.Close();
            return open;
        }

        [Fact]
        public void DisposedConnectionsComeBackFromThePool()
        {
            Config.Instance.ConnectionPool.UseAutoPooling = true;
            try
            {
                TestProxy first = new TestProxy(backend.ConnectionString);
                SessionAndCalls(first);
                // After two calls the reply ends in CALLS=2. Removing that leaves "SESSION=S1 ",
                // ready for another count to be appended.
                string session = SessionAndCalls(first).Replace("CALLS=2", "");
                first.Connection.Dispose();

                // The context was cleaned for the pool: same logon session, calls counted anew.
                TestProxy second = new TestProxy(backend.ConnectionString);
                // Disposing with auto pooling returned the connection. The next proxy's first call
                // shows the same session, counted from CALLS=1.
                Assert.Equal(session + "CALLS=1", SessionAndCalls(second));

                Config.Instance.ConnectionPool.KeepContext = true;
                second.Connection.Dispose();
                TestProxy third = new TestProxy(backend.ConnectionString);
                // With KeepContext the context survives: the call made through second still
                // counts, so third's call is the second, CALLS=2.
                Assert.Equal(session + "CALLS=2", SessionAndCalls(third));
                third.Connection.Dispose();

                Connection.RemoveConnectionsFromPool(backend.ConnectionString);
                // After removal, the pool hands out a connection that is not open.
                Assert.False(PooledIsOpen(backend.ConnectionString));
            }
            finally
            {
                // Config.Instance is shared by all tests, so these flags are reset even if an
                // assertion fails.
                Config.Instance.ConnectionPool.UseAutoPooling = false;
                Config.Instance.ConnectionPool.KeepContext = false;
            }
        }

        [Fact]
        public void PoolEvictsTheLongestIdleAndClosesIdleConnections()
        {
            // tests/App.config: MaxCapacity 2, MaxIdleTime 2 s, CleanupInterval 1 s.
            string[] strings = { backend.ConnectionString.Replace("LANG=EN", "LANG=DE"),
                backend.ConnectionString.Replace("LANG=EN", "LANG=FR"), backend.ConnectionString.Replace("LANG=EN", "LANG=IT") };
            // The three connection strings differ only in LANG. With MaxCapacity 2, returning the
            // third evicts the longest idle, strings[0], while strings[1] stays open.
            foreach (string s in strings)
            {
                Connection conn = Connection.GetNewConnection(s);
                conn.Open();
                Connection.ReturnConnection(conn);
            }
            Assert.False(PooledIsOpen(strings[0]));
            Assert.True(PooledIsOpen(strings[1]));

            Connection idle = Connection.GetNewConnection(strings[2]);
            idle.Open();
            Connection.ReturnConnection(idle);
            // 4.5 s outlasts MaxIdleTime 2 s plus one CleanupInterval of 1 s, so a cleanup pass
            // has closed the idle connection by the time of the check.
            Thread.Sleep(4500);
            Assert.False(PooledIsOpen(strings[2]));
        }

        [Fact]
        public void MaxOpenConnectionsMakesAnotherOpenWait()
        {
            Config.Instance.ConnectionPool.MaxOpenConnections = 1;
            try
            {
                SAPConnection first = new SAPConnection(backend.ConnectionString);
                first.Open();
                SAPConnection second = new SAPConnection(backend.ConnectionString);
                Thread opener = new Thread(() => second.Open());
                opener.Start();
                // Join(500) returning false means the thread is still inside Open, waiting under
                // the limit of 1.
                Assert.False(opener.Join(500));
                Assert.False(second.IsOpen);

                first.Close();
                // Closing first frees the one slot, so the waiting Open must finish within 5 s.
                Assert.True(opener.Join(5000));
                Assert.True(second.IsOpen);
                second.Close();

                // A negative limit is none, also for a connection from the auto pool.
                Config.Instance.ConnectionPool.MaxOpenConnections = -1;
                Config.Instance.ConnectionPool.UseAutoPooling = true;
                Thread getter = new Thread(() => Connection.GetConnection(backend.ConnectionString.Replace("LANG=EN", "LANG=ES")));
                // A background thread cannot keep the test process alive if GetConnection hangs.
                getter.IsBackground = true;
                getter.Start();
                Assert.True(getter.Join(5000));
            }
            finally
            {
                // Restored to 0, with auto pooling off, for the other tests.
                Config.Instance.ConnectionPool.MaxOpenConnections = 0;
                Config.Instance.ConnectionPool.UseAutoPooling = false;
            }
        }

        [Fact]
        public void DestinationsOpenConnectionsAndTheirPooledOnesAreRemoved()
        {
            Destination dest = new Destination();
            dest.AppServerHost = "localhost";
            dest.SystemNumber = short.Parse(backend.SystemNumber);
            dest.Username = BackendFixture.User;
            dest.Password = BackendFixture.Password;
            Connection conn = Connection.GetConnection(dest);
            conn.Open();
            Assert.True(conn.IsOpen);
            // The destination is expected to be locked once a connection made from it is open.
            Assert.True(dest.Locked);

            Connection.ReturnConnection(conn);
            // Removing by destination makes the pool hand out a closed connection next.
            Connection.RemoveConnectionsFromPool(dest);
            Connection next = Connection.GetConnectionFromPool(dest);
            Assert.False(next.IsOpen);

            ConfigDestination dev = Config.Instance.GetDestinationByName("DEV");
            short systemNumber = dev.SystemNumber;
            // The configured DEV destination is pointed at the test backend's system number and
            // restored in finally, since it is shared configuration.
            dev.SystemNumber = dest.SystemNumber;
            try
            {
                SAPConnection fromConfig = new SAPConnection(dev.ConnectionString);
                fromConfig.Open();
                Assert.True(fromConfig.IsOpen);
                fromConfig.Close();
            }
            finally
            {
                dev.SystemNumber = systemNumber;
            }
        }
    }
}
