using System;
using System.Text;
using System.Reflection;
using System.Threading;
using System.Configuration;
using System.ComponentModel;
using System.Windows.Forms;
using SAP.Connector.Rfc;
using SAP.Connector;
using System.Collections;

namespace SAP.Connector
{
	/// <summary>
	/// <c>SAPServer</c> is base class for creating 'server application' that can be registered on SAP Gateway,
	/// and process SAPRFC(Remote FunctionCall) from SAP.
	/// <para>Several SAPServer instances can be managed by a <c>SAPServerHost</c>.</para>
	/// </summary>
	[ToolboxItem(false)]
	public abstract class SAPServer : SAPServerBase
	{
		#region const and instance

		private const string ALLOW_RFCSERVER_TO_START = "AllowRfcServerToStart";
		protected SAPConnection conn;
		private static string configCodepage = null;
		private static int configReconnectInterval = 0;
		private static Hashtable _methodRfcAttributes = new Hashtable(10);
		private static Hashtable _parameterRfcAttributes = new Hashtable(10);
		private static Hashtable _serverInstances = new Hashtable(10);
		private static RfcApi.RFC_ONCALL onCallDelegate = null;
		private static RfcApi.RFC_ON_CHECK_TID onCheckTIDDelegate = null;
		private static RfcApi.RFC_ON_COMMIT onCommitDelegate = null;
		private static RfcApi.RFC_ON_ROLLBACK onRollbackDelegate = null;
		private static RfcApi.RFC_ON_CONFIRM_TID onConfirmTIDDelegate = null;

		private RfcTID _tid = null;
		private string codepage = "";
		private string programId = "";
		private string gwhost = "";
		private string sapgwxx = "";
		private string connString = "";
		private ApartmentState comApartmentModel = ApartmentState.Unknown;

		internal Thread workerThread = null;
		private SAPServerStatus status = SAPServerStatus.Stopped;
		private bool isWorking = false;
		private bool isInTRfcContext = false;
		internal SAPServerHost host = null;
		private Exception lastException = null;

		#endregion

		#region static members

		/// <summary>
		/// Static constructor.
		/// </summary>
		static SAPServer()
		{
			configCodepage = System.Configuration.ConfigurationSettings.AppSettings["SAP.Connector.SAPCodepage"];

			string fReconnectInterval = System.Configuration.ConfigurationSettings.AppSettings["SAP.Connector.SAPServer.ReconnectInterval"];
			if (fReconnectInterval!=null)
			{
				// Int32.Parse throws on a non-numeric setting, which makes the static constructor
				// fail and SAPServer unusable for the whole process.
				configReconnectInterval = Int32.Parse(fReconnectInterval);
			}
		}

		/// <summary>
		/// Gets the list of programs allowed to be started by SAP. If none of the entry was allowed, function will return empty string.
		/// </summary>
		/// <returns>ALLOW RFC SERVER TO START parameter string.</returns>
		private static string GetAllowRfcServerToStartSettings()
		{
			string setting = "";
			try
			{
				Config.AllowedProgramSettings[] list = Config.Instance.AllowedToStart;

				foreach(Config.AllowedProgramSettings program in list)
				{
					if(program.Allowed)
					{
						// Names containing a space are quoted so the list separator cannot split
						// them. For example, allowed programs "a" and "b c" give the string a;"b
						// c".
						bool hasSpace = (program.Name.IndexOf(' ')>-1);
						// Every entry after the first is preceded by a separator.
						if(setting.Length>0)
						{
							setting += ";";
						}
						if(hasSpace)
						{
							setting += "\"" + program.Name + "\"";
						}
						else
						{
							setting += program.Name;
						}
					}
				}
			}
			catch(Exception error)
			{
				NCoTrace.WriteError(error.Message);
			}
			return setting;
		}

		/// <summary>
		/// Marshal function for native RfcServer registering a default wrapper function(for receiving RFC function)
		/// </summary>
		/// <param name="hRfc">Integer primitive of RfcHandle from native code</param>
		/// <returns> return code of handler</returns>
		private static RFC_RC GenericServerFunction(int hRfc)
		{
			// Native callbacks carry no server reference, so the instance is looked up by the
			// calling thread. This relies on each server dispatching only on its own worker
			// thread, which InstallServerInstance registers from inside Run.
			SAPServer server = (SAPServer)_serverInstances[Thread.CurrentThread];
			return server.NetInvoke(hRfc, null);
		}

		/// <summary>
		/// Marshal function for native RfcServer registering a default CheckTID(for checking tRFC status)
		/// </summary>
		/// <param name="pTID">Pointer of unmanaged RfcTID object from native code</param>
		/// <param name="hRfc">Integer primitive of RfcHandle from native code</param>
		/// <returns>return code of handler.</returns>
		private static int GenericOnCheckTID(IntPtr pTID, int hRfc)
		{
			SAPServer server = (SAPServer)_serverInstances[Thread.CurrentThread];
			return server.OnCheckTID(pTID, hRfc);
		}

		/// <summary>
		/// Marshal function for native RfcServer registering a default CommitTransaction(for committing tRFC)
		/// </summary>
		/// <param name="pTID">Pointer of unmanaged RfcTID object from native code</param>
		/// <param name="hRfc">Integer primitive of RfcHandle from native code</param>
		/// <returns></returns>
		private static int GenericOnCommit(IntPtr pTID, int hRfc)
		{
			SAPServer server = (SAPServer)_serverInstances[Thread.CurrentThread];
			return server.OnCommit(pTID, hRfc);
		}

