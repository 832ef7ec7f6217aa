using System;
using System.ComponentModel;

namespace SAP.Connector
{
    [Serializable()]
    public enum SAPServerStatus
    {
        StartPending, Running, StopPending, Stopped, PausePending, Paused, ContinuePending
    }

    [Serializable()]
    public enum ActionOnServerException
    {
        Terminate, Reconnect, AutoReconnect
    }

    #region class SAPServerHost
    /// <summary>
    /// Represents a container component for SAPServer component
    /// </summary>
    public class SAPServerHost : System.ComponentModel.Container
    {
        /// <summary>
        /// A new host starts as StartPending. Servers added before Start are only started when
        /// Start runs.
        /// </summary>
        SAPServerStatus _status = SAPServerStatus.StartPending;

        public SAPServerHost() { }

        public SAPServerStatus ServerHostStatus
        {
            get { return _status; }
        }
        
        /// <summary>
        /// Handle exceptions thown by SAP server. Override this to do custom actions.
        /// </summary>
        public virtual ActionOnServerException OnServerException(SAPServer server, Exception e)
        {
            // The default reaction to any server exception is Terminate.
            return ActionOnServerException.Terminate;
        }

        ///<summary>
        /// Calls Add() from Container base class. 
        /// </summary>
        public void Add(SAPServer server)
        {
            // A server added while the host is running is started at once.
            Add((IComponent)server);
            server.host = this;
            if (_status == SAPServerStatus.Running)
                server.Start();
        }

        ///<summary>
        /// Calls Start() from the SAPServer. 
        /// </summary>
        public void Start()
        {
            // Servers are started only from StartPending or Stopped. From any other state, only
            // the status changes to Running.
            if (_status == SAPServerStatus.StartPending
                || _status == SAPServerStatus.Stopped)
            {
                lock (Components)
                {
                    foreach (SAPServer server in Components)
                        server.Start();
                }
            }
            _status = SAPServerStatus.Running;
        }
        
        ///<summary>
        /// Calls Stop() from the SAPServer. 
        /// </summary>
        public void Stop()
        {
            // Stops every server whatever the current status, and ends in Stopped.
            _status = SAPServerStatus.StopPending;
            lock (Components)
            {
                foreach (SAPServer server in Components)
                    server.Stop();
            }
            _status = SAPServerStatus.Stopped;
        }

        ///<summary>
        /// Calls Pause() from the SAPServer. 
        /// </summary>
        public void Pause()
        {
            // Has an effect only while Running; in any other state it does nothing.
            if (SAPServerStatus.Running == _status)
            {
                _status = SAPServerStatus.PausePending;
                lock (Components)
                {
                    foreach (SAPServer server in Components)
                        server.Pause();
                }
                _status = SAPServerStatus.Paused;
            }
        }

        ///<summary>
        /// Calls Continue() from the SAPServer. 
        /// </summary>
        public void Continue()
        {
            // Has an effect only while Paused.
            if (SAPServerStatus.Paused == _status)
            {
                lock (Components)
                {
                    foreach (SAPServer server in Components)
                        server.Continue();
                }
                _status = SAPServerStatus.Running;
            }
        }

        ///<summary>
        /// Calls Remove() from Container base class, after stops the SAPServer. 
        /// </summary>
        public void RemoveSAPServer(SAPServer server)
        {
            // A null server is ignored. Otherwise the server is stopped before it leaves the
            // container.
            if (server == null) return;

            server.Stop();
            Remove(server);
        }

        ///<summary>
        /// Calls Remove() from Container base class, after stops all SAPServer instances. 
        /// </summary>
        public void RemoveAllSAPServers()
        {
            lock (Components)
            {
                foreach (SAPServer server in Components)
                {
                    server.Stop();
                    Remove(server);
                }
            }
        }
      
        /// <summary>
        /// Joins each worker thread in turn with the full timeout, so the total wait can reach the
        /// number of servers times the timeout. It returns false at the first server still running,
        /// and also when there are no servers.
        /// </summary>
        public bool WaitForExit(int millisecondsTimeout)
        {
            bool exited = false;

            lock (Components)
            {
                foreach (SAPServer server in Components)
                {
                    exited = server.workerThread.Join(millisecondsTimeout);
                    if (!exited)
                        break;
                    
                }
            }
            return exited;
        }
    }
    #endregion
}
