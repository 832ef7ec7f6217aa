/*
 * Logs on to a local application server with a Destination built from the command-line arguments
 * and calls STFC_CONNECTION through the ConnectionTest proxy. It then starts an IDoc receiver
 * registered at the gateway under program id EXAMPLE and submits orders.idoc to it. Submission is
 * retried while the registration is not yet in place. A ManualResetEvent, set by the EndReceive
 * handler, lets the main thread wait for the IDoc before stopping the receiver. The system-number
 * argument serves both as the system number and, as typed, as the gateway service sapgwNN.
 */
using System;
using System.IO;
using System.Threading;
using SAP.Connector;
using SAP.Connector.Rfc;

namespace Example
{
    /// <summary>
    /// A proxy of the backend's STFC_CONNECTION.
    /// </summary>
    public class ConnectionTest : SAPClient
    {
        [RfcMethod(AbapName = "STFC_CONNECTION")]
        public void StfcConnection(
            [RfcParameter(AbapName = "REQUTEXT", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.IN, Length = 255, Length2 = 510)] string requtext,
            [RfcParameter(AbapName = "ECHOTEXT", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.OUT, Length = 255, Length2 = 510)] out string echotext,
            [RfcParameter(AbapName = "RESPTEXT", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.OUT, Length = 255, Length2 = 510)] out string resptext)
        {
            // The casts rely on results holding the out values in the order of the out parameters:
            // ECHOTEXT at index 0, RESPTEXT at index 1.
            object[] results = SAPInvoke("StfcConnection", new object[] { requtext });
            echotext = (string)results[0];
            resptext = (string)results[1];
        }
    }

    /// <summary>
    /// Calls STFC_CONNECTION through a destination, then sends orders.idoc to an IDoc receiver
    /// registered at the gateway and prints what it received.
    /// Usage: mono Example.exe SYSNR USER PASSWORD
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exit code 2 signals wrong usage; 0 is returned only after the IDoc step.
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: Example.exe SYSNR USER PASSWORD");
                return 2;
            }
            string sysnr = args[0];

            Destination destination = new Destination();
            destination.AppServerHost = "localhost";
            destination.SystemNumber = short.Parse(sysnr);
            destination.Username = args[1];
            destination.Password = args[2];
            destination.Language = "EN";

            ConnectionTest proxy = new ConnectionTest();
            proxy.Connection = Connection.GetConnection(destination);
            string echotext, resptext;
            proxy.StfcConnection("Hello from the example", out echotext, out resptext);
            Console.WriteLine("ECHOTEXT: " + echotext);
            Console.WriteLine("RESPTEXT: " + resptext);
            proxy.Connection.Close();

            SAPIDocReceiver receiver = new SAPIDocReceiver("-aEXAMPLE -glocalhost -xsapgw" + sysnr);
            ManualResetEvent received = new ManualResetEvent(false);
            // BeginReceive supplies the writer that the IDoc is written to; EndReceive prints
            // e.WriteTo.
            receiver.BeginReceive += delegate(object sender, SAPIDocReceiver.ReceiveEventArgs e) { e.WriteTo = new StringWriter(); };
            receiver.EndReceive += delegate(object sender, SAPIDocReceiver.ReceiveEventArgs e)
            {
                Console.WriteLine("IDoc received:");
                Console.Write(e.WriteTo.ToString());
                received.Set();
            };
            receiver.Start();

            string idoc = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "orders.idoc");
            // Up to 51 attempts (0 through 50) with 100 ms pauses, about five seconds, before the
            // exception is rethrown. Each attempt uses a new sender and a new TID. The finally
            // block closes the connection on success too, since break still runs it.
            for (int attempt = 0; ; attempt++)
            {
                SAPIDocSender sender = new SAPIDocSender("TPNAME=EXAMPLE GWHOST=localhost GWSERV=sapgw" + sysnr);
                try
                {
                    sender.SubmitIDoc(idoc, RfcTID.NewTID());
                    break;
                }
                catch (RfcCommunicationException)
                {
                    // The receiver has not registered at the gateway yet.
                    if (attempt == 50) throw;
                    Thread.Sleep(100);
                }
                finally
                {
                    sender.Connection.Close();
                }
            }
            // The result of WaitOne is ignored: after 10 seconds without an IDoc, the program
            // stops the receiver and still returns 0.
            received.WaitOne(10000);
            receiver.Stop();
            return 0;
        }
    }
}