		/// <summary>
		/// Marshal function for native RfcServer registering a default RollbackTransaction(for rolling back tRFC)
		/// </summary>
		/// <param name="pTID">Pointer of unmanaged RfcTID object from native code</param>
		/// <param name="hRfc">Integer primitive of RfcHandle from native code</param>
		/// <param name="isHandleValid"></param>
		private static void GenericOnRollback(IntPtr pTID, int hRfc, int isHandleValid)
		{
			SAPServer server = (SAPServer)_serverInstances[Thread.CurrentThread];
			server.OnRollback(pTID, hRfc, isHandleValid);
		}

		/// <summary>
		/// Marshal function for native RfcServer registering a default ConfirmTransaction(for confirming tRFC)
		/// </summary>
		/// <param name="pTID">Pointer of unmanaged RfcTID object from native code</param>
		/// <param name="hRfc">Integer primitive of RfcHandle from native code</param>
		/// <returns></returns>
		private static int GenericOnConfirmTID(IntPtr pTID, int hRfc)
		{
			SAPServer server = (SAPServer)_serverInstances[Thread.CurrentThread];
			return server.OnConfirmTID(pTID, hRfc);
		}

		/// <summary>
		/// install callback of this <c>SAPServer</c>.
		/// </summary>
		/// <param name="server"></param>
		private static void InstallServerInstance(SAPServer server)
		{
			lock(typeof(SAPServer))
			{
				if (onCallDelegate == null)
				{
					// The delegates are kept in static fields so the garbage collector cannot
					// reclaim them while native code still holds the function pointers. Installing
					// happens once per process, and every later server shares these handlers.
					onCallDelegate = new RfcApi.RFC_ONCALL(GenericServerFunction);
					RfcApi.RfcInstallFunction("%%USER_GLOBAL_SERVER", onCallDelegate, "");

					onCheckTIDDelegate = new RfcApi.RFC_ON_CHECK_TID(GenericOnCheckTID);
					onCommitDelegate = new RfcApi.RFC_ON_COMMIT(GenericOnCommit);
					onRollbackDelegate = new RfcApi.RFC_ON_ROLLBACK(GenericOnRollback);
					onConfirmTIDDelegate = new RfcApi.RFC_ON_CONFIRM_TID(GenericOnConfirmTID);
					RfcApi.RfcInstallTransactionControl2(onCheckTIDDelegate,
						onCommitDelegate,
						onRollbackDelegate,
						onConfirmTIDDelegate);
					

					string allowString = GetAllowRfcServerToStartSettings();
					if (allowString.Length > 0)
					{
						RfcApi.RfcAllowStartProgram(allowString);
					}
				}

				// Runs on every call, including reconnects, so the thread map always points at the
				// instance that currently owns this worker thread.
				_serverInstances[Thread.CurrentThread] = server;
			}
		}
		#endregion

		#region static transactional functions

		/// <summary>
		/// Overwrite in descendant class for controlling starting tRFC.
		/// </summary>
		/// <param name="tid">tRFC ID</param>
		/// <returns>
		/// <para>0: Server application accept this tRFC</para>
		/// <para>nonzero: Server application decline this tRFC</para>
		/// </returns>
		protected virtual int CheckTransaction(RfcTID tid)
		{
			return 0;
		}

		/// <summary>
		/// Overwrite in descendant class for committing the tRFC.
		/// </summary>
		/// <param name="tid">tRFC ID</param>
		/// <returns>
		/// <para>0: function module call is successful</para>
		/// <para>nonzero: function module call failed</para>
		/// </returns>
		protected virtual int CommitTransaction(RfcTID tid)
		{
			return 0;
		}

		/// <summary>
		/// Overwrite in descendant class for rolling back the tRFC.
		/// </summary>
		/// <param name="tid">tRFC ID</param>
		protected virtual void RollbackTransaction(RfcTID tid)
		{
		}

		/// <summary>
		/// Overwrite in descendant class for confirming the tRFC.
		/// </summary>
		/// <param name="tid">tRFC ID</param>
		/// <returns></returns>
		protected virtual int ConfirmTransaction(RfcTID tid)
		{
			return 0;
		}

		/// <summary>
		/// Marshal OnCheckTID to Net-Aware subclass and overwrite if needed.
		/// </summary>
		/// <param name="pTID">Pointer of unmanaged RfcTID object from native code</param>
		/// <param name="hRfc">Integer primitive of RfcHandle from native code</param>
		/// <returns>return code of handler.</returns>
		private int OnCheckTID(IntPtr pTID, int hRfc)
		{
			isWorking = true;
			int result = 0;
			try
			{
				// The TID is kept in the instance so the following call, commit, rollback and
				// confirm callbacks on this thread see the same id.
				_tid = new RfcTID(pTID);
				result = CheckTransaction(_tid);
			}
			catch(Exception)
			{
				// An exception in CheckTransaction counts as declining the transaction.
				result = -1;
			}
			finally
			{
				isWorking = false;
			}
			// Only an accepted TID puts the server in tRFC context. This is what makes
			// FindMatchMethod look for IsTRfc methods and NetInvoke defer its reply.
			if(result != 0)
			{
				this.isInTRfcContext = false;
				_tid = null;
			}
			else
			{
				this.isInTRfcContext = true;
			}
			return result;
		}

