/*
 * Receives IDocs as transactional RFC calls and writes their records as text lines to a writer
 * that the application supplies. Each of the two entry points, one for the older record layout and
 * one for the 40 layout, first raises BeginReceive to get a TextWriter. It then writes every
 * control record and then every data record, one line each, and raises EndReceive with the same
 * writer. An EndReceive handler takes over the writer; with none subscribed, it is closed here. If
 * no BeginReceive handler supplies a writer, the records are walked but nothing is written.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Web;
using System.Xml.Serialization;
using Microsoft.Win32;
using SAP.Connector.Rfc;
 
namespace SAP.Connector { 
	[ToolboxBitmapAttribute(typeof(EDI_DD_BLOCK), "SAPIDocReceiver.bmp"),
	ToolboxItemAttribute(true)]
	public class SAPIDocReceiver: SAPServer {

	/// <summary>
	/// One instance goes to every BeginReceive handler, so the last handler to set WriteTo wins.
	/// </summary>
	public class ReceiveEventArgs : EventArgs 
	{
		public TextWriter WriteTo = null;
	}

	public delegate void ReceiveEventHandler(object sender,  ReceiveEventArgs writeTo);

	private ReceiveEventHandler beginReceiveHandler;
	private ReceiveEventHandler endReceiveHandler;
	
	public SAPIDocReceiver()
	{
	}


	public SAPIDocReceiver(string ConnectionString) : base (ConnectionString) 
	{
	}
	
	public SAPIDocReceiver(string ConnectionString, SAPServerHost host) : base (ConnectionString, host) 
	{
	}

	public SAPIDocReceiver(string[] args) : base (args) 
	{
	}
	
	public SAPIDocReceiver(string[] args, SAPServerHost host) : base (args, host) 
	{
	}

	[RfcMethodAttribute(AbapName="INBOUND_IDOC_PROCESS", IsTRfc=true)] 
	public void TRfcInBoundIDocProcess(
		[RfcParameterAttribute(AbapName="IDOC_CONTROL", Direction=RFCINOUT.IN, RfcType=RFCTYPE.TABLE), XmlArrayItemAttribute("EDI_DC_BLOCK", IsNullable=false), XmlArray("IDOC_CONTROL", IsNullable=false)]
		EDI_DC_BLOCKList iDocControl, 
		[RfcParameterAttribute(AbapName="IDOC_DATA", Direction=RFCINOUT.IN, RfcType=RFCTYPE.TABLE), XmlArray("IDOC_DATA", IsNullable=false), XmlArrayItemAttribute("EDI_DD_BLOCK", IsNullable=false)]
		EDI_DD_BLOCKList iDocData) 
	{
		// A null writer is allowed and means the records are discarded.
		TextWriter writeTo = OnBeginReceiving();
		try
		{
			WriteIDocStream(writeTo, iDocControl, iDocData);
		}
		catch
		{
			// A failed write releases the writer; the call fails and the IDoc is not handed on.
			if (writeTo != null) writeTo.Close();
			throw;
		}
		// Reached only after a successful write; the writer then passes to EndReceive.
		OnEndReceiving(writeTo);
	}


	[RfcMethodAttribute(AbapName="IDOC_INBOUND_ASYNCHRONOUS", IsTRfc=true)] 
	public void TRfcIDocInBoundAsynchronous(
		[RfcParameterAttribute(AbapName="IDOC_CONTROL_REC_40", Direction=RFCINOUT.IN, RfcType=RFCTYPE.TABLE), XmlArrayItemAttribute("EDI_DC40_BLOCK", IsNullable=false), XmlArray("IDOC_CONTROL_REC_40", IsNullable=false)]
		EDI_DC40_BLOCKList iDocControlRec40, 
		[RfcParameterAttribute(AbapName="IDOC_DATA_REC_40", Direction=RFCINOUT.IN, RfcType=RFCTYPE.TABLE), XmlArray("IDOC_DATA_REC_40", IsNullable=false), XmlArrayItemAttribute("EDI_DD40_BLOCK", IsNullable=false)]
		EDI_DD40_BLOCKList iDocDataRec40) 
	{
		TextWriter writeTo = OnBeginReceiving();
		try
		{
			WriteIDoc40Stream(writeTo, iDocControlRec40, iDocDataRec40);
		}
		catch
		{
			if (writeTo != null) writeTo.Close();
			throw;
		}
		OnEndReceiving(writeTo);
	}

	public event ReceiveEventHandler BeginReceive
	{
		// Synchronized on the instance, so concurrent subscriptions cannot lose a handler.
		[MethodImpl(MethodImplOptions.Synchronized)]
		add  {beginReceiveHandler += value;}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove  {beginReceiveHandler -= value;} 
	}

	public event ReceiveEventHandler EndReceive
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add  {endReceiveHandler += value;}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove  {endReceiveHandler -= value;} 
	}

	private TextWriter OnBeginReceiving()
	{
		TextWriter writeTo = null;
		if(beginReceiveHandler != null)
		{
			ReceiveEventArgs eventArgs = new ReceiveEventArgs();
			beginReceiveHandler(this, eventArgs);
			writeTo = eventArgs.WriteTo;
		}
		
		return writeTo;
	}


	/// <summary>
	/// A fresh args object carries the writer, and closing it is left to the handlers.
	/// </summary>
	private void OnEndReceiving(TextWriter writeTo)
	{
		if(endReceiveHandler != null)
		{
			ReceiveEventArgs eventArgs = new ReceiveEventArgs();
			eventArgs.WriteTo = writeTo;
			endReceiveHandler(this,  eventArgs);
		}
        else if(writeTo != null)
            writeTo.Close();
	}

	private void WriteIDoc40Stream(TextWriter writeTo, EDI_DC40_BLOCKList iDocControl, EDI_DD40_BLOCKList iDocData)
	{
		if(writeTo == null)
		{
			if( iDocControl != null )
				foreach( EDI_DC40_BLOCK block in iDocControl)
					;//do nothing
            
			if( iDocData != null )
				foreach( EDI_DD40_BLOCK block in iDocData)
					;//do nothing
			return;
		}

		if( iDocControl != null )
			foreach( EDI_DC40_BLOCK block in iDocControl)
				if(block.Block != null)
 					writeTo.WriteLine(block.Block);
            
		if( iDocData != null )
			foreach( EDI_DD40_BLOCK block in iDocData)
				if(block.Block != null)
					writeTo.WriteLine(block.Block);
	}

	private void WriteIDocStream(TextWriter writeTo, EDI_DC_BLOCKList iDocControl, EDI_DD_BLOCKList iDocData)
	{
		if(writeTo == null)
		{
			if( iDocControl != null )
				foreach( EDI_DC_BLOCK block in iDocControl)
					;//do nothing
            
			if( iDocData != null )
				foreach( EDI_DD_BLOCK block in iDocData)
					;//do nothing
			return;
		}

		if( iDocControl != null )
			foreach( EDI_DC_BLOCK block in iDocControl)
				if(block.Block != null)
 					writeTo.WriteLine(block.Block);
            
		if( iDocData != null )
			foreach( EDI_DD_BLOCK block in iDocData)
				if(block.Block != null)
					writeTo.WriteLine(block.Block);
	}

} // SAPIDocReceiver class


} //SAP.Connector namespace
