using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using SAP.Connector;
using SAP.Connector.Design;

namespace SAP.Connector
{
    [Serializable]
    [TypeConverter(typeof(ConnectionConverter))]
    public abstract class Connection : IDisposable
    {
        /// <summary>
        /// Seconds this connection has sat in the pool, advanced by UpdatePool. Not serialized.
        /// </summary>
        [NonSerialized]
        private int idleTime = 0;
        /// <summary>
        /// Source of the connection string in Open, the identity the pool matches on, and the
        /// Destination that is locked while this connection is open.
        /// </summary>
        private IDestination destination = null;
	
        protected internal int IdleTime
        {
            get {
                return idleTime;
            }
            set {
                lock(this)
                {
                    idleTime = value;
                }
            }
        }

        public abstract string ConnectionString
        {
            get;
            set;
        }
        
        protected Connection()
        {
        }
        protected Connection(IDestination dest)
        {
            destination = dest;
        }

        protected internal virtual void BeforeCall(SAPClient sapclient)
        {
            if (!IsOpen)
            {
                Open();
            }
        }

        /// <summary>
        /// The base reports open. A subclass that does not override this makes Open and BeforeCall
        /// do nothing, and makes Close always run CloseResources and ReleaseReservation.
        /// </summary>
        public virtual bool IsOpen
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns 1 when already open, otherwise the OpenResources result. The reservation is
        /// taken first and may block at the open limit; it is released again if opening throws, so
        /// a failed open leaves the count unchanged.
        /// </summary>
        public int Open()
        {
            int ret = 1;
            
            if (!IsOpen)
            {
                AllocReservation();

                if (destination != null)
                {
                    ConnectionString = destination.ConnectionString;
                }
                try
                {
                    ret = OpenResources();
                }
                catch (Exception ex)
                {
                    ReleaseReservation();
                    throw ex;
                }
                // Marks the Destination as in use. GetConnectionFromPool then also accepts pooled
                // connections with the same connection string for it, and Close clears the mark.
                Destination d = destination as Destination;
                if (d != null)
                {
                    d.Locked = true;
                }
            }

            return ret;
        }

        protected virtual int OpenResources()
        {
            return 1;
        }

        public virtual Connection PrepareForPooling()
        {
            return this;
        }

        public void Close()
        {
            if (IsOpen)
            {
                CloseResources();
                Destination d = destination as Destination;
                if (d != null)
                {
                    d.Locked = false;
                    d = null;
                }
                ReleaseReservation();
            }
            // Runs whether or not the connection was open, so the finalizer never closes it a
            // second time.
            GC.SuppressFinalize(this);
        }
        
        protected virtual void CloseResources()
        {
        }

        /// <summary>
        /// With auto pooling the connection goes back to the pool and keeps its reservation, unless
        /// ReturnConnection decides to close it.
        /// </summary>
        public void Dispose()
        {
            if (Config.Instance.ConnectionPool.UseAutoPooling)
            {
                ReturnConnection(this);
            }
            else
            {
                Close();
            }
        }

        ~Connection()
        {
            Close();
        }

        #region Static methods
        /// <summary>
        /// Reservations held by open connections. It is only incremented while MaxOpenConnections
        /// is positive.
        /// </summary>
        private static int concurrentConnections = 0;
        /// <summary>
        /// The last connection put in the pool, offered first to a caller waiting in
        /// GetConnectionAddedToPool. Any reservation release clears it.
        /// </summary>
        private static Connection connectionJustAddedToPool = null;

        private static bool IsSoapString(string connectionString)
        {
            return (connectionString.ToLower().IndexOf("http://") >= 0) 
                || (connectionString.ToLower().IndexOf("https://") >= 0);
        }

        public static Connection GetNewConnection(string connectionString)
        {
            NCoTrace.WriteInfo("Getting new.");
            if (connectionString == null || connectionString == String.Empty)
            {
                return null;
            }

            if (IsSoapString(connectionString))
            {
                return new SoapConnection(connectionString);
            }
            else
            {
                return RfcConnectorLoader.GetRfcConnection(connectionString);
            }
        }

        public static Connection GetNewConnection(IDestination dest)
        {
            if (dest == null)
            {
                return null;
            }

            if (IsSoapString(dest.ConnectionString))
            {
                return new SoapConnection(dest);
            }
            else
            {
                return RfcConnectorLoader.GetRfcConnection(dest);
            }
        }


        public static Connection GetConnection(string connectionString)
        {
            if ( Config.Instance.ConnectionPool.UseAutoPooling ) {
                return Connection.GetConnectionFromPool(connectionString);
            } else {
                return Connection.GetNewConnection(connectionString);
            }
        }
        public static Connection GetConnection(IDestination dest)
        {
            IComponent comp = dest as IComponent;
            if (comp != null && comp.Site != null && comp.Site.DesignMode)
                return new DestinationDesignTimeConnection(dest);

            if ( Config.Instance.ConnectionPool.UseAutoPooling ) {
                return Connection.GetConnectionFromPool(dest);
            } else {
                return Connection.GetNewConnection(dest);
            }
        }