		/// <summary>
		/// Marshal OnCommit() to Net-Aware subclass and overwrite if needed.
		/// </summary>
		/// <param name="pTID">Pointer of unmanaged RfcTID object from native code</param>
		/// <param name="hRfc">Integer primitive of RfcHandle from native code</param>
		/// <returns></returns>
		private int OnCommit(IntPtr pTID, int hRfc)
		{
			isWorking = true;
			int result = 0;
			try
			{
				// A TID is created from the native pointer only when no CheckTID preceded this
				// callback.
				if(_tid == null)
				{
					_tid = new RfcTID(pTID);
				}
				result = CommitTransaction(_tid);
			}
			catch(Exception)
			{
				result = 1;
			}
			finally
			{
				// Commit, rollback and confirm always end the tRFC context, even when the handler
				// throws.
				_tid = null;
				isWorking = false;
				isInTRfcContext = false;
			}
			return result;
		}

		/// <summary>
		/// Marshal OnRollback() to Net-Aware subclass and overwrite if needed.
		/// </summary>
		/// <param name="pTID">Pointer of unmanaged RfcTID object from native code</param>
		/// <param name="hRfc">Integer primitive of RfcHandle from native code</param>
		/// <param name="isHandleValid">Integer primitive indicate isHandle valid from native code</param>
		private void OnRollback(IntPtr pTID, int hRfc, int isHandleValid)
		{
			isWorking = true;
			try
			{
				if(_tid == null)
				{
					_tid = new RfcTID(pTID);
				}
				RollbackTransaction(_tid);
			}
			catch(Exception)
			{
			}
			finally
			{
				_tid = null;
				isWorking = false;
				isInTRfcContext = false;
			}
		}

		/// <summary>
		/// Marshal OnConfirmTID() to Net-Aware subclass and overwrite if needed.
		/// </summary>
		/// <param name="pTID">Pointer of unmanaged RfcTID object from native code</param>
		/// <param name="hRfc">Integer primitive of RfcHandle from native code</param>
		/// <returns></returns>
		private int OnConfirmTID(IntPtr pTID, int hRfc)
		{
			isWorking = true;
			int result = 0;
			try
			{
				if (_tid == null)
				{
					_tid = new RfcTID(pTID);
				}
				result = ConfirmTransaction(_tid);
			}
			catch(Exception)
			{
				result = 1;
			}
			finally
			{
				_tid = null;
				isWorking = false;
				isInTRfcContext = false;
			}
			return result;
		}

		#endregion

		#region public members

		/// <summary>
		/// Construct <c>SAPServer</c>
		/// </summary>
		public SAPServer()
		{
		}

		/// <summary>
		/// Construct <c>SAPServer</c> instance with most popular option string like: "-h XX -x XX -s XX -g xx -x xx -c xx".
		/// </summary>
		/// <param name="connectionString">connection string.</param>
		public SAPServer(string connectionString)
		{
			//
			// parse the string
			int index_A = connectionString.IndexOf("-a");
			int right_A = -1;
			if (index_A != -1)
			{
				if (connectionString[index_A + 2] == '"')
				{
					right_A = connectionString.IndexOf('"', index_A + 3);
					if (right_A != -1)
					{
						programId = connectionString.Substring(index_A + 3, right_A - index_A - 3);
					}
				}
				else
				{
					right_A = connectionString.IndexOf(' ', index_A + 2);
					if (right_A != -1)
					{
						programId = connectionString.Substring(index_A + 2, right_A - index_A - 2);
					}
					else
					{
						programId = connectionString.Substring(index_A + 2);
					}
				}
			}
			int index_G = connectionString.IndexOf("-g");
			if (index_G != -1)
			{
				int right_G = connectionString.IndexOf(' ', index_G + 2);
				if (right_G != -1)
				{
					gwhost = connectionString.Substring(index_G + 2, right_G - index_G - 2).ToUpper();
				}
				else
				{
					gwhost = connectionString.Substring(index_G + 2).ToUpper();
				}
			}
			int index_X = connectionString.IndexOf("-x");
			if (index_X != -1)
			{
				int right_X = connectionString.IndexOf(' ', index_X + 2);
				if (right_X != -1)
				{
					sapgwxx = connectionString.Substring(index_X + 2, right_X - index_X - 2).ToLower();
				}
				else
				{
					sapgwxx = connectionString.Substring(index_X + 2).ToLower();
				}
			}
			int index_C = connectionString.IndexOf("-c");
			if (index_C != -1)
			{
				String tmpCodepage = null;
				int right_C = connectionString.IndexOf(' ', index_C + 2);
				if (right_C != -1)
				{
					tmpCodepage = connectionString.Substring(index_C + 2, right_C - index_C - 2);
				}
				else
				{
					tmpCodepage = connectionString.Substring(index_C + 2);
				}
				codepage = tmpCodepage.ToLower();
			}
		}

		/// <summary>
		/// Construct <c>SAPServer</c> instance with programid, full gateway host, gateway service and codepage.
		/// </summary>
		/// <param name="programId">programid</param>
		/// <param name="gwhost">gateway full gateway host</param>
		/// <param name="sapgwxx">gatway service</param>
		/// <param name="codepage">codepage string</param>
		public SAPServer(string programId, string gwhost, string sapgwxx, string codepage)
		{
			//
			// IMPORTANT NOTICE:
			// do NOT invoke wrapped function since it would convert the assign !!!!!!
			//
			if(programId!=null)
			{
				this.programId = programId;
			}
			if(gwhost!=null)
			{
				this.gwhost = gwhost;
			}
			if(sapgwxx!=null)
			{
				this.sapgwxx = sapgwxx;
			}
			if(codepage!=null)
			{
				this.codepage = codepage;
			}
		}

		/// <summary>
		/// Construct <c>SAPServer</c> instance with a <c>SAPServerHost</c> instance.
		/// </summary>
		/// <param name="connectionString">"-h xx -x xx -s xx -g xx -x xx -c xx"</param>
		/// <param name="host">host of SAPServerHost</param>
		public SAPServer(string connectionString, SAPServerHost host) : this(connectionString)
		{
			if (host != null)
			{
				this.host = host;
				host.Add(this);
			}
		}

