/*
 * Maps a 524-position (1048 double-byte) character record onto string properties, and keeps a
 * typed list of such records. Each property's RfcFieldAttribute gives its name, type, width and
 * start position in both encodings, and the widths add up, with no gaps, to the Length and Length2
 * on the class. The backing fields only hold values; nothing here pads, trims or checks widths.
 * EDI_DC40List wraps the untyped List of its base class with EDI_DC40 overloads and reports the
 * row type and a blank row through its two overrides.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace SAP.Connector.Rfc
{
	/// <summary>
	/// Second control-record layout, 524 single-byte or 1048 double-byte positions; field order and
	/// several widths differ from EDI_DC, so the two are not interchangeable.
	/// </summary>
	[Serializable]
	[RfcStructureAttribute (AbapName = "EDI_DC40", Length = 524, Length2= 1048)]
	class EDI_DC40 : SAPStructure
	{
		/// <summary>
		/// Every backing field starts as null on a new instance and stays null until its property
		/// is set.
		/// </summary>
		private String _Tabnam;
		private String _Mandt;
		private String _Docnum;
		private String _Docrel;
		private String _Status;
		private String _Direct;
		private String _Outmod;
		/// <summary>
		/// Declared in the same order as their offsets, so Exprss and Test come right after Outmod
		/// here, not at the end as in EDI_DC.
		/// </summary>
		private String _Exprss;
		private String _Test;
		/// <summary>
		/// Idoctyp, Cimtyp and Mestyp are the three 30-wide fields, 90 positions in all.
		/// </summary>
		private String _Idoctyp;
		private String _Cimtyp;
		private String _Mestyp;
		private String _Mescod;
		private String _Mesfct;
		private String _Std;
		private String _Stdvrs;
		private String _Stdmes;
		private String _Sndpor;
		private String _Sndprt;
		private String _Sndpfc;
		private String _Sndprn;
		private String _Sndsad;
		private String _Sndlad;
		private String _Rcvpor;
		private String _Rcvprt;
		private String _Rcvpfc;
		private String _Rcvprn;
		private String _Rcvsad;
		private String _Rcvlad;
		private String _Credat;
		private String _Cretim;
		private String _Refint;
		private String _Refgrp;
		private String _Refmes;
		private String _Arckey;
		/// <summary>
		/// Serial is the last field in both declaration and offset order.
		/// </summary>
		private String _Serial;

		/// <summary>
		/// As in EDI_DC, each Length2 and Offset2 is twice Length and Offset, and fields follow
		/// each other with no gaps.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Tabnam", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 10, Offset = 0, Length2 = 20, Offset2 = 0)]
		public String Tabnam
		{
			get { return _Tabnam; }
			set { _Tabnam = value; }
		}

		/// <summary>
		/// Mandt runs from 10 to 13, which is where Docnum starts.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Mandt", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 3, Offset = 10, Length2 = 6, Offset2 = 20)]
		public String Mandt
		{
			get { return _Mandt; }
			set { _Mandt = value; }
		}

		/// <summary>
		/// Docnum ends at 13 + 16 = 29, the start of Docrel; in double-byte form 26 + 32 = 58.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Docnum", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 16, Offset = 13, Length2 = 32, Offset2 = 26)]
		public String Docnum
		{
			get { return _Docnum; }
			set { _Docnum = value; }
		}

		[RfcFieldAttribute(AbapName = "Docrel", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 4, Offset = 29, Length2 = 8, Offset2 = 58)]
		public String Docrel
		{
			get { return _Docrel; }
			set { _Docrel = value; }
		}

		/// <summary>
		/// Status ends at 33 + 2 = 35, where Direct begins; Docrel before it covers 29 to 33.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Status", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 2, Offset = 33, Length2 = 4, Offset2 = 66)]
		public String Status
		{
			get { return _Status; }
			set { _Status = value; }
		}

		/// <summary>
		/// From here on the order differs from EDI_DC: Direct sits at 35 here, not 43.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Direct", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 1, Offset = 35, Length2 = 2, Offset2 = 70)]
		public String Direct
		{
			get { return _Direct; }
			set { _Direct = value; }
		}

		/// <summary>
		/// Outmod is one position at 36, or two at 72 in the double-byte layout.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Outmod", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 1, Offset = 36, Length2 = 2, Offset2 = 72)]
		public String Outmod
		{
			get { return _Outmod; }
			set { _Outmod = value; }
		}

		/// <summary>
		/// Exprss and Test carry an empty AbapName, unlike the other fields; their position comes
		/// only from Offset 37 and 38.
		/// </summary>
		[RfcFieldAttribute(AbapName = "", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 1, Offset = 37, Length2 = 2, Offset2 = 74)]
		public String Exprss
		{
			get { return _Exprss; }
			set { _Exprss = value; }
		}

		/// <summary>
		/// Test ends at 38 + 1 = 39, the start of Idoctyp.
		/// </summary>
		[RfcFieldAttribute(AbapName = "", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 1, Offset = 38, Length2 = 2, Offset2 = 76)]
		public String Test
		{
			get { return _Test; }
			set { _Test = value; }
		}

		/// <summary>
		/// Idoctyp, Cimtyp and Mestyp are 30 characters each here, so Mescod starts at 39 + 3 × 30
		/// = 129.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Idoctyp", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 30, Offset = 39, Length2 = 60, Offset2 = 78)]
		public String Idoctyp
		{
			get { return _Idoctyp; }
			set { _Idoctyp = value; }
		}

		/// <summary>
		/// Cimtyp starts where Idoctyp ends: 39 + 30 = 69, and 78 + 60 = 138 double-byte.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Cimtyp", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 30, Offset = 69, Length2 = 60, Offset2 = 138)]
		public String Cimtyp
		{
			get { return _Cimtyp; }
			set { _Cimtyp = value; }
		}

		[RfcFieldAttribute(AbapName = "Mestyp", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 30, Offset = 99, Length2 = 60, Offset2 = 198)]
		public String Mestyp
		{
			get { return _Mestyp; }
			set { _Mestyp = value; }
		}

		[RfcFieldAttribute(AbapName = "Mescod", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 3, Offset = 129, Length2 = 6, Offset2 = 258)]
		public String Mescod
		{
			get { return _Mescod; }
			set { _Mescod = value; }
		}

		/// <summary>
		/// Mescod and Mesfct are 3 wide each, so Mesfct covers 132 to 135 and Std follows at 135.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Mesfct", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 3, Offset = 132, Length2 = 6, Offset2 = 264)]
		public String Mesfct
		{
			get { return _Mesfct; }
			set { _Mesfct = value; }
		}

		[RfcFieldAttribute(AbapName = "Std", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 1, Offset = 135, Length2 = 2, Offset2 = 270)]
		public String Std
		{
			get { return _Std; }
			set { _Std = value; }
		}

		/// <summary>
		/// Stdvrs and Stdmes are 6 wide each: 136 + 6 = 142, and 142 + 6 = 148, where the sender
		/// block begins.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Stdvrs", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 6, Offset = 136, Length2 = 12, Offset2 = 272)]
		public String Stdvrs
		{
			get { return _Stdvrs; }
			set { _Stdvrs = value; }
		}

		[RfcFieldAttribute(AbapName = "Stdmes", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 6, Offset = 142, Length2 = 12, Offset2 = 284)]
		public String Stdmes
		{
			get { return _Stdmes; }
			set { _Stdmes = value; }
		}

		/// <summary>
		/// The sender block comes before the receiver block in this layout, the reverse of EDI_DC.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Sndpor", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 10, Offset = 148, Length2 = 20, Offset2 = 296)]
		public String Sndpor
		{
			get { return _Sndpor; }
			set { _Sndpor = value; }
		}

		[RfcFieldAttribute(AbapName = "Sndprt", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 2, Offset = 158, Length2 = 4, Offset2 = 316)]
		public String Sndprt
		{
			get { return _Sndprt; }
			set { _Sndprt = value; }
		}

		/// <summary>
		/// The partner function code sits between the partner type and number here (offset 160),
		/// whereas EDI_DC puts Sndpfc near the end at 441.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Sndpfc", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 2, Offset = 160, Length2 = 4, Offset2 = 320)]
		public String Sndpfc
		{
			get { return _Sndpfc; }
			set { _Sndpfc = value; }
		}

		[RfcFieldAttribute(AbapName = "Sndprn", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 10, Offset = 162, Length2 = 20, Offset2 = 324)]
		public String Sndprn
		{
			get { return _Sndprn; }
			set { _Sndprn = value; }
		}

		[RfcFieldAttribute(AbapName = "Sndsad", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 21, Offset = 172, Length2 = 42, Offset2 = 344)]
		public String Sndsad
		{
			get { return _Sndsad; }
			set { _Sndsad = value; }
		}

		/// <summary>
		/// Sndlad ends at 193 + 70 = 263, the start of Rcvpor.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Sndlad", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 70, Offset = 193, Length2 = 140, Offset2 = 386)]
		public String Sndlad
		{
			get { return _Sndlad; }
			set { _Sndlad = value; }
		}

		/// <summary>
		/// The receiver fields repeat the sender widths 10, 2, 2, 10, 21 and 70, which add to 115:
		/// 148 + 115 = 263 for the first block, and 263 + 115 = 378 for the second.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Rcvpor", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 10, Offset = 263, Length2 = 20, Offset2 = 526)]
		public String Rcvpor
		{
			get { return _Rcvpor; }
			set { _Rcvpor = value; }
		}

		[RfcFieldAttribute(AbapName = "Rcvprt", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 2, Offset = 273, Length2 = 4, Offset2 = 546)]
		public String Rcvprt
		{
			get { return _Rcvprt; }
			set { _Rcvprt = value; }
		}

		[RfcFieldAttribute(AbapName = "Rcvpfc", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 2, Offset = 275, Length2 = 4, Offset2 = 550)]
		public String Rcvpfc
		{
			get { return _Rcvpfc; }
			set { _Rcvpfc = value; }
		}

		[RfcFieldAttribute(AbapName = "Rcvprn", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 10, Offset = 277, Length2 = 20, Offset2 = 554)]
		public String Rcvprn
		{
			get { return _Rcvprn; }
			set { _Rcvprn = value; }
		}

		[RfcFieldAttribute(AbapName = "Rcvsad", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 21, Offset = 287, Length2 = 42, Offset2 = 574)]
		public String Rcvsad
		{
			get { return _Rcvsad; }
			set { _Rcvsad = value; }
		}

		[RfcFieldAttribute(AbapName = "Rcvlad", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 70, Offset = 308, Length2 = 140, Offset2 = 616)]
		public String Rcvlad
		{
			get { return _Rcvlad; }
			set { _Rcvlad = value; }
		}


		/// <summary>
		/// Rcvlad ends at 308 + 70 = 378, where Credat starts.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Credat", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 8, Offset = 378, Length2 = 16, Offset2 = 756)]
		public String Credat
		{
			get { return _Credat; }
			set { _Credat = value; }
		}

		[RfcFieldAttribute(AbapName = "Cretim", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 6, Offset = 386, Length2 = 12, Offset2 = 772)]
		public String Cretim
		{
			get { return _Cretim; }
			set { _Cretim = value; }
		}

		/// <summary>
		/// Refint, Refgrp and Refmes are 14 wide each: 392, 406 and 420, ending at 434.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Refint", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 14, Offset = 392, Length2 = 28, Offset2 = 784)]
		public String Refint
		{
			get { return _Refint; }
			set { _Refint = value; }
		}

		[RfcFieldAttribute(AbapName = "Refgrp", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 14, Offset = 406, Length2 = 28, Offset2 = 812)]
		public String Refgrp
		{
			get { return _Refgrp; }
			set { _Refgrp = value; }
		}

		[RfcFieldAttribute(AbapName = "Refmes", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 14, Offset = 420, Length2 = 28, Offset2 = 840)]
		public String Refmes
		{
			get { return _Refmes; }
			set { _Refmes = value; }
		}

		/// <summary>
		/// Arckey ends at 434 + 70 = 504, which is where Serial starts.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Arckey", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 70, Offset = 434, Length2 = 140, Offset2 = 868)]
		public String Arckey
		{
			get { return _Arckey; }
			set { _Arckey = value; }
		}

		/// <summary>
		/// The last field; 504 + 20 = 524 matches the structure Length, and 1008 + 40 = 1048
		/// matches Length2.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Serial", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 20, Offset = 504, Length2 = 40, Offset2 = 1008)]
		public String Serial
		{
			get { return _Serial; }
			set { _Serial = value; }
		}


	}

	/// <summary>
	/// Typed table of EDI_DC40 rows; CreateNewRow must return this type so rows built by the base
	/// class match GetElementType.
	/// </summary>
	[Serializable]
	[ToolboxItem(false)]
	class EDI_DC40List : SAPTable
	{
		/// <summary>
		/// This type has to agree with what CreateNewRow builds and with the cast in the indexer,
		/// or rows and the reported type will not match.
		/// </summary>
		public override Type GetElementType()
		{
			return typeof (EDI_DC40);
		}
		/// <summary>
		/// Each call returns a fresh row whose fields are all null.
		/// </summary>
		public override object CreateNewRow()
		{
			return new EDI_DC40();
		}
		/// <summary>
		/// The getter casts, so rows of another type added through the untyped list fail on read.
		/// </summary>
		public EDI_DC40 this[int index]
		{
			get { return (EDI_DC40)List[index]; }
			// Replaces the row at an existing index rather than appending; use Add or Insert to
			// grow the list.
			set { List[index] = value; }
		}
		public int Add(EDI_DC40 value)
		{
			// Returns the position List.Add reports for the new row.
			return List.Add(value);
		}
		public void Insert(int index, EDI_DC40 value)
		{
			// Rows at index and after move up by one position.
			List.Insert(index, value);
		}
		public int IndexOf(EDI_DC40 value)
		{
			// Returns -1, following the IList contract, when no matching row is present.
			return List.IndexOf(value);
		}
		public bool Contains(EDI_DC40 value)
		{
			return List.Contains(value);
		}
		public void Remove(EDI_DC40 value)
		{
			// Removes only the first matching row.
			List.Remove(value);
		}
		/// <summary>
		/// With 3 rows and index 2, the array needs a length of at least 5.
		/// </summary>
		public void CopyTo(EDI_DC40[] array, int index)
		{
			((System.Collections.ICollection)this.List).CopyTo(array, index);
		}
	}
}
