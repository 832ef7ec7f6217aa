/*
 * Maps the EDI_DD character structure as nine string properties laid back to back, 1055 characters
 * long in total, or 2110 in the Length2 layout. The first three fields, Tabnam, Mandt and Docnum,
 * have the same lengths and offsets as in EDI_DC, and Sdata takes up the last 1000 characters.
 * Every Length2 and Offset2 is twice the single-layout value.
 */
using System;

namespace SAP.Connector.Rfc
{
	[Serializable]
	[RfcStructureAttribute (AbapName = "EDI_DD", Length = 1055, Length2= 2110)]
	class EDI_DD : SAPStructure
	{
		/// <summary>
		/// Backing fields start as null, and the setters store any string without checking it
		/// against its attribute Length.
		/// </summary>
		private String _Tabnam;
		private String _Mandt;
		private String _Docnum;
		private String _Segnum;
		private String _Segnam;
		private String _Psgnum;
		private String _Hlevel;
		private String _Dtint2;
		private String _Sdata;

		[RfcFieldAttribute(AbapName = "Tabnam", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 10, Offset = 0, Length2 = 20, Offset2 = 0)]
		public String Tabnam
		{
			get { return _Tabnam; }
			set { _Tabnam = value; }
		}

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

		/// <summary>
		/// Segnum starts where Docnum ends: 13 + 16 = 29, and 26 + 32 = 58 in the Length2 layout.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Segnum", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 6, Offset = 29, Length2 = 12, Offset2 = 58)]
		public String Segnum
		{
			get { return _Segnum; }
			set { _Segnum = value; }
		}

		[RfcFieldAttribute(AbapName = "Segnam", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 10, Offset = 35, Length2 = 20, Offset2 = 70)]
		public String Segnam
		{
			get { return _Segnam; }
			set { _Segnam = value; }
		}

		[RfcFieldAttribute(AbapName = "Psgnum", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 6, Offset = 45, Length2 = 12, Offset2 = 90)]
		public String Psgnum
		{
			get { return _Psgnum; }
			set { _Psgnum = value; }
		}

		[RfcFieldAttribute(AbapName = "Hlevel", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 2, Offset = 51, Length2 = 4, Offset2 = 102)]
		public String Hlevel
		{
			get { return _Hlevel; }
			set { _Hlevel = value; }
		}

		[RfcFieldAttribute(AbapName = "Dtint2", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 2, Offset = 53, Length2 = 4, Offset2 = 106)]
		public String Dtint2
		{
			get { return _Dtint2; }
			set { _Dtint2 = value; }
		}

		/// <summary>
		/// Sdata starts where Dtint2 ends, at 53 + 2 = 55, and its 1000 characters bring the total
		/// to 1055, the structure Length. In the Length2 layout, 110 + 2000 = 2110 matches Length2.
		/// </summary>
		[RfcFieldAttribute(AbapName = "Sdata", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 1000, Offset = 55, Length2 = 2000, Offset2 = 110)]
		public String Sdata
		{
			get { return _Sdata; }
			set { _Sdata = value; }
		}
	}
}