		/// <summary>
		/// Construct <c>SAPServer</c> instance with specified parameter array.
		/// </summary>
		/// <param name="args">string array which is converted from command line arguments, like: "-h XX -x XX -s XX -g xx -x xx -c xx"</param>
		public SAPServer(string[] args)
		{
			// parse the string
			if (args != null)
			{
				for (int i = 0; i < args.Length; i++)
				{
					// Each argument must have at least two characters, or Substring throws.
					// Options other than -a, -g, -x and -c are joined with spaces and passed
					// through as the connection string.
					string opt = args[i].Substring(0, 2).ToLower();
					switch (opt)
					{
						case "-a":
							programId = args[i].Substring(2);
							break;
						case "-g":
							gwhost = args[i].Substring(2).ToUpper();
							break;
						case "-x":
							sapgwxx = args[i].Substring(2).ToLower();
							break;
						case "-c":
							codepage = args[i].Substring(2).ToLower();
							break;
						default:
							connString += args[i] + " ";
							break;
					}
				}
				connString = connString.Trim();
			}
		}

		/// <summary>
		/// Construct <c>SAPServer</c> instance with specified parameter array, and host
		/// </summary>
		/// <param name="args">string array which is converted from command line arguments, like: "-h XX -x XX -s XX -g xx -x xx -c xx"</param>
		/// <param name="host">host of SAPServerHost</param>
		public SAPServer(string[] args, SAPServerHost host)
			: this(args)
		{
			if (host != null)
			{
				this.host = host;
				host.Add(this);
			}
		}

		/// <summary>
		/// Construct <c>SAPServer</c> instance with programid, gateway, codepage, and host instance.
		/// </summary>
		/// <param name="programId">programid</param>
		/// <param name="gwhost">gateway host</param>
		/// <param name="sapgwxx">gateway service</param>
		/// <param name="codepage">codepage</param>
		/// <param name="host">host</param>
		public SAPServer(string programId, string gwhost, string sapgwxx, string codepage, SAPServerHost host)
			: this(programId, gwhost, sapgwxx, codepage)
		{
			if (host != null)
			{
				this.host = host;
				host.Add(this);
			}
		}

		///<summary>
		/// get the connection object of this <c>SAPServer</c>.
		///</summary>
		internal SAPConnection Connection
		{
			get
			{
				return conn;
			}
			set
			{
				conn = value;
			}
		}

		/// <summary>
		/// get/set programid registered with SAP gateway for this <c>SAPServer</c>.
		/// </summary>
		public string ProgramID
		{
			get
			{
				return programId;
			}
			set
			{
				programId = value;
			}
		}

		/// <summary>
		/// get gatway host of this <c>SAPServer</c>.
		/// </summary>
		public string SAPGatewayHost
		{
			get
			{
				return gwhost;
			}
		}

		/// <summary>
		/// get gateway service number of this <c>SAPServer</c>.
		/// </summary>
		public string SAPGatewayService
		{
			get
			{
				return sapgwxx;
			}
		}

		/// <summary>
		/// get codepage of this <c>SAPServer</c>.
		/// </summary>
		public string Codepage
		{
			get
			{
				return codepage;
			}
		}

		/// <summary>
		/// get if this <c>SAPServer</c> is servicing.
		/// </summary>
		public bool IsWorking
		{
			get
			{
				return isWorking;
			}
		}

		/// <summary>
		/// set/get COM-model usage of this <c>SAPServer</c>.
		/// </summary>
		public ApartmentState COMApartmentModel
		{
			get
			{
				return comApartmentModel;
			}
			set
			{
				comApartmentModel = value;
			}
		}

		/// <summary>
		/// get status of this <c>SAPServer</c>.
		/// </summary>
		public SAPServerStatus ServerStatus
		{
			get
			{
				return status;
			}
		}

		/// <summary>
		/// get current tRFC id of this <c>SAPServer</c>
		/// </summary>
		public RfcTID CurrentRfcTID
		{
			get
			{
				return _tid;
			}
		}

		/// <summary>
		/// Start negotiation of this <c>SAPServer</c> with SAP Gateway.
		/// </summary>
		public void Start()
		{
			// A call while another status such as Running or Paused is active is ignored.
			if (status==SAPServerStatus.StartPending || status==SAPServerStatus.Stopped)
			{
				// If the worker thread is still running, it is reused instead of starting a second
				// dispatcher on this instance.
				if(workerThread!=null && (workerThread.ThreadState & ThreadState.Running)!=0 )
				{
					status = SAPServerStatus.Running;
					return;
				}
				workerThread = new Thread(new ThreadStart(Run));
				workerThread.IsBackground = true;
				if(comApartmentModel != ApartmentState.Unknown)
					workerThread.ApartmentState = comApartmentModel;
				status = SAPServerStatus.StartPending;
				workerThread.Start();
				// Set as soon as the thread starts, before the gateway accepts the connection,
				// unless the worker has already changed it. Run later sets Paused or Running itself.
				if (status == SAPServerStatus.StartPending)
					status = SAPServerStatus.Running;
			}
		}