        public static Connection GetConnection(Page page)
        {
            if (page != null && page.Site != null && page.Site.DesignMode)
                return new LoginPageDesignTimeConnection(page);

            return SAPLoginProvider.GetSAPConnection(page);
        }
        public static Connection GetConnection(Page page, IDestination destination)
        {
            return SAPLoginProvider.GetSAPConnection(page, destination);
        }

        private static void AllocReservation()
        {
            // A counting gate on the Connection type's monitor. With a limit of 2 and two
            // connections open, a third caller waits until ReleaseReservation pulses; Wait gives
            // up the lock while sleeping.
            int max = Config.Instance.ConnectionPool.MaxOpenConnections;
            if (max > 0)
            {
                lock (typeof(Connection))
                {
                    NCoTrace.WriteInfo("AllocReservation: {0}", concurrentConnections);
                    while (concurrentConnections >= max)
                    {
                        Monitor.Wait(typeof(Connection));
                    }
                    concurrentConnections++;
                }
            }
        }

        private static void ReleaseReservation()
        {
            lock (typeof(Connection))
            {
                NCoTrace.WriteInfo("Releasing: {0}", concurrentConnections);
                // The guard keeps the count at zero when no reservation was taken, as for opens
                // made while the limit was zero.
                if (concurrentConnections > 0)
                {
                    concurrentConnections--;
                }
                // This drops a pending handoff, but the connection stays in _connections and
                // ordinary lookups can still find it.
                connectionJustAddedToPool = null;
                // Wakes one waiter, in AllocReservation or GetConnectionAddedToPool, which then
                // rechecks its own condition.
                Monitor.Pulse(typeof(Connection));
            }
        }

        /// <summary>
        /// Destinations match by reference and strings by value; any other key never matches.
        /// </summary>
        private static bool Fits(Connection conn, object destOrConnectionString)
        {
            IDestination dest = destOrConnectionString as IDestination;
            if (dest != null)
            {
                return conn.destination == dest;
            }

            string connString = destOrConnectionString as string;
            
            if (connString != null)
            {
                return conn.ConnectionString == connString;
            }
            return false;
        }
        /// <summary>
        /// Called while the type lock is already held, and Monitor.Wait releases it fully while
        /// waiting. It loops until either the connection just added fits, which is then taken out
        /// of the pool, or there is room to open another, which it signals by returning null.
        /// </summary>
        private static Connection GetConnectionAddedToPool(object destOrConnectionString)
       {
            lock (typeof(Connection))
            {
                while (true)
                {
                    if (connectionJustAddedToPool != null
		                && Fits(connectionJustAddedToPool, destOrConnectionString))
                    {
                    	Connection ret = connectionJustAddedToPool;
                        connectionJustAddedToPool = null;
                        _connections.Remove(ret);
                        NCoTrace.WriteInfo("Fetched fitting Connection from connectionJustAddedToPool");
                        return ret;
                    }
                    int max = Config.Instance.ConnectionPool.MaxOpenConnections;
                    // Returns null when a new connection may be opened; the caller then creates
                    // it. A limit of zero or less means no limit, as in AllocReservation.
                    if (max <= 0 || concurrentConnections < max)
                    {
                        NCoTrace.WriteInfo("Allowed to fetch new.");
                        return null;
                    }
                    Monitor.Wait(typeof(Connection));        // wait till somebody puts a connection
                }                                          // back to the pool
            }
        }
        static Connection()
        {
            // The pool limits are copied from Config.Instance only here. The timer fires at once
            // and then every CleanupInterval seconds, for example every 5000 ms with the default
            // 5.
            _maxIdleTime = Config.Instance.ConnectionPool.MaxIdleTime;
            _cleanupInterval = Config.Instance.ConnectionPool.CleanupInterval;
            _maxCapacity = Config.Instance.ConnectionPool.MaxCapacity;
            _connections = new ArrayList();
            _poolTimer = new Timer(new TimerCallback(UpdatePool), null, 0, _cleanupInterval * 1000);
        }

        private static void EnsureSpaceInPool()
        {
            if (_maxCapacity == 0) return;

            // Runs under the lock before each add, so a positive capacity is reached but never
            // passed. The victim is the first connection with the largest idle time, or index 0
            // when all are zero; with idle times 0, 10 and 10, index 1 is closed.
            if (_connections.Count == _maxCapacity)
            {
                int maxIdleTime = 0;
                int index = 0;

                for (int i = 0; i < _connections.Count; i++)
                {
                    Connection conn = (Connection)_connections[i];
                    if (conn.idleTime > maxIdleTime)
                    {
                        maxIdleTime = conn.idleTime;
                        index = i;
                    }
                }

                Connection c = (Connection)_connections[index];
                c.Close();
                _connections.RemoveAt(index);
            }
        }

