/*
 * Describes the EDI_DC character structure for RFC calls as one string property per field. Each
 * property carries its ABAP name, type, length and offset, in one 464-character layout and one
 * 928-character Length2 layout, so code that reads RfcStructureAttribute and RfcFieldAttribute can
 * place the properties in a buffer. The fields sit back to back with no gaps: each Offset is the
 * previous Offset plus its Length, from Tabnam at 0 to Exprss ending at 464. EDI_DCList wraps the
 * inherited SAPTable List so callers can add, find and read rows as EDI_DC without casting.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace SAP.Connector.Rfc
{
	/// <summary>
	/// Length 464 is the sum of all 37 field lengths and Length2 928 doubles it. Adding, removing
	/// or resizing a field means updating these totals and every later Offset and Offset2.
	/// </summary>
	[Serializable]
	[RfcStructureAttribute (AbapName = "EDI_DC", Length = 464, Length2= 928)]
	class EDI_DC : SAPStructure
	{
		/// <summary>
		/// Backing fields start as null. The setters store any string as given and do not check it
		/// against the Length in the field's attribute.
		/// </summary>
		private String _Tabnam;
		private String _Mandt;
		private String _Docnum;
		private String _Docrel;
		private String _Status;
		private String _Doctyp;
		private String _Direct;
		private String _Rcvpor;
		private String _Rcvprt;
		private String _Rcvprn;
		private String _Rcvsad;
		private String _Rcvlad;
		private String _Std;
		private String _Stdvrs;
		private String _Stdmes;
		private String _Mescod;
		private String _Mesfct;
		private String _Outmod;
		private String _Test;
		private String _Sndpor;
		private String _Sndprt;
		private String _Sndprn;
		private String _Sndsad;
		private String _Sndlad;
		private String _Refint;
		private String _Refgrp;
		private String _Refmes;
		private String _Arckey;
		private String _Credat;
		private String _Cretim;
		private String _Mestyp;
		private String _Idoctyp;
		private String _Cimtyp;
		private String _Rcvpfc;
		private String _Sndpfc;
		private String _Serial;
		private String _Exprss;

		/// <summary>
		/// Every field is character type (RFCTYPE_CHAR), and each double-byte Length2 and Offset2 is
		/// exactly twice the single-byte value, e.g. Docnum 16 at 13 becomes 32 at 26.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Tabnam", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 10, Offset = 0, Length2 = 20, Offset2 = 0)]
		public String Tabnam
		{
			get { return _Tabnam; }
			set { _Tabnam = value; }
		}

		/// <summary>
		/// Offset 10 is Tabnam's Offset 0 plus its Length 10. Every later Offset is found the same
		/// way, for example Docnum at 10 + 3 = 13.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Mandt", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 3, Offset = 10, Length2 = 6, Offset2 = 20)]
		public String Mandt
		{
			get { return _Mandt; }
			set { _Mandt = value; }
		}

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

		[RfcFieldAttribute(AbapName = "Status", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 2, Offset = 33, Length2 = 4, Offset2 = 66)]
		public String Status
		{
			get { return _Status; }
			set { _Status = value; }
		}

		[RfcFieldAttribute(AbapName = "Doctyp", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 8, Offset = 35, Length2 = 16, Offset2 = 70)]
		public String Doctyp
		{
			get { return _Doctyp; }
			set { _Doctyp = value; }
		}

		[RfcFieldAttribute(AbapName = "Direct", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 1, Offset = 43, Length2 = 2, Offset2 = 86)]
		public String Direct
		{
			get { return _Direct; }
			set { _Direct = value; }
		}

		[RfcFieldAttribute(AbapName = "Rcvpor", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 10, Offset = 44, Length2 = 20, Offset2 = 88)]
		public String Rcvpor
		{
			get { return _Rcvpor; }
			set { _Rcvpor = value; }
		}

		[RfcFieldAttribute(AbapName = "Rcvprt", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 2, Offset = 54, Length2 = 4, Offset2 = 108)]
		public String Rcvprt
		{
			get { return _Rcvprt; }
			set { _Rcvprt = value; }
		}

		[RfcFieldAttribute(AbapName = "Rcvprn", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 10, Offset = 56, Length2 = 20, Offset2 = 112)]
		public String Rcvprn
		{
			get { return _Rcvprn; }
			set { _Rcvprn = value; }
		}

		[RfcFieldAttribute(AbapName = "Rcvsad", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 21, Offset = 66, Length2 = 42, Offset2 = 132)]
		public String Rcvsad
		{
			get { return _Rcvsad; }
			set { _Rcvsad = value; }
		}

		/// <summary>
		/// Rcvsad at 66 with Length 21 puts Rcvlad at 87, and its 70 characters end at 157, where
		/// Std starts.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Rcvlad", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 70, Offset = 87, Length2 = 140, Offset2 = 174)]
		public String Rcvlad
		{
			get { return _Rcvlad; }
			set { _Rcvlad = value; }
		}

		[RfcFieldAttribute(AbapName = "Std", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 1, Offset = 157, Length2 = 2, Offset2 = 314)]
		public String Std
		{
			get { return _Std; }
			set { _Std = value; }
		}

		[RfcFieldAttribute(AbapName = "Stdvrs", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 6, Offset = 158, Length2 = 12, Offset2 = 316)]
		public String Stdvrs
		{
			get { return _Stdvrs; }
			set { _Stdvrs = value; }
		}

		[RfcFieldAttribute(AbapName = "Stdmes", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 6, Offset = 164, Length2 = 12, Offset2 = 328)]
		public String Stdmes
		{
			get { return _Stdmes; }
			set { _Stdmes = value; }
		}

		[RfcFieldAttribute(AbapName = "Mescod", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 3, Offset = 170, Length2 = 6, Offset2 = 340)]
		public String Mescod
		{
			get { return _Mescod; }
			set { _Mescod = value; }
		}

		[RfcFieldAttribute(AbapName = "Mesfct", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 3, Offset = 173, Length2 = 6, Offset2 = 346)]
		public String Mesfct
		{
			get { return _Mesfct; }
			set { _Mesfct = value; }
		}

		[RfcFieldAttribute(AbapName = "Outmod", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 1, Offset = 176, Length2 = 2, Offset2 = 352)]
		public String Outmod
		{
			get { return _Outmod; }
			set { _Outmod = value; }
		}

		[RfcFieldAttribute(AbapName = "Test", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 1, Offset = 177, Length2 = 2, Offset2 = 354)]
		public String Test
		{
			get { return _Test; }
			set { _Test = value; }
		}

		/// <summary>
		/// Sndpor through Sndlad repeat the receiver lengths 10, 2, 10, 21 and 70 in the same
		/// order. That block spans 113 characters, from 178 to 291, just as Rcvpor through Rcvlad
		/// span 44 to 157.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Sndpor", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 10, Offset = 178, Length2 = 20, Offset2 = 356)]
		public String Sndpor
		{
			get { return _Sndpor; }
			set { _Sndpor = value; }
		}

		[RfcFieldAttribute(AbapName = "Sndprt", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 2, Offset = 188, Length2 = 4, Offset2 = 376)]
		public String Sndprt
		{
			get { return _Sndprt; }
			set { _Sndprt = value; }
		}

		[RfcFieldAttribute(AbapName = "Sndprn", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 10, Offset = 190, Length2 = 20, Offset2 = 380)]
		public String Sndprn
		{
			get { return _Sndprn; }
			set { _Sndprn = value; }
		}

		[RfcFieldAttribute(AbapName = "Sndsad", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 21, Offset = 200, Length2 = 42, Offset2 = 400)]
		public String Sndsad
		{
			get { return _Sndsad; }
			set { _Sndsad = value; }
		}

		[RfcFieldAttribute(AbapName = "Sndlad", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 70, Offset = 221, Length2 = 140, Offset2 = 442)]
		public String Sndlad
		{
			get { return _Sndlad; }
			set { _Sndlad = value; }
		}

		[RfcFieldAttribute(AbapName = "Refint", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 14, Offset = 291, Length2 = 28, Offset2 = 582)]
		public String Refint
		{
			get { return _Refint; }
			set { _Refint = value; }
		}

		[RfcFieldAttribute(AbapName = "Refgrp", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 14, Offset = 305, Length2 = 28, Offset2 = 610)]
		public String Refgrp
		{
			get { return _Refgrp; }
			set { _Refgrp = value; }
		}

		[RfcFieldAttribute(AbapName = "Refmes", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 14, Offset = 319, Length2 = 28, Offset2 = 638)]
		public String Refmes
		{
			get { return _Refmes; }
			set { _Refmes = value; }
		}

		/// <summary>
		/// Refmes at 319 + 14 gives Offset 333, and this 70-character field pushes Credat to 403.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Arckey", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 70, Offset = 333, Length2 = 140, Offset2 = 666)]
		public String Arckey
		{
			get { return _Arckey; }
			set { _Arckey = value; }
		}

		[RfcFieldAttribute(AbapName = "Credat", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 8, Offset = 403, Length2 = 16, Offset2 = 806)]
		public String Credat
		{
			get { return _Credat; }
			set { _Credat = value; }
		}

		[RfcFieldAttribute(AbapName = "Cretim", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 6, Offset = 411, Length2 = 12, Offset2 = 822)]
		public String Cretim
		{
			get { return _Cretim; }
			set { _Cretim = value; }
		}

		[RfcFieldAttribute(AbapName = "Mestyp", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 6, Offset = 417, Length2 = 12, Offset2 = 834)]
		public String Mestyp
		{
			get { return _Mestyp; }
			set { _Mestyp = value; }
		}

		[RfcFieldAttribute(AbapName = "Idoctyp", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 8, Offset = 423, Length2 = 16, Offset2 = 846)]
		public String Idoctyp
		{
			get { return _Idoctyp; }
			set { _Idoctyp = value; }
		}

		[RfcFieldAttribute(AbapName = "Cimtyp", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 8, Offset = 431, Length2 = 16, Offset2 = 862)]
		public String Cimtyp
		{
			get { return _Cimtyp; }
			set { _Cimtyp = value; }
		}

		[RfcFieldAttribute(AbapName = "Rcvpfc", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 2, Offset = 439, Length2 = 4, Offset2 = 878)]
		public String Rcvpfc
		{
			get { return _Rcvpfc; }
			set { _Rcvpfc = value; }
		}

		[RfcFieldAttribute(AbapName = "Sndpfc", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 2, Offset = 441, Length2 = 4, Offset2 = 882)]
		public String Sndpfc
		{
			get { return _Sndpfc; }
			set { _Sndpfc = value; }
		}

		[RfcFieldAttribute(AbapName = "Serial", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 20, Offset = 443, Length2 = 40, Offset2 = 886)]
		public String Serial
		{
			get { return _Serial; }
			set { _Serial = value; }
		}

		/// <summary>
		/// Exprss closes the layout: 463 + 1 = 464 and 926 + 2 = 928, matching the structure's
		/// Length and Length2. Any change to an earlier field must keep both sums equal to those
		/// totals.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Exprss", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 1, Offset = 463, Length2 = 2, Offset2 = 926)]
		public String Exprss
		{
			get { return _Exprss; }
			set { _Exprss = value; }
		}


	}

	/// <summary>
	/// Typed list over the inherited List. The overrides report EDI_DC as the row type and build a
	/// new EDI_DC with every field null.
	/// </summary>
	[Serializable]
	[ToolboxItem(false)]
	class EDI_DCList : SAPTable
	{
		public override Type GetElementType()
		{
			return typeof (EDI_DC);
		}
		public override object CreateNewRow()
		{
			return new EDI_DC();
		}
		public EDI_DC this[int index]
		{
			// The cast throws InvalidCastException if an element of another type has been stored
			// in List.
			get { return (EDI_DC)List[index]; }
			set { List[index] = value; }
		}
		public int Add(EDI_DC value)
		{
			// Returns the index that IList.Add reports for the new row.
			return List.Add(value);
		}
		public void Insert(int index, EDI_DC value)
		{
			List.Insert(index, value);
		}
		public int IndexOf(EDI_DC value)
		{
			return List.IndexOf(value);
		}
		public bool Contains(EDI_DC value)
		{
			return List.Contains(value);
		}
		public void Remove(EDI_DC value)
		{
			List.Remove(value);
		}
		/// <summary>
		/// This goes through ICollection.CopyTo, so it throws if array is too short to take every
		/// element starting at index.
		/// </summary>
		public void CopyTo(EDI_DC[] array, int index)
		{
			((System.Collections.ICollection)this.List).CopyTo(array, index);
		}
	}
}