		/// <summary>
		/// Stop this <c>SAPServer</c>.
		/// </summary>
		public void Stop()
		{
			if (status==SAPServerStatus.Stopped)
			{
				return;
			}
			status = SAPServerStatus.StopPending;
			// workerThread is null if Start was never called, and then the status must already be
			// Stopped.
			if (workerThread.IsAlive)
			{
				// A suspended thread cannot leave its loop, so it is resumed before the join.
				if ((workerThread.ThreadState & ThreadState.Suspended)!=0)
				{
					workerThread.Resume();
				}
				// The worker gets 5 seconds to notice StopPending, because a 1-second poll
				// normally returns within that time. After that it is aborted.
				if (!workerThread.Join(5000))
				{
					workerThread.Abort();
				}
			}
			status = SAPServerStatus.Stopped;
		}

		/// <summary>
		/// Pause this <c>SAPServer</c>.
		/// </summary>
		public void Pause()
		{
			lock(this)
			{
				// Only Running can move to PausePending. The worker closes the connection and
				// suspends itself when it reconnects.
				if (workerThread != null && workerThread.IsAlive && SAPServerStatus.Running==status)
				{
					status = SAPServerStatus.PausePending;
				}
			}
		}

		/// <summary>
		/// Resume this <c>SAPServer</c>.
		/// </summary>
		public void Continue()
		{
			lock(this)
			{
				if (workerThread != null && (workerThread.ThreadState & ThreadState.Suspended)!=0 && SAPServerStatus.Paused==status)
				{
					workerThread.Resume();
				}
			}
		}
		#endregion

		#region internal members

		/// <summary>
		/// Worker thread of this instance. Handle all the interaction with SAP gateway.
		/// </summary>
		internal void Run()
		{
			ActionOnServerException action = ActionOnServerException.Terminate;

			while(true)
			{
				try
				{
					//
					// establish connection with SAPGateway
					RFC_RC rc = RFC_RC.RFC_OK;

					// The per-instance codepage takes precedence, and the application setting is
					// used only when none was given.
					if (this.codepage.Length == 0 && configCodepage != null)
					{
						this.codepage = configCodepage;
					}
					conn = new SAPConnection(this.programId, this.gwhost, this.sapgwxx, this.codepage, this.connString);
					// A pause requested before the connection is accepted suspends this thread
					// here. Continue resumes it, and it then goes on to Accept; Stop resumes it
					// to end.
					if (status == SAPServerStatus.PausePending)
					{
						status = SAPServerStatus.Paused;
						workerThread.Suspend();
					}
					if (status == SAPServerStatus.StopPending) break;
					conn.Accept();
					// A stop or pause requested meanwhile is kept, and ends this pass below.
					if (status != SAPServerStatus.StopPending && status != SAPServerStatus.PausePending)
						status = SAPServerStatus.Running;


					InstallServerInstance(this);

					// With a program ID the server is registered, so it polls with
					// RfcWaitForRequest using a 1-second timeout and can notice status changes
					// between requests. Without one it blocks in RfcDispatch.
					bool isServerMode = this.programId.Length > 0;
					// RFC_RETRY and RFC_EXCEPTION keep the loop running. RFC_RETRY comes from a
					// wait timeout, and RFC_EXCEPTION means a single call failed while the
					// connection is still usable.
					while (status == SAPServerStatus.Running &&
						(rc == RFC_RC.RFC_OK ||
							rc == RFC_RC.RFC_RETRY ||
							rc == RFC_RC.RFC_EXCEPTION))
					{						
						if (isServerMode)
						{
							rc = (RFC_RC)RfcApi.RfcWaitForRequest(conn.hRfc, 1);
							if (rc == RFC_RC.RFC_OK)
							{
								rc = (RFC_RC)RfcApi.RfcDispatch(conn.hRfc);
							}
						}
						else
						{
							rc = (RFC_RC)RfcApi.RfcDispatch(conn.hRfc);
						}

						// Stop and Pause only set the status. They take effect after the current
						// dispatch or wait returns.
						if (status == SAPServerStatus.StopPending ||
							status == SAPServerStatus.PausePending)
						{
							break;
						}
					}
					if (rc != RFC_RC.RFC_OK
						&& rc != RFC_RC.RFC_RETRY
						&& rc != RFC_RC.RFC_EXCEPTION
						)
					{
						// An exception captured inside NetInvoke is rethrown here in preference to
						// the native error info, so the host sees the managed cause.
						if (lastException != null) throw lastException;

						RFC_ERROR_INFO_EX errorInfo = new RFC_ERROR_INFO_EX();
						RfcApi.RfcLastErrorEx(errorInfo);
						SAPConnection.ThrowRfcException(errorInfo, null, conn.languageCode);
					}
				}
				catch (Exception error)
				{
                     NCoTrace.WriteError(error.Message);
                     if (host!=null)
                     {
                         action = host.OnServerException(this, error);
                     }
				}
				finally
				{
                    // Cleared on every pass so an error from an earlier connection is not rethrown
                    // after a reconnect.
                    lastException = null;
					if (conn != null) conn.RfcClose();
				}
				// The loop exits on Stop, or unless a pause was requested or the host asked for a
				// reconnect. With no host, action stays Terminate, so any error ends the thread.
				if (status == SAPServerStatus.StopPending || status != SAPServerStatus.PausePending &&
					action != ActionOnServerException.Reconnect &&
					action != ActionOnServerException.AutoReconnect)
				{
					break;
				}
				if (action == ActionOnServerException.AutoReconnect)
				{
					// The wait never drops below 10 seconds. A configured value of 30 sleeps 30 s,
					// while 5 or an absent setting sleeps 10 s.
					int reconnectInterval = configReconnectInterval > 10 ? configReconnectInterval : 10;
					Thread.Sleep(reconnectInterval * 1000);
				}
			}
			lock(typeof(SAPServer))
			{
				_serverInstances.Remove(Thread.CurrentThread);
			}
			status = SAPServerStatus.Stopped;
		}