        private static ArrayList _connections;
        private static Timer _poolTimer;
        private static int _maxIdleTime = 200;
        private static int _cleanupInterval = 5;
        private static int _maxCapacity = 0;

        /// <summary>
        /// Walks backwards so RemoveAt does not shift entries not yet visited. Each tick closes
        /// connections whose count has reached MaxIdleTime and adds CleanupInterval to the rest;
        /// with 5 and 200, a connection starting at 0 is closed on the 41st tick.
        /// </summary>
        internal static void UpdatePool(Object o)
        {
            lock (typeof(Connection))
            {
                Connection conn = null;
                for (int i = _connections.Count - 1 ; i >= 0; i--)
                {
                    conn = (Connection)_connections[i];
                    if (conn.IdleTime >= _maxIdleTime)
                    {
                        conn.Close();
                        _connections.RemoveAt(i);
                    }
                    else
                    {
                        conn.IdleTime += _cleanupInterval;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the first pooled connection with an equal string. Failing that, it waits for a
        /// fitting handoff or for room, then creates one through GetNewConnection while still
        /// holding the lock.
        /// </summary>
        public static Connection GetConnectionFromPool(string connectionString)
        {
            Connection conn = null;
            lock (typeof(Connection))
            {
                for (int i=0;i<_connections.Count;i++)
                {
                    conn = (Connection)_connections[i];
                    if (conn.ConnectionString == connectionString)
                    {
                        _connections.RemoveAt(i);
                        // Taking it from the list must also cancel the pending handoff, or a
                        // waiter could be handed a connection that is already in use.
                        if (conn == connectionJustAddedToPool)
                            connectionJustAddedToPool = null;
                        return conn;
                    }
                }
                conn = GetConnectionAddedToPool(connectionString);
                if (conn==null)
                {
                    conn = GetNewConnection(connectionString);
                }
            }
            return conn;
        }

        public static Connection GetConnectionFromPool(IDestination dest)
        {
            Destination d = dest as Destination;
            // When the Destination is already locked by an open connection, pooled connections
            // also match by connection string, not only by destination reference.
            bool wildcard = (d != null && d.Locked);
     	    Connection conn = null;
            lock (typeof(Connection))
            {
                for (int i=0;i<_connections.Count;i++)
                {
                    conn = (Connection)_connections[i];
                    if ((conn.destination == dest)
	                    || (wildcard
	                        && conn.ConnectionString == dest.ConnectionString))
                    {
                        _connections.RemoveAt(i);
                        if (conn == connectionJustAddedToPool)
                            connectionJustAddedToPool = null;
                        NCoTrace.WriteInfo("Found right now.");
                        return conn;
                    }
                }
                conn = GetConnectionAddedToPool(dest);
                if (conn==null)
                {
                    conn = GetNewConnection(dest);
                }
            }
            return conn;
        }
        /// <summary>
        /// Makes room, records the connection for handoff and wakes all waiters. Each waiter
        /// rechecks whether the connection fits, and the first that fits takes it.
        /// </summary>
        private static void PutConnectionToPool(Connection conn)
        {
            lock (typeof(Connection))
            {
                EnsureSpaceInPool();
                connectionJustAddedToPool = conn;
                _connections.Add(conn);
                
                Monitor.PulseAll(typeof(Connection));
            }
        }

        public static void ReturnConnection(Connection newConn)
        {
            // SOAP connections are never pooled; they are only closed.
            if (newConn is SoapConnection)
            {
                newConn.Close();
                return;
            }

            // A subclass may return a different object to pool, or null to refuse pooling, in
            // which case the connection is closed.
            Connection conn = newConn.PrepareForPooling();
            if (conn != null)
            {
                PutConnectionToPool(conn);
            }
            else
            {
                newConn.Close();
            }
        }

        public static void RemoveConnectionsFromPool(string connectionString)
        {
            Connection conn = null;
            lock (typeof(Connection))
            {
                for(int i=0;i<_connections.Count;i++)
                {
                    conn = (Connection)_connections[i];
                    if (conn.ConnectionString == connectionString)
                    {
                        _connections.RemoveAt(i);
                        // Steps back after RemoveAt so the element shifted into slot i is also
                        // checked.
                        i--;
                        conn.Close();
                    }
                }
            }
        }

        public static void RemoveConnectionsFromPool(IDestination dest)
        {
            Connection conn = null;
            lock (typeof(Connection))
            {
                for(int i=0;i<_connections.Count;i++)
                {
                    conn = (Connection)_connections[i];
                    // Reference match only: pooled connections of other destinations with the same
                    // string stay in the pool.
                    if (conn.destination == dest)
                    {
                        _connections.RemoveAt(i);
                        i--;
                        conn.Close();
                    }
                }
            }
        }

        #endregion
    }
}
