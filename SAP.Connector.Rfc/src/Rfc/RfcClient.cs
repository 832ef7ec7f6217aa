/*
 * Runs remote function calls for generated proxy classes. RfcInvoke finds the proxy method and its
 * RFC attributes, which are cached in static tables shared by all instances. It then builds native
 * parameter and table arrays through PrepareClientParameters and calls the RFC library while
 * holding the connection's lock. Callbacks from the remote side are served through the proxy's
 * CallbackServer, out values are converted back to .NET objects, native buffers are freed, and
 * timings and byte counts go into the connection's PerformanceData. tRfcInvoke and qRfcInvoke
 * prepare parameters the same way but send inputs only, together with a transaction ID that
 * ConfirmTID takes. BeginRfcInvoke and EndRfcInvoke run RfcInvoke through a delegate and refresh
 * bound tables when the callback belongs to a Control.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;

namespace SAP.Connector.Rfc
{
    /// <summary>
    /// Implementation of a RFC Client. Provides methods for RFC execution.
    /// </summary>
    public class RfcClient : IRfcClient
    {
        // cache for method Attributes.
        static private Hashtable _methodRfcAttributes = new Hashtable(10);
        // cache for parameter Attributes.
        static private Hashtable _ParameterRfcAttributes = new Hashtable(10);
        // cache for methods
        static private Hashtable _methods = new Hashtable(10);

        /// <summary>
        /// Every invoke method and ConfirmTID overwrite this with the proxy's Connection before
        /// use, so a connection made by a constructor is replaced by the proxy's own.
        /// PrepareClientParameters reads this field, so it must be set before that call.
        /// </summary>
        internal SAPConnection conn = null;
        internal string connString = "";

        /// <summary>
        /// Maps the IAsyncResult of each pending asynchronous call whose callback is an instance
        /// method of a Control to that Control, so EndRfcInvoke knows what to refresh.
        /// </summary>
        Hashtable controlCallers = new Hashtable(5);

        /// <summary>
        /// RfcClient constructor
        /// </summary>
        public RfcClient() {}

        /// <summary>
        /// RfcClient constructor with connectionString
        /// </summary>
        /// <param name="ConnectionString">connection string</param>
        public RfcClient(string ConnectionString)
        {
            // A null string leaves conn null; no connection is created until a proxy supplies one.
            if (ConnectionString == null) return;
            conn = new SAPConnection(ConnectionString);
        }

        /// <summary>
        /// RfcClient constructor using a not connected Destination
        /// </summary>
        /// <param name="destination">destination</param>
        public RfcClient(Destination destination)
        {
            // A null destination or an empty connection string both leave conn null.
            string newConnString = (destination == null) ? "" : destination.ConnectionString;
            if (newConnString.Length > 0)
                conn = new SAPConnection(newConnString);
        }

        /// <summary>
        /// Invoke a Rfc. This method is normally called from generated proxies which inherit from
        /// class SAPClient
        /// </summary>
        /// <param name="proxy">client proxy</param>
        /// <param name="method">method</param>
        /// <param name="methodParamsIn">input parameters</param>
        /// <returns></returns>
        public object[] RfcInvoke(SAPClient proxy, string method, object[] methodParamsIn)
        {
            NCoTrace.WriteInfo("Call method {0}", method);

            // The cast with as turns a missing connection, or one of another type, into null,
            // which is rejected just below.
            conn = proxy.Connection as SAPConnection;

            if (conn == null)
            {
                RfcException x = new RfcException("Invalid connection.");
                NCoTrace.WriteError(x.Message);
                throw x;
            }

            // Both clocks start before the lock is taken, so each span includes any wait for other
            // calls on the same connection.
            int timeMethod = Environment.TickCount;

            int bytesSent = 0;
            int bytesReceived = 0;
            int timeRfc = Environment.TickCount;


            // Every call in this class on this connection locks it, so the handle, the performance
            // data and the callback server's Connection are used by one call at a time.
            lock (conn)
            {
                // A handle of 0 means the connection is not open. Opening it here also resets the
                // performance counters, so totals count from this open onward.
                if (conn.hRfc == 0)
                {
                    conn.RfcOpen();
                    conn.performanceData.Clear();
                }

                MethodInfo m = null;
                Type proxyType = proxy.GetType();
                // The name lookup sets m through ref, either from the method cache or from
                // reflection.
                RfcMethodAttribute methodAttr = GetMethodRfcAttribute(conn, proxyType, method, ref m);

                // m stays null when no member with this name carries an RFC method attribute.
                if (m == null)
                {
                    RfcException x = new RfcException("invalid method" + method + ".");
                    NCoTrace.WriteError(x.Message);
                    throw x;
                }

                RFC_PARAMETER[] rfcParamsIn, rfcParamsOut;
                RFC_TABLE[] rfcTables;
                ParameterMap[] map;

                /* create RFC API parameters from net parameters */
                object[] retVal = PrepareClientParameters(proxyType, m, false, methodParamsIn, out rfcParamsIn, out rfcParamsOut, out rfcTables, out map);

                // The attribute's AbapName is used when it is non-empty; otherwise the .NET method
                // name is sent unchanged. For example, a null or empty AbapName on method GetData
                // sends "GetData".
                string abapMethod =
                    (methodAttr != null && methodAttr.AbapName != null && methodAttr.AbapName.Length > 0) ?
                    methodAttr.AbapName : method;

                // Counted before the call, while the input parameters and tables hold the data
                // being sent.
                bytesSent = PerformanceData.GetBytesSentOrReceived(rfcParamsIn, rfcTables);

                IntPtr errorInfo = IntPtr.Zero;
                RFC_RC callRecRc = (RFC_RC)RfcApi.RfcCallReceive(conn.hRfc, abapMethod, rfcParamsIn, rfcParamsOut, rfcTables, out errorInfo);

                string code = Marshal.PtrToStringAnsi(errorInfo);

                // RFC_CALL means the remote side calls back into this client before returning. The
                // loop serves one callback per pass until another return code arrives.
                while (RFC_RC.RFC_CALL == callRecRc)
                {
                    // ABAP backcall
                    SAPServer server = proxy.CallbackServer as SAPServer;

                    // The callback is served on the same handle, and the server is given this
                    // connection so it can reuse its settings.
                    if (server != null)
                    {
                        //use just created connection as cache for connection info.
                        server.Connection = conn;
                        callRecRc = server.NetInvoke(conn.hRfc, null);
                    }
                    else
                    {
                        // Without a callback server, an error message goes back to the remote
                        // side. RFC_EXCEPTION then ends the loop and leads to the error path
                        // below.
                        RfcApi.RfcRaiseErrorMessage(conn.hRfc, "CALLBACK FUNCTION NOT IMPLEMENTED", null, "");
                        callRecRc = RFC_RC.RFC_EXCEPTION;
                    }

                    // After a callback is served, RfcReceive waits for the next event. Another
                    // RFC_CALL repeats the loop, and RFC_OK ends it with the out parameters and
                    // tables filled. A failed callback leaves the loop with its own code.
                    if (callRecRc == RFC_RC.RFC_OK)
                    {
                        // receive caller return
                        IntPtr cd = IntPtr.Zero;
                        callRecRc = (RFC_RC)RfcApi.RfcReceive(conn.hRfc, rfcParamsOut, rfcTables, out cd);
                        code = Marshal.PtrToStringAnsi(cd);
                    }
                }

                // This span covers the lock wait, parameter preparation, the call and every
                // callback. For example, a start at 1000 ms and a loop end at 1250 ms give 250.
                timeRfc = Environment.TickCount - timeRfc;

                // Inputs are freed on both paths. Out parameters and tables are freed in the error
                // branch before the throw, or after conversion on success.
                RFC_PARAMETER.FreeParameters(rfcParamsIn);

                if (callRecRc != RFC_RC.RFC_OK)
                {
                    RFC_ERROR_INFO_EX rfcErrorInfoEx = new RFC_ERROR_INFO_EX();
                    // The library's last error is read into rfcErrorInfoEx and turned into an
                    // exception using the connection's code page and language. Failed calls
                    // therefore never reach SetValues.
                    RfcApi.RfcLastErrorEx(rfcErrorInfoEx);
                    RFC_PARAMETER.FreeParameters(rfcParamsOut);
                    RFC_TABLE.FreeTables(rfcTables);
                    
                    SAPConnection.ThrowRfcException(rfcErrorInfoEx, conn.CodepageEncoding, conn.languageCode);
                }

                // map lines up with retVal, one entry per ref or out parameter. A null entry
                // leaves the value that PrepareClientParameters put in retVal, which is the
                // caller's input for ref parameters and null for out parameters.
                for (int j = 0; j < map.Length; j++)
                {
                    ParameterMap par = map[j];
                    if (par == null) continue;

                    if (par.isTable)
                    {
                        // For INOUT tables, the caller's original argument is passed along with
                        // the returned table handle. OUT-only tables pass null, so the list comes
                        // only from the handle. Tables with direction IN keep their input value.
                        if (par.direction == RFCINOUT.INOUT)
                        {
                            retVal[j] = RfcStructureUtil.FillListWithITab(conn,methodParamsIn[par.netPosIn], rfcTables[par.rfcPosOut].ithandle, par.t, par.structInfo);
                        }
                        else if (par.direction == RFCINOUT.OUT) /*if it's not input and output, it's just output.*/
                        {
                            retVal[j] = RfcStructureUtil.FillListWithITab(conn,null,rfcTables[par.rfcPosOut].ithandle, par.t, par.structInfo);
                        }
                    }
                    else
                    {
                        // Scalar and structure outputs are read from the output array slot that
                        // PrepareClientParameters recorded in rfcPosOut.
                        RFC_PARAMETER rfcParameter = rfcParamsOut[par.rfcPosOut];

                        // rfctype values of 31 and above take the structure path.
                        // structInfo.length bytes are copied from native memory into a managed
                        // buffer two bytes larger. For example, length 40 gives a 42-byte buffer
                        // whose last two bytes stay zero. That buffer is then read into an object
                        // of type par.t through its properties.
                        if (par.rfctype >= 31)
                        {
                            byte[] bufferStructFill = new byte[par.structInfo.length + 2];
                            Marshal.Copy(rfcParameter.addr, bufferStructFill, 0, par.structInfo.length);

                            PropertyInfo[] structProps = RfcStructureUtil.GetTypeProperties(par.t);

                            retVal[j] = RfcStructureUtil.FromRfcStructure(bufferStructFill, par.t, conn.CodepageEncoding, structProps, par.structInfo);
                        }
                        else
                        {
                            // par.len is passed by ref, and the updated length is written back to
                            // leng so that the byte count below sees it.
                            retVal[j] = RfcMarshal.RfcScalarParamToNetScalarParam(conn, par.t, rfcParameter.name, rfcParameter.addr, (RFCTYPE)par.rfctype, ref par.len,par.decimals);
                            rfcParamsOut[par.rfcPosOut].leng = par.len;
                        }
                    }
                }

                // Counted before freeing, because the count reads leng values and row counts from
                // the native table handles.
                bytesReceived = PerformanceData.GetBytesSentOrReceived(rfcParamsOut, rfcTables);

                RFC_PARAMETER.FreeParameters(rfcParamsOut);
                RFC_TABLE.FreeTables(rfcTables);

                timeMethod = Environment.TickCount - timeMethod;

                // Replaces the last-call values and adds to the running totals. Only calls that
                // got RFC_OK arrive here.
                conn.performanceData.SetValues(method, abapMethod, bytesSent, bytesReceived, timeMethod, timeRfc);

                return retVal;
            }
        }

        /// <summary>
        /// Begin RFC invoke calling method Invoke
        /// </summary>        
        /// <param name="proxy">client proxy</param>
        /// <param name="method">method</param>
        /// <param name="methodParamsIn">input parameters</param>
        /// <param name="callback">optional callback</param>
        /// <param name="asyncState">optional state of async</param>
        /// <returns>instance of IAsyncResult</returns>
        public IAsyncResult BeginRfcInvoke(SAPClient proxy, string method, object[] methodParamsIn, AsyncCallback callback, object asyncState)
        {
            IAsyncResult ar = null;
            Control c = null;

            // A callback whose Target is a Control marks the call as bound to a form. Change
            // notification on the inputs is turned off, and EndRfcInvoke later refreshes bound
            // tables. A static callback has a null Target and takes neither step.
            if (callback != null)
            {
                c = callback.Target as Control;
                if (c != null)
                {
                    proxy.TurnOffChangeNotification(methodParamsIn);
                }
            }

            // BeginInvoke on the delegate runs RfcInvoke on a thread-pool thread. The caller must
            // later pass the returned IAsyncResult to EndRfcInvoke to get the results.
            RfcInvokeDelegate invokeDelegate = new RfcInvokeDelegate(this.RfcInvoke);
            // Entries are keyed by the IAsyncResult and removed in EndRfcInvoke. A call that is
            // never ended leaves its entry, and the Control it references, in this table. The
            // entry is stored under the table's lock before a callback's EndRfcInvoke can look.
            lock (controlCallers)
            {
                ar = invokeDelegate.BeginInvoke(proxy, method, methodParamsIn, callback, asyncState);
                if (c != null) controlCallers[ar] = c;
            }

            return ar;
        }

        /// <summary>
        /// End RFC invoke from async delegate
        /// </summary>
        /// <param name="proxy">client proxy</param>
        /// <param name="ar">IAsyncResult instance in course.</param>
        /// <returns></returns>
        public object[] EndRfcInvoke(SAPClient proxy, IAsyncResult ar)
        {
            // ar must come from BeginRfcInvoke. Its AsyncResult carries the delegate, and
            // EndInvoke waits for completion and rethrows any exception thrown by RfcInvoke.
            RfcInvokeDelegate d = (RfcInvokeDelegate)((AsyncResult)ar).AsyncDelegate;
            object[] ret = d.EndInvoke(ar);

            // if the call was made in the context 
            // of a form, refresh bound grids
            Control c;
            lock (controlCallers)
            {
                // The Hashtable indexer returns null for a missing key, so calls started without a
                // Control skip the refresh.
                c = (Control)controlCallers[ar];
                controlCallers.Remove(ar);
            }

            if (c != null) 
            {
                // Passes the returned values together with the Control that started the call, so
                // the proxy can refresh the tables bound on it.
                proxy.RefreshBoundTables(ret, c);
            }
            return ret;
        }

        /// <summary>
        /// Invoke a tRFC
        /// </summary>
        /// <param name="proxy">client proxy</param>
        /// <param name="method">method</param>
        /// <param name="methodParamsIn">input parameters</param>
        /// <param name="tid">Transaction ID</param>
        public void tRfcInvoke(SAPClient proxy, string method, object[] methodParamsIn, RfcTID tid)
        {
            // Same connection handling as RfcInvoke; the proxy's connection replaces the field.
            conn = proxy.Connection as SAPConnection;

            if (conn == null)
            {
                RfcException x = new RfcException("Invalid RFC connection.");
                NCoTrace.WriteError(x.Message);
                throw x;
            }

            int timeMethod = Environment.TickCount;

            int bytesSent = 0;
            int bytesReceived = 0;
            int timeRfc = Environment.TickCount;


            lock (conn)
            {
                // A closed connection is opened here through Open, and the counters are reset as
                // in RfcInvoke.
                if (conn.hRfc == 0)
                {
                    conn.Open();
                    conn.performanceData.Clear();
                }

                MethodInfo m = null;
                Type proxyType = proxy.GetType();
                RfcMethodAttribute methodAttr = GetMethodRfcAttribute(conn, proxyType, method, ref m);

                if (m == null)
                {
                    RfcException x = new RfcException("invalid method" + method + ".");
                    NCoTrace.WriteError(x.Message);
                    throw x;
                }

                RFC_PARAMETER[] rfcParamsIn, rfcParamsOut;
                RFC_TABLE[] rfcTables;
                ParameterMap[] map;

                /* create RFC API parameters from net parameters */
                PrepareClientParameters(proxyType, m, true, methodParamsIn, out rfcParamsIn, out rfcParamsOut, out rfcTables, out map);

                string abapMethod =
                    (methodAttr != null && methodAttr.AbapName != null && methodAttr.AbapName.Length > 0) ?
                    methodAttr.AbapName : method;

                // With isTRfc true, PrepareClientParameters puts no entries in the output array
                // and leaves every map entry null. Only inputs and tables are counted and sent,
                // and the returned values are discarded.
                bytesSent = PerformanceData.GetBytesSentOrReceived(rfcParamsIn, rfcTables);

                RFC_RC rc = RFC_RC.RFC_OK;

                unsafe
                {
                    // fixed pins the TID byte array so its address stays valid for the native
                    // call. Taking element 0 needs at least one byte.
                    fixed (byte *pb = &tid.ToBytes()[0])
                    {
                        // Only inputs, tables and the TID are passed; no output parameters are
                        // received.
                        rc = (RFC_RC)RfcApi.RfcIndirectCallEx(conn.hRfc, abapMethod, rfcParamsIn, rfcTables, (IntPtr)pb);
                    }
                }

                // Inputs and tables are freed before the return code is checked, so both the
                // success and error paths release them.
                timeRfc = Environment.TickCount - timeRfc;

                RFC_PARAMETER.FreeParameters(rfcParamsIn);
                RFC_TABLE.FreeTables(rfcTables);

                if (rc != RFC_RC.RFC_OK)
                {
                    RFC_ERROR_INFO_EX rfcErrorInfoEx = new RFC_ERROR_INFO_EX();
                    RfcApi.RfcLastErrorEx(rfcErrorInfoEx);

                    SAPConnection.ThrowRfcException(rfcErrorInfoEx, conn.CodepageEncoding, conn.languageCode);
                }

                // bytesReceived stays 0 for transactional calls, so only bytesSent and the times
                // add to the totals.
                timeMethod = Environment.TickCount - timeMethod;
                conn.performanceData.SetValues(method, abapMethod, bytesSent, bytesReceived, timeMethod, timeRfc);
            }
        }

        /// <summary>
        /// Invoke qRFC
        /// </summary>
        /// <param name="proxy">client proxy</param>
        /// <param name="method">method</param>
        /// <param name="methodParamsIn">input parameters</param>
        /// <param name="qItem">qRfc Queue information</param>
        public void qRfcInvoke(SAPClient proxy, string method, object[] methodParamsIn, RfcQueueItem qItem)
        {
            // Same connection handling as RfcInvoke.
            conn = proxy.Connection as SAPConnection;

            if (conn == null)
            {
                RfcException x = new RfcException("Invalid RFC connection.");
                NCoTrace.WriteError(x.Message);
                throw x;
            }

            int timeMethod = Environment.TickCount;

            int bytesSent = 0;
            int bytesReceived = 0;
            int timeRfc = Environment.TickCount;


            lock (conn)
            {
                if (conn.hRfc == 0)
                {
                    // A closed connection is opened here, and its counters are reset.
                    conn.Open();
                    conn.performanceData.Clear();
                }

                MethodInfo m = null;
                Type proxyType = proxy.GetType();
                RfcMethodAttribute methodAttr = GetMethodRfcAttribute(conn, proxyType, method, ref m);

                if (m == null)
                {
                    RfcException x = new RfcException("invalid method" + method + ".");
                    NCoTrace.WriteError(x.Message);
                    throw x;
                }

                RFC_PARAMETER[] rfcParamsIn, rfcParamsOut;
                RFC_TABLE[] rfcTables;
                ParameterMap[] map;

                /* create RFC API parameters from net parameters */
                PrepareClientParameters(proxyType, m, true, methodParamsIn, out rfcParamsIn, out rfcParamsOut, out rfcTables, out map);

                // The ABAP name is resolved the same way as in RfcInvoke.
                string abapMethod =
                    (methodAttr != null && methodAttr.AbapName != null && methodAttr.AbapName.Length > 0) ?
                    methodAttr.AbapName : method;

                bytesSent = PerformanceData.GetBytesSentOrReceived(rfcParamsIn, rfcTables);

                RFC_RC rc = RFC_RC.RFC_OK;

                unsafe
                {
                    // Pins the queue item's TID bytes for the call, as in tRfcInvoke.
                    fixed (byte *pb = &qItem.TID.ToBytes()[0])
                    {
                        // The queue name and index from qItem go with the inputs, tables and TID;
                        // nothing is received back.
                        rc = (RFC_RC)RfcApi.RfcQueueInsert(conn.hRfc, abapMethod, rfcParamsIn, rfcTables, qItem.QueueName, qItem.QueueIndex, (IntPtr)pb);
                    }
                }


                // Buffers are released before the return code is checked, so they are freed on
                // failure too.
                timeRfc = Environment.TickCount - timeRfc;

                RFC_PARAMETER.FreeParameters(rfcParamsIn);
                RFC_TABLE.FreeTables(rfcTables);

                if (rc != RFC_RC.RFC_OK)
                {
                    RFC_ERROR_INFO_EX rfcErrorInfoEx = new RFC_ERROR_INFO_EX();
                    RfcApi.RfcLastErrorEx(rfcErrorInfoEx);

                    SAPConnection.ThrowRfcException(rfcErrorInfoEx, conn.CodepageEncoding, conn.languageCode);
                }

                // As with tRFC, bytesReceived stays 0 in the recorded values.
                timeMethod = Environment.TickCount - timeMethod;
                conn.performanceData.SetValues(method, abapMethod, bytesSent, bytesReceived, timeMethod, timeRfc);
            }
        }

        /// <summary>
        /// Confirm TID
        /// </summary>
        /// <param name="proxy">client proxy</param>
        /// <param name="tid">TID</param>
        public void  ConfirmTID(SAPClient proxy, RfcTID tid)
        {
            RFC_RC rc = RFC_RC.RFC_OK;

            // Same connection handling as the invoke methods, but the handle is used as it stands
            // and is not opened here.
            conn = proxy.Connection as SAPConnection;

            if (conn == null)
            {
                RfcException x = new RfcException("Invalid RFC connection.");
                NCoTrace.WriteError(x.Message);
                throw x;
            }

            // Takes the same lock as the invoke methods, so confirmation cannot overlap a call on
            // this connection.
            lock( conn)
            {
                unsafe
                {
                    // Pins the TID bytes for the native confirmation.
                    fixed (byte* pb = &tid.ToBytes()[0])
                    {
                        rc = (RFC_RC)RfcApi.RfcConfirmTransID(conn.hRfc, (IntPtr)pb);
                    }
                }
                // A failed confirmation becomes an exception in the same way as a failed call.
                if (rc != RFC_RC.RFC_OK)
                {
                    RFC_ERROR_INFO_EX rfcErrorInfoEx = new RFC_ERROR_INFO_EX();
                    RfcApi.RfcLastErrorEx(rfcErrorInfoEx);

                    SAPConnection.ThrowRfcException(rfcErrorInfoEx, conn.CodepageEncoding, conn.languageCode);
                }
            }
        }

        /// <summary>
        /// Turns the proxy method's RFC parameters into the library's arrays. methodParamsIn holds
        /// the method's by-value and ref arguments in order; the result holds one entry per ref or
        /// out parameter, with map lined up to it. A transactional call (isTRfc) sends inputs only.
        /// Each array ends with an empty entry.
        /// </summary>
        private object[] PrepareClientParameters(Type proxyType, MethodInfo m, bool isTRfc, object[] methodParamsIn,
            out RFC_PARAMETER[] rfcParamsIn, out RFC_PARAMETER[] rfcParamsOut, out RFC_TABLE[] rfcTables, out ParameterMap[] map)
        {
            // parsIn, parsOut and tables become the native arrays. maps and retVal get one entry
            // per ref or out parameter of the method.
            ArrayList parsIn = new ArrayList(), parsOut = new ArrayList(), tables = new ArrayList();
            ArrayList maps = new ArrayList(), retVal = new ArrayList();
            // Advances only for input parameters that carry an RFC attribute, since only those are
            // in methodParamsIn.
            int netPosIn = 0;

            foreach (ParameterInfo p in m.GetParameters())
            {
                // An out parameter takes no argument. A ref parameter is both input and output.
                // For (string a, ref int b, out T c), methodParamsIn is [a, b] and the result is
                // [b, null].
                bool isInput = !p.IsOut;
                bool isOutput = p.ParameterType.IsByRef;
                // A null or too-short methodParamsIn yields null for the missing values instead of
                // an index error.
                object value = (isInput && methodParamsIn != null && netPosIn < methodParamsIn.Length) ? methodParamsIn[netPosIn] : null;
                RfcParameterAttribute pa = GetParameterRfcAttribute(conn, proxyType, m, p);
                if (pa == null)
                {
                    // Arguments without an RFC attribute, such as the TID of a tRFC method, are
                    // not among methodParamsIn.
                    if (isOutput) { maps.Add(null); retVal.Add(null); }
                    continue;
                }

                // The map records the parameter's type, RFC type, length, decimals and structure
                // layout.
                ParameterMap pm = RfcMarshal.MapParameter(conn, p, pa);
                // Out parameters get -1, because they have no slot in methodParamsIn.
                pm.netPosIn = isInput ? netPosIn++ : -1;
                // The attribute's Direction decides what is sent and received, not the C# ref or
                // out form. getsOut is false for every transactional call.
                bool sendsIn = pa.Direction != RFCINOUT.OUT;
                bool getsOut = pa.Direction != RFCINOUT.IN && !isTRfc;

                // A table uses one slot for both directions, so rfcPosIn and rfcPosOut are equal.
                // An OUT-only table gets no handle filled from the value here.
                if (pm.isTable)
                {
                    RFC_TABLE tab = RfcMarshal.NewRfcTable(pa.AbapName, pm);
                    // Arrays and lists are converted by separate helpers; the list helper is given
                    // a starting value of 0.
                    if (sendsIn)
                        tab.ithandle = pm.t.IsArray ?
                            RfcStructureUtil.GetITabFromArray(conn, value, pm.t, pm.structInfo) :
                            RfcStructureUtil.GetITabFromList(conn, value, pm.t, pm.structInfo, 0);
                    pm.rfcPosIn = pm.rfcPosOut = tables.Count;
                    tables.Add(tab);
                }
                else
                {
                    if (sendsIn)
                    {
                        RFC_PARAMETER par = RfcMarshal.NewRfcParameter(pa.AbapName, pm);
                        if (pm.structInfo != null)
                        {
                            // The buffer holds twice the length plus two bytes, but only pm.len
                            // bytes are copied to the native address. For example, len 40 gives an
                            // 82-byte buffer, of which 40 bytes are copied.
                            byte[] buf = new byte[pm.len * 2 + 2];
                            RfcStructureUtil.ToRfcStructure(value, buf, pm.t, conn.CodepageEncoding, conn.IsPartnerUnicodeSystem,
                                RfcStructureUtil.GetTypeProperties(pm.t), pm.structInfo);
                            Marshal.Copy(buf, 0, par.addr, pm.len);
                        }
                        else
                        {
                            // Returns the native address to use and sets leng through ref. The
                            // address that NewRfcParameter made is passed in.
                            par.addr = RfcMarshal.NetScalarParamToRfcScalarParam(value, pm.t, pa.AbapName, conn,
                                (RFCTYPE)pm.rfctype, ref par.leng, pm.decimals, par.addr);
                        }
                        pm.rfcPosIn = parsIn.Count;
                        parsIn.Add(par);
                    }
                    if (getsOut)
                    {
                        // Outputs get their own parameter entry, separate from the input one, and
                        // their own index.
                        pm.rfcPosOut = parsOut.Count;
                        parsOut.Add(RfcMarshal.NewRfcParameter(pa.AbapName, pm));
                    }
                }

                if (isOutput)
                {
                    // A null map entry tells RfcInvoke to keep value, the caller's input for ref
                    // parameters and null for out parameters.
                    maps.Add(getsOut ? pm : null);
                    retVal.Add(value);
                }
            }

            // Each native array ends with a default entry. GetBytesSentOrReceived stops counting
            // at the first entry whose nlen is 0.
            parsIn.Add(new RFC_PARAMETER());
            parsOut.Add(new RFC_PARAMETER());
            tables.Add(new RFC_TABLE());
            rfcParamsIn = (RFC_PARAMETER[])parsIn.ToArray(typeof(RFC_PARAMETER));
            rfcParamsOut = (RFC_PARAMETER[])parsOut.ToArray(typeof(RFC_PARAMETER));
            rfcTables = (RFC_TABLE[])tables.ToArray(typeof(RFC_TABLE));
            map = (ParameterMap[])maps.ToArray(typeof(ParameterMap));
            // Returned values line up with map, and RfcInvoke overwrites the entries whose map
            // entry is not null.
            return retVal.ToArray();
        }

        /// <summary>
        /// Get Rfc Attributes of a method
        /// </summary>
        /// <param name="conn">SAP Connection instance</param>
        /// <param name="t">type</param>
        /// <param name="method">name of method</param>
        /// <param name="m">Method Info</param>
        /// <returns>methodInfo</returns>
        private static RfcMethodAttribute GetMethodRfcAttribute(SAPConnection conn, Type t, string method, ref MethodInfo m)
        {
            // One lock for every proxy type, as the caches are shared and take one writer.
            lock (_methodRfcAttributes)
            {
                // Attributes are keyed by system ID, type full name and method name joined as
                // plain strings. Methods are keyed without the system ID.
                RfcMethodAttribute methodAttr = (RfcMethodAttribute)_methodRfcAttributes[conn.SystemID + t.FullName + method];
                m = (MethodInfo)_methods[t.FullName + method];

                // A stored null reads the same as a missing entry, so methods with no attribute
                // repeat the reflection on every lookup.
                if (methodAttr == null)
                {
                    // Overloads with any visibility are searched, and the first one carrying an
                    // RFC method attribute supplies both the attribute and m.
                    MemberInfo[] mi = t.GetMember(method, MemberTypes.Method, BindingFlags.Instance |BindingFlags.Public|BindingFlags.NonPublic);

                    for (int i = 0; i < mi.Length; i++)
                    {
                        // The connection is passed so the attribute lookup can depend on it.
                        methodAttr = RfcAttributeUtil.GetRfcMethodAttribute(conn, mi[i]);

                        if (methodAttr != null)
                        {
                            m = mi[i] as MethodInfo;
                            break;
                        }
                    }

                    _methodRfcAttributes[conn.SystemID + t.FullName + method] = methodAttr;
                    _methods[t.FullName + method] = m;
                }

                return methodAttr;
            }
        }

        /// <summary>
        /// Get rfc method attribute
        /// </summary>
        /// <param name="conn">SAP Connection instance</param>
        /// <param name="t">type</param>
        /// <param name="m">method info</param>
        /// <returns>methodInfo</returns>
        private static RfcMethodAttribute GetMethodRfcAttribute(SAPConnection conn, Type t, MethodInfo m)
        {
            // Uses the same cache and key as the name-based overload, so either one fills the
            // attribute for the other. This overload does not touch the method cache.
            lock (_methodRfcAttributes)
            {
                RfcMethodAttribute methodAttr = (RfcMethodAttribute)_methodRfcAttributes[conn.SystemID + t.FullName + m.Name];

                if (methodAttr == null)
                {
                    methodAttr = RfcAttributeUtil.GetRfcMethodAttribute(conn, m);
                    _methodRfcAttributes[conn.SystemID + t.FullName + m.Name] = methodAttr;
                }

                return methodAttr;
            }
        }

        /// <summary>
        /// Caches parameter attributes under system ID, type, method and parameter names joined as
        /// strings, with its own lock. A stored null again reads as missing.
        /// </summary>
        private static RfcParameterAttribute GetParameterRfcAttribute(SAPConnection conn, Type t, MethodInfo m, ParameterInfo p)
        {
            lock (_ParameterRfcAttributes)
            {
                RfcParameterAttribute ParameterAttr = (RfcParameterAttribute)_ParameterRfcAttributes[conn.SystemID + t.FullName + m.Name + p.Name];

                if (ParameterAttr == null)
                {
                    ParameterAttr = RfcAttributeUtil.GetRfcParameterAttribute(conn, p);
                    _ParameterRfcAttributes[conn.SystemID + t.FullName + m.Name + p.Name] = ParameterAttr;
                }

                return ParameterAttr;
            }
        }

    }

    /// <summary>
    /// Carries what PrepareClientParameters decided for one parameter to the result conversion in
    /// RfcInvoke. Fields are set there; len is updated again while scalar outputs are read.
    /// </summary>
    internal class ParameterMap
    {
        public Type t;
        public RFCINOUT direction;
        public bool isTable;
        /// <summary>
        /// This is the index into methodParamsIn, or -1 for out parameters.
        /// </summary>
        public int netPosIn;
        public int rfcPosIn;
        /// <summary>
        /// These are indexes into the native input and output arrays; tables use one index for
        /// both.
        /// </summary>
        public int rfcPosOut;
        public int rfctype;
        /// <summary>
        /// RfcInvoke updates this through ref during scalar conversion and copies it back to the
        /// parameter's leng.
        /// </summary>
        public int len;
        public int decimals;
        public RfcStructInfo structInfo;
    }

    /// <summary>
    /// Describes a structure's layout. length is the byte count that RfcInvoke copies out of a
    /// structure parameter.
    /// </summary>
    internal class RfcStructInfo
    {
        internal string abapName;
        internal int typeHandle;
        internal int length;
        internal RFC_TYPE_ELEMENT[] rfcFieldsDescription;
        internal bool isRfcDeepStruct;
        internal int fldcnt;
    }


    /// <summary>
    /// Performance Data
    /// </summary>
    public class PerformanceData
    {
        /// <summary>
        /// Rfc method name
        /// </summary>
        public string LastCalledMethod { get { return lastMethod; } }

        /// <summary>
        /// ABAP name of last called RFC
        /// </summary>
        public string LastCalledRFM { get { return lastRFM; } }

        /// <summary>
        /// Bytes sent for last call
        /// </summary>
        public int BytesSent { get { return bytesSent; } }

        /// <summary>
        /// Bytes received for last call
        /// </summary>
        public int BytesReceived { get { return bytesReceived; } }

        /// <summary>
        /// Execution time for last method
        /// </summary>
        public int MethodExecutionTime { get { return methodTime; } }

        /// <summary>
        /// Execution time for last RFC
        /// </summary>
        public int RfcTime { get { return rfcTime; } }

        /// <summary>
        /// Total bytes sent
        /// </summary>
        public long TotalBytesSent { get { return totalBytesSent; } }

        /// <summary>
        /// Total bytes received
        /// </summary>
        public long TotalBytesReceived { get { return totalBytesReceived; } }

        /// <summary>
        /// Total method execution time
        /// </summary>
        public long TotalMethodExecutionTime { get { return totalMethodTime; } }

        /// <summary>
        /// Total RFC execution time
        /// </summary>
        public long TotalRfcTime { get { return totalRfcTime; } }

        /// <summary>
        /// Bytes sent for last call
        /// </summary>
        internal int bytesSent = 0;

        /// <summary>
        /// Bytes received for last call
        /// </summary>
        internal int bytesReceived = 0;

        /// <summary>
        /// Execution time for last method
        /// </summary>
        internal int methodTime = 0;

        /// <summary>
        /// Execution time for last RFC
        /// </summary>
        internal int rfcTime = 0;

        /// <summary>
        /// Rfc method name
        /// </summary>
        internal string lastMethod = "";

        /// <summary>
        /// ABAP name of last called RFM
        /// </summary>
        internal string lastRFM = "";

        /// <summary>
        /// Total method execution time
        /// </summary>
        internal long totalMethodTime = 0;

        /// <summary>
        /// Total RFC execution time
        /// </summary>
        internal long totalRfcTime = 0;

        /// <summary>
        /// Total bytes sent
        /// </summary>
        internal long totalBytesSent = 0;

        /// <summary>
        /// Total bytes received
        /// </summary>
        internal long totalBytesReceived = 0;

        /// <summary>
        /// Replaces the last-call values and adds them to the totals. For example, calls sending
        /// 100 and then 60 bytes leave BytesSent at 60 and TotalBytesSent at 160.
        /// </summary>
        internal void SetValues(string method, string rfm, int bytesSent, int bytesReceived, int methodTime, int rfcTime)
        {
            this.lastMethod = method;
            this.lastRFM = rfm;
            this.bytesSent = bytesSent;
            this.totalBytesSent += bytesSent;
            this.bytesReceived = bytesReceived;
            this.totalBytesReceived += bytesReceived;
            this.methodTime = methodTime;
            this.totalMethodTime += methodTime;
            this.rfcTime = rfcTime;
            this.totalRfcTime += rfcTime;
        }

        /// <summary>
        /// Resets both the last-call values and the totals. The invoke methods call this when they
        /// open a closed connection.
        /// </summary>
        internal void Clear()
        {
            this.bytesSent = 0;
            this.bytesReceived = 0;
            this.methodTime = 0;
            this.rfcTime = 0;
            this.lastMethod = "";
            this.lastRFM = "";
            this.totalMethodTime = 0;
            this.totalRfcTime = 0;
            this.totalBytesSent = 0;
            this.totalBytesReceived = 0;
        }

        /// <summary>
        /// Sums leng over the parameters up to the terminating entry, then adds rows times row
        /// length for each table that has a handle. For example, parameters of 10 and 4 bytes plus
        /// a 3-row table of 50-byte rows give 164.
        /// </summary>
        internal static int GetBytesSentOrReceived(RFC_PARAMETER[] parameters, RFC_TABLE[] tables)
        {
            int retVal = 0;

            /* size of parameters */
            for (int i = 0; i < parameters.Length; i++)
            {
                // Stops at the default entry that PrepareClientParameters appends to every array.
                if (parameters[i].nlen == 0) break;

                retVal += parameters[i].leng;
            }

            /* size of tables. loop over  */
            for (int j = 0; j < tables.Length; j++)
            {
                if (tables[j].nlen == 0) break;

                // Tables without a handle, such as output-only tables before a call, add nothing.
                if (tables[j].ithandle != 0)
                {
                    int rows = RfcApi.ItFill(tables[j].ithandle);
                    retVal += rows * tables[j].leng;
                }
            }

            return retVal;
        }
    }

    /// <summary>
    /// Sorts RfcFieldAttribute objects by ascending Offset; any other object type fails the cast.
    /// </summary>
    internal class RfcFieldOrderComparer : IComparer
    {
        #region IComparer Members

        int IComparer.Compare(object x, object y)
        {
            RfcFieldAttribute fld1 = (RfcFieldAttribute)x;
            RfcFieldAttribute fld2 = (RfcFieldAttribute)y;

            // The difference gives the sign. For offsets 8 and 0 the result is 8, so the field at
            // offset 0 sorts first.
            return fld1.Offset - fld2.Offset;
        }

        #endregion
    }
}