		/// <summary>
		/// Invoke handle function when RFC/tRFC arrive from SAP
		/// </summary>
		/// <param name="hRfc">Integer primitive of RfcHandle from native code</param>
		/// <returns>return code of handler</returns>
		internal RFC_RC NetInvoke(int hRfc, string functionName)
		{
			RFC_RC result = RFC_RC.RFC_OK;
			RFC_PARAMETER[] paramsIn = null;
			RFC_PARAMETER[] paramsOut = null;
			RFC_TABLE[] tables = null;

			isWorking = true;
			this.lastException = null;
			try
			{
				// The function name is read from the handle only when the caller did not supply
				// one. GenericServerFunction always passes null.
				if (functionName == null || functionName.Length == 0)
				{
					result = GetRfcFunctionName(hRfc,out functionName);
					if (result != RFC_RC.RFC_OK)
					{
						RFC_ERROR_INFO_EX errorInfo = new RFC_ERROR_INFO_EX();
						RfcApi.RfcLastErrorEx(errorInfo);

						throw new RfcException(errorInfo.group, errorInfo.key, errorInfo.GetErrorMessage(null,null));
					}
				}
				//
				// find match method
				//
				System.Reflection.MethodInfo method = FindMatchMethod(functionName, isInTRfcContext);
				// An unmatched function is reported to the caller as an ABAP error, and the
				// dispatch loop continues on RFC_EXCEPTION.
				if (method == null)
				{
					RfcApi.RfcRaiseErrorMessage(hRfc, "FUNCTION NOT IMPLEMENTED", null, "");
					return RFC_RC.RFC_EXCEPTION;
				}

				//
				// generate parameter list by function
				//
				ParameterMap[] paramMaps = null;
				object[] MethodParams = PrepareServerParameters(this.GetType(), method, out paramsIn, out paramsOut, out tables, out paramMaps);

				//
				// fill parameter structure from sap
				//
				result = RfcApi.RfcGetData(hRfc, paramsIn, tables);
				if (result != RFC_RC.RFC_OK)
				{
					RFC_ERROR_INFO_EX errorInfo = new RFC_ERROR_INFO_EX();
					RfcApi.RfcLastErrorEx(errorInfo);

					RfcException error = new RfcException(errorInfo.group, errorInfo.key, errorInfo.GetErrorMessage(null, null));
					//
					// otherwise we would get a free on memory we didn't allocate here
					RFC_TABLE.EmptyTables(tables);

					throw error;
				}

				//
				// convert SAP method parameter to .net method parameter and invoke it
				//
				RfcParamsToNetParams(paramsIn, tables, paramMaps, ref MethodParams);
				// Table contents are emptied once they have been copied into managed objects, so
				// the same handles can be refilled for output.
				RFC_TABLE.EmptyTables(tables);
				method.Invoke(this, MethodParams);

				// For a tRFC no output is sent back, and the tables are freed here.
				if (!isInTRfcContext)
				{
					//
					// convert back from .net method parameter to SAP method parameter, and overwritten original input parameter
					//
					NetParamsToRfcParams(MethodParams, paramMaps, ref paramsOut, ref tables);

					//
					// send back result to SAP
					// 
					result = (RFC_RC)RfcApi.RfcSendData(hRfc, paramsOut, tables);
				}
				else
				{
					//
					// tRFC with delayed response case
					//
					result = (RFC_RC)RfcApi.RfcSendData(hRfc, null, null);
					RFC_TABLE.FreeTables(tables);
				}
				if (result != RFC_RC.RFC_OK)
				{
					RFC_ERROR_INFO_EX errorInfo = new RFC_ERROR_INFO_EX();
					RfcApi.RfcLastErrorEx(errorInfo);

					throw new RfcException(errorInfo.group, errorInfo.key, errorInfo.GetErrorMessage(null, null));
				}
			}
			catch (System.Reflection.TargetInvocationException targetError)
			{
				//
				// non-general exception
				//

				RfcAbapException rfcError = targetError.InnerException as RfcAbapException;
				if (rfcError != null)
				{
					RfcApi.RfcRaiseErrorMessage(hRfc, rfcError.ErrorCode, null, rfcError.Message);
					NCoTrace.WriteError(rfcError.Message);
				}
				else
				{
					RfcApi.RfcRaiseErrorMessage(hRfc, "TARGET_METHOD_EXCEPTION", null, targetError.InnerException.Message);
					NCoTrace.WriteError(targetError.Message);
				}
				result = RFC_RC.RFC_EXCEPTION;
			}
            catch (RfcException rfcError)
            {
                NCoTrace.WriteError(rfcError.Message);
                // Stored so Run can rethrow it. The RFC_FAILURE result ends the dispatch loop.
                this.lastException = rfcError;
                result = RFC_RC.RFC_FAILURE;
            }
			catch (Exception rfcError)
			{
				//
				// general exception
				//
				NCoTrace.WriteError(rfcError.Message);
				this.lastException = rfcError;
				result = RFC_RC.RFC_FAILURE;
			}
			finally
			{
				//
				// free memory
				//
				RFC_PARAMETER.FreeParameters(paramsIn);
				RFC_PARAMETER.FreeParameters(paramsOut);

				isWorking = false;
			}
			return result;
		}

		/// <summary>
		/// Find method in .net assembly by function name sent from SAP.
		/// </summary>
		/// <param name="function">function name from SAP</param>
		/// <param name="isTRfc">if the method can accept tRFC call</param>
		/// <returns>matched method instance. retunr null if not found</returns>
		private System.Reflection.MethodInfo FindMatchMethod(string function, bool isTRfc)
		{
			Type t = this.GetType();
			// Methods declared on the concrete type are searched first, so they win over inherited
			// methods with the same ABAP name. The name comparison ignores case.
			MethodInfo[] m = t.GetMethods(BindingFlags.InvokeMethod|BindingFlags.DeclaredOnly|BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);
			foreach(MethodInfo mi in m)
			{
				RfcMethodAttribute ma = GetMethodRfcAttribute(conn, t, mi);
				if(ma != null && ma.IsTRfc == isTRfc && string.Compare(ma.AbapName, function, true) == 0)
				{
					return mi;
				}
			}

			//
			// check inherited methods
			//
			m = t.GetMethods(BindingFlags.InvokeMethod|BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);
			foreach(MethodInfo mi in m)
			{
				RfcMethodAttribute ma = GetMethodRfcAttribute(conn, t, mi);
				if(ma != null && ma.IsTRfc == isTRfc && string.Compare(ma.AbapName, function, true) == 0)
				{
					return mi;
				}
			}

			return null;
		}
		/// <summary>
		/// Convert input parameter from native call to .net managed parameter.CLR Marshaling wouldn't be able to cover all marshaling, and it's not transparent enough.
		/// </summary>
		/// <param name="paramsIn">collection of rfc parameter</param>
		/// <param name="methodParams">collection of .net parameter</param>
		private void RfcParamsToNetParams(RFC_PARAMETER[] paramsIn, RFC_TABLE[] tables, ParameterMap[] paramMaps, ref object[] MethodParams)
		{
			int i = 0;
			Encoding enc = Connection.CodepageEncoding;

			for (i = 0; i < MethodParams.Length; i++)
			{
				if (paramMaps[i].isTable)
				{
					if (paramMaps[i].direction == RFCINOUT.RFCINOUT_IN ||
						paramMaps[i].direction == RFCINOUT.RFCINOUT_INOUT)
					{
						MethodParams[i] = RfcStructureUtil.FillListWithITab(conn, null, 
							tables[paramMaps[i].rfcPosIn].ithandle,
							paramMaps[i].t, 
							paramMaps[i].structInfo);
					}
				}
				else 
				{
					if (paramMaps[i].direction == RFCINOUT.RFCINOUT_IN
						|| paramMaps[i].direction == RFCINOUT.RFCINOUT_INOUT
						)
					{
						// Type codes of 31 and above are treated as structures and copied byte for
						// byte. Lower codes are scalars.
						if (paramMaps[i].rfctype >= 31)
						{
							// Two extra bytes beyond the structure length are allocated, but only
							// length bytes are copied from native memory.
							Byte[] structData = new Byte[paramMaps[i].structInfo.length + 2];
							System.Runtime.InteropServices.Marshal.Copy(paramsIn[paramMaps[i].rfcPosIn].addr, structData, 0, paramMaps[i].structInfo.length);

							PropertyInfo[] pis = RfcStructureUtil.GetTypeProperties(paramMaps[i].t);
							MethodParams[i] = RfcStructureUtil.FromRfcStructure(structData, paramMaps[i].t, enc, pis, paramMaps[i].structInfo);
						}
						else
						{
							MethodParams[i] = RfcMarshal.RfcScalarParamToNetScalarParam(
								Connection,
								paramMaps[i].t,
								paramsIn[paramMaps[i].rfcPosIn].name, 
								paramsIn[paramMaps[i].rfcPosIn].addr, 
								(RFCTYPE)paramMaps[i].rfctype, ref paramMaps[i].len,
								paramMaps[i].decimals
								);
						}
					}
				}
			}
		}

		/// <summary>
		/// Convert output parameter in .net managed parameter call to native RFC call. it's no use for serialize
		/// but for bthing like dataset, CLR marshalling is unacceptable.
		/// </summary>
		/// <param name="MethodParams">collection of .net parameter</param>
		/// <param name="paramsOut">collection of rfc parameter</param>
		private void NetParamsToRfcParams(object[] MethodParams, ParameterMap[] paramMaps, ref RFC_PARAMETER[] paramsOut, ref RFC_TABLE[] tables)
		{
			//
			// convert to SAP method parameter
			//
			int i = 0;
			for (i = 0; i < MethodParams.Length; i++)
			{
				// A null output value leaves the native parameter or table untouched.
				if (MethodParams[i] != null)
				{
					if (paramMaps[i].isTable)
					{
						if (paramMaps[i].direction == RFCINOUT.RFCINOUT_INOUT 
							|| paramMaps[i].direction == RFCINOUT.RFCINOUT_OUT)
						{
							// The converter may return a different table handle, so the table
							// entry is updated to it.
							int newIthand = RfcStructureUtil.GetITabFromList(this.Connection, MethodParams[i], paramMaps[i].t, paramMaps[i].structInfo, tables[paramMaps[i].rfcPosOut].ithandle);
							tables[paramMaps[i].rfcPosOut].ithandle = newIthand;
						}
					}
					else if (paramMaps[i].direction == RFCINOUT.RFCINOUT_OUT 
						|| paramMaps[i].direction == RFCINOUT.RFCINOUT_INOUT)
					{
						if (paramMaps[i].rfctype >= 31)
						{
							PropertyInfo[] pis = RfcStructureUtil.GetTypeProperties(paramMaps[i].t);
							// The buffer is twice the structure size for a Unicode partner, but
							// only structInfo.length bytes are copied to the native parameter.
							Byte[] structData = new Byte[paramMaps[i].structInfo.length*2 + 2]; //Unicode needs the double of size
							RfcStructureUtil.ToRfcStructure(MethodParams[i], structData, paramMaps[i].t, this.Connection.CodepageEncoding, this.Connection.IsPartnerUnicodeSystem, pis, paramMaps[i].structInfo);
							System.Runtime.InteropServices.Marshal.Copy(structData, 0, paramsOut[paramMaps[i].rfcPosOut].addr,paramMaps[i].structInfo.length);
						}
						else
						{
							paramsOut[paramMaps[i].rfcPosOut].addr = RfcMarshal.NetScalarParamToRfcScalarParam(
								MethodParams[i], 
								paramMaps[i].t, 
								paramsOut[paramMaps[i].rfcPosOut].name,
								this.Connection,
								(RFCTYPE)paramMaps[i].rfctype,
								ref paramsOut[paramMaps[i].rfcPosOut].leng,
								paramMaps[i].decimals,
								paramsOut[paramMaps[i].rfcPosOut].addr
								);
						}
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Reads the name of the function the partner calls on hRfc.
		/// </summary>
		private static RFC_RC GetRfcFunctionName(int hRfc, out string functionName)
		{
			IntPtr buf = RfcMarshal.AllocZeroed(31);
			try
			{
				RFC_RC rc = (RFC_RC)RfcApi.RfcGetName(hRfc, buf);
				functionName = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(buf).Trim();
				return rc;
			}
			finally
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal(buf);
			}
		}

		/// <summary>
		/// Builds the library's arrays for the server method: paramsIn receives what the caller
		/// sends, paramsOut what the method hands back, and each table has one entry for both. The
		/// result holds one argument per method parameter, with paramMaps lined up to it; a table
		/// the caller only receives starts as an empty list.
		/// </summary>
		private object[] PrepareServerParameters(Type t, MethodInfo method, out RFC_PARAMETER[] paramsIn,
			out RFC_PARAMETER[] paramsOut, out RFC_TABLE[] tables, out ParameterMap[] paramMaps)
		{
			ParameterInfo[] pis = method.GetParameters();
			ArrayList parsIn = new ArrayList(), parsOut = new ArrayList(), tabs = new ArrayList();
			object[] methodParams = new object[pis.Length];
			paramMaps = new ParameterMap[pis.Length];

			for (int i = 0; i < pis.Length; i++)
			{
				RfcParameterAttribute pa = GetParameterRfcAttribute(conn, t, method, pis[i]);
				if (pa == null)
					throw new RfcException("Parameter " + pis[i].Name + " of " + method.Name + " has no RfcParameter attribute.");

				ParameterMap pm = RfcMarshal.MapParameter(conn, pis[i], pa);
				pm.netPosIn = i;
				if (pm.isTable)
				{
					pm.rfcPosIn = pm.rfcPosOut = tabs.Count;
					tabs.Add(RfcMarshal.NewRfcTable(pa.AbapName, pm));
					if (pa.Direction == RFCINOUT.OUT && typeof(SAPTable).IsAssignableFrom(pm.t))
						methodParams[i] = Activator.CreateInstance(pm.t);
				}
				else
				{
					if (pa.Direction != RFCINOUT.OUT)
					{
						pm.rfcPosIn = parsIn.Count;
						parsIn.Add(RfcMarshal.NewRfcParameter(pa.AbapName, pm));
					}
					if (pa.Direction != RFCINOUT.IN)
					{
						pm.rfcPosOut = parsOut.Count;
						parsOut.Add(RfcMarshal.NewRfcParameter(pa.AbapName, pm));
					}
				}
				paramMaps[i] = pm;
			}

			parsIn.Add(new RFC_PARAMETER());
			parsOut.Add(new RFC_PARAMETER());
			tabs.Add(new RFC_TABLE());
			paramsIn = (RFC_PARAMETER[])parsIn.ToArray(typeof(RFC_PARAMETER));
			paramsOut = (RFC_PARAMETER[])parsOut.ToArray(typeof(RFC_PARAMETER));
			tables = (RFC_TABLE[])tabs.ToArray(typeof(RFC_TABLE));
			return methodParams;
		}

		#region rfc attributes

		private static RfcMethodAttribute GetMethodRfcAttribute(SAPConnection conn, Type t, MethodInfo m)
		{
			// The cache key is the type name plus the method name, so overloads share a single
			// attribute entry. A method with no attribute yields null, is never cached, and is
			// looked up again on each call. One lock serves every server type, as the cache is
			// shared and takes one writer.
			lock(_methodRfcAttributes)
			{
				RfcMethodAttribute ma = (RfcMethodAttribute)_methodRfcAttributes[t.FullName + m.Name];
				if(ma == null)
				{
					ma = SAP.Connector.Rfc.RfcAttributeUtil.GetRfcMethodAttribute(conn, m);
					_methodRfcAttributes[t.FullName + m.Name] = ma;
				}
				return ma;
			}
		}

		private static RfcParameterAttribute GetParameterRfcAttribute(SAPConnection conn, Type t, MethodInfo m, ParameterInfo p)
		{
			lock(_parameterRfcAttributes)
			{
				// Parameters are keyed by type, method and parameter name. The same overload
				// sharing applies here.
				RfcParameterAttribute pa = (RfcParameterAttribute)_parameterRfcAttributes[t.FullName + m.Name + p.Name];
				if(pa == null)
				{
					pa = SAP.Connector.Rfc.RfcAttributeUtil.GetRfcParameterAttribute(conn, p);
					_parameterRfcAttributes[t.FullName + m.Name + p.Name] = pa;
				}
				return pa;
			}
		}
		#endregion
	}
}
