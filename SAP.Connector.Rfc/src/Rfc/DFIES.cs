/*
 * Holds one DFIES row as string properties, each tied by attributes to an XML element name and a
 * fixed slot in the RFC character layout. DDFIELDS builds these rows through CreateNewRow and
 * casts its items back to DFIES, and DDTYPEDESC carries such a table in its FIELDS slot. The
 * properties only store and return their backing fields. Placement, RFC type and width exist only
 * as RfcFieldAttribute values. Every Offset2 and Length2 is double its single-width counterpart,
 * so the two layouts must be edited together.
 */
using System.Xml.Serialization;
using SAP.Connector.Rfc;

namespace SAP.Connector.Rfc
{
	/// <summary>
	/// Fixed-length row whose totals come from the last field. LFIELDNAME starts at 537 and is 132
	/// long, so 537 + 132 = 669; doubled, 1074 + 264 = 1338. Each Offset is the previous field's
	/// Offset plus its Length, and Offset2 is always twice Offset. Inserting, removing or resizing
	/// a field means recomputing every later offset and both totals. Every property is a string,
	/// numeric fields included, so values pass through unparsed.
	/// </summary>
	[XmlTypeAttribute(Namespace="urn:sap-com:document:sap:rfc:functions")]
	[RfcStructureAttribute(AbapName="DFIES", Length=669, Length2=1338)]
	public class DFIES: SAPStructure
	{
		/// <summary>
		/// Backing fields in the same order as the properties below. Each starts null and stays
		/// null until its setter runs, and the getter returns a null as it is.
		/// </summary>
		private string _Tabname;
		private string _Fieldname;
		private string _Langu;
		private string _Position;
		private string _Offset;
		private string _Domname;
		private string _Rollname;
		private string _Checktable;
		private string _Leng;
		private string _Intlen;
		private string _Outputlen;
		private string _Decimals;
		private string _Datatype;
		private string _Inttype;
		private string _Reftable;
		private string _Reffield;
		private string _Precfield;
		private string _Authorid;
		private string _Memoryid;
		private string _Logflag;
		private string _Mask;
		private string _Masklen;
		private string _Convexit;
		private string _Headlen;
		private string _Scrlen1;
		private string _Scrlen2;
		private string _Scrlen3;
		private string _Fieldtext;
		private string _Reptext;
		private string _Scrtext_S;
		private string _Scrtext_M;
		private string _Scrtext_L;
		private string _Keyflag;
		private string _Lowercase;
		private string _Mac;
		private string _Genkey;
		private string _Noforkey;
		private string _Valexi;
		private string _Noauthch;
		private string _Sign;
		private string _Dynpfld;
		private string _F4availabl;
		private string _Comptype;
		/// <summary>
		/// Backs LFIELDNAME, whose 132 positions make it the widest slot in the row.
		/// </summary>
		private string _Lfieldname;
		/// <summary>
		/// First field at 0, 30 long. FIELDNAME follows at 30, or 60 doubled.
		/// </summary>
		[XmlElement("TABNAME")]
		[RfcFieldAttribute(AbapName="TABNAME", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=30, Length2=60, Offset=0, Offset2=0)]
		public string Tabname
		{ 
			// Returns the stored reference unchanged, so a row made by CreateNewRow gives null
			// here until it is filled.
			get
			{
				return _Tabname;
			}
			set
			{
				// Stores the value as given. Nothing here trims it or checks it against the 30
				// positions TABNAME occupies.
				_Tabname = value;
			}
		}
		/// <summary>
		/// FIELDNAME spans 30..59, or 60..119 doubled, and ends just where LANGU begins at 60.
		/// </summary>
		[XmlElement("FIELDNAME")]
		[RfcFieldAttribute(AbapName="FIELDNAME", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=30, Length2=60, Offset=30, Offset2=60)]
		public string Fieldname
		{ 
			get
			{
				return _Fieldname;
			}
			set
			{
				_Fieldname = value;
			}
		}
		/// <summary>
		/// One position single-width and two doubled: 60..60, or 120..121. POSITION then starts at
		/// 61, or 122.
		/// </summary>
		[XmlElement("LANGU")]
		[RfcFieldAttribute(AbapName="LANGU", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=1, Length2=2, Offset=60, Offset2=120)]
		public string Langu
		{ 
			get
			{
				return _Langu;
			}
			set
			{
				_Langu = value;
			}
		}
		/// <summary>
		/// RFCTYPE_NUM, yet held as a string. Numeric text keeps its leading zeros, and it must be
		/// parsed by the caller to be used as a number. Four positions: 61..64, or 122..129.
		/// </summary>
		[XmlElement("POSITION")]
		[RfcFieldAttribute(AbapName="POSITION", RfcType=RFCTYPE.RFCTYPE_NUM, Length=4, Length2=8, Offset=61, Offset2=122)]
		public string Position
		{ 
			get
			{
				return _Position;
			}
			set
			{
				_Position = value;
			}
		}
		/// <summary>
		/// Numeric text six long, 65..70. This is the field's own OFFSET value, not the layout
		/// offset in the attribute beside it.
		/// </summary>
		[XmlElement("OFFSET")]
		[RfcFieldAttribute(AbapName="OFFSET", RfcType=RFCTYPE.RFCTYPE_NUM, Length=6, Length2=12, Offset=65, Offset2=130)]
		public string Offset
		{ 
			get
			{
				return _Offset;
			}
			set
			{
				_Offset = value;
			}
		}
		/// <summary>
		/// DOMNAME starts right after OFFSET at 65 + 6 = 71; doubled, 130 + 12 = 142.
		/// </summary>
		[XmlElement("DOMNAME")]
		[RfcFieldAttribute(AbapName="DOMNAME", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=30, Length2=60, Offset=71, Offset2=142)]
		public string Domname
		{ 
			get
			{
				return _Domname;
			}
			set
			{
				_Domname = value;
			}
		}
		/// <summary>
		/// ROLLNAME follows at 71 + 30 = 101, or 202 doubled.
		/// </summary>
		[XmlElement("ROLLNAME")]
		[RfcFieldAttribute(AbapName="ROLLNAME", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=30, Length2=60, Offset=101, Offset2=202)]
		public string Rollname
		{ 
			get
			{
				return _Rollname;
			}
			set
			{
				_Rollname = value;
			}
		}
		/// <summary>
		/// CHECKTABLE sits at 101 + 30 = 131 and runs to 160, so LENG can start at 161.
		/// </summary>
		[XmlElement("CHECKTABLE")]
		[RfcFieldAttribute(AbapName="CHECKTABLE", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=30, Length2=60, Offset=131, Offset2=262)]
		public string Checktable
		{ 
			get
			{
				return _Checktable;
			}
			set
			{
				_Checktable = value;
			}
		}
		/// <summary>
		/// LENG, INTLEN, OUTPUTLEN and DECIMALS are four consecutive six-wide numeric-text fields
		/// at 161, 167, 173 and 179. The next field, DATATYPE, starts at 185, or 370 doubled.
		/// </summary>
		[XmlElement("LENG")]
		[RfcFieldAttribute(AbapName="LENG", RfcType=RFCTYPE.RFCTYPE_NUM, Length=6, Length2=12, Offset=161, Offset2=322)]
		public string Leng
		{ 
			get
			{
				return _Leng;
			}
			set
			{
				_Leng = value;
			}
		}
		/// <summary>
		/// INTLEN sits at 161 + 6 = 167, and its doubled offset 334 is 322 + 12.
		/// </summary>
		[XmlElement("INTLEN")]
		[RfcFieldAttribute(AbapName="INTLEN", RfcType=RFCTYPE.RFCTYPE_NUM, Length=6, Length2=12, Offset=167, Offset2=334)]
		public string Intlen
		{ 
			get
			{
				return _Intlen;
			}
			set
			{
				_Intlen = value;
			}
		}
		/// <summary>
		/// OUTPUTLEN sits at 167 + 6 = 173, and DECIMALS follows at 173 + 6 = 179.
		/// </summary>
		[XmlElement("OUTPUTLEN")]
		[RfcFieldAttribute(AbapName="OUTPUTLEN", RfcType=RFCTYPE.RFCTYPE_NUM, Length=6, Length2=12, Offset=173, Offset2=346)]
		public string Outputlen
		{ 
			get
			{
				return _Outputlen;
			}
			set
			{
				_Outputlen = value;
			}
		}
		[XmlElement("DECIMALS")]
		[RfcFieldAttribute(AbapName="DECIMALS", RfcType=RFCTYPE.RFCTYPE_NUM, Length=6, Length2=12, Offset=179, Offset2=358)]
		public string Decimals
		{ 
			get
			{
				return _Decimals;
			}
			set
			{
				_Decimals = value;
			}
		}
		/// <summary>
		/// DATATYPE is four wide and spans 185..188, so INTTYPE lands on 189.
		/// </summary>
		[XmlElement("DATATYPE")]
		[RfcFieldAttribute(AbapName="DATATYPE", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=4, Length2=8, Offset=185, Offset2=370)]
		public string Datatype
		{ 
			get
			{
				return _Datatype;
			}
			set
			{
				_Datatype = value;
			}
		}
		/// <summary>
		/// Single position at 189. REFTABLE follows immediately at 190, or 380 doubled.
		/// </summary>
		[XmlElement("INTTYPE")]
		[RfcFieldAttribute(AbapName="INTTYPE", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=1, Length2=2, Offset=189, Offset2=378)]
		public string Inttype
		{ 
			get
			{
				return _Inttype;
			}
			set
			{
				_Inttype = value;
			}
		}
		[XmlElement("REFTABLE")]
		[RfcFieldAttribute(AbapName="REFTABLE", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=30, Length2=60, Offset=190, Offset2=380)]
		public string Reftable
		{ 
			get
			{
				return _Reftable;
			}
			set
			{
				_Reftable = value;
			}
		}
		/// <summary>
		/// REFFIELD sits at 190 + 30 = 220; doubled, 380 + 60 = 440.
		/// </summary>
		[XmlElement("REFFIELD")]
		[RfcFieldAttribute(AbapName="REFFIELD", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=30, Length2=60, Offset=220, Offset2=440)]
		public string Reffield
		{ 
			get
			{
				return _Reffield;
			}
			set
			{
				_Reffield = value;
			}
		}
		/// <summary>
		/// PRECFIELD sits at 220 + 30 = 250, or 500 doubled, and runs to 279.
		/// </summary>
		[XmlElement("PRECFIELD")]
		[RfcFieldAttribute(AbapName="PRECFIELD", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=30, Length2=60, Offset=250, Offset2=500)]
		public string Precfield
		{ 
			get
			{
				return _Precfield;
			}
			set
			{
				_Precfield = value;
			}
		}
		/// <summary>
		/// AUTHORID is only three wide, 280..282, which is why MEMORYID starts at the odd offset
		/// 283.
		/// </summary>
		[XmlElement("AUTHORID")]
		[RfcFieldAttribute(AbapName="AUTHORID", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=3, Length2=6, Offset=280, Offset2=560)]
		public string Authorid
		{ 
			get
			{
				return _Authorid;
			}
			set
			{
				_Authorid = value;
			}
		}
		/// <summary>
		/// MEMORYID runs twenty positions, 283..302, which leaves 303 for LOGFLAG.
		/// </summary>
		[XmlElement("MEMORYID")]
		[RfcFieldAttribute(AbapName="MEMORYID", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=20, Length2=40, Offset=283, Offset2=566)]
		public string Memoryid
		{ 
			get
			{
				return _Memoryid;
			}
			set
			{
				_Memoryid = value;
			}
		}
		/// <summary>
		/// A lone flag position at 303 between MEMORYID and MASK. Dropping it would shift MASK and
		/// every later field by one, or by two doubled.
		/// </summary>
		[XmlElement("LOGFLAG")]
		[RfcFieldAttribute(AbapName="LOGFLAG", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=1, Length2=2, Offset=303, Offset2=606)]
		public string Logflag
		{ 
			get
			{
				return _Logflag;
			}
			set
			{
				_Logflag = value;
			}
		}
		/// <summary>
		/// MASK spans 304..323, so MASKLEN begins at 304 + 20 = 324.
		/// </summary>
		[XmlElement("MASK")]
		[RfcFieldAttribute(AbapName="MASK", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=20, Length2=40, Offset=304, Offset2=608)]
		public string Mask
		{ 
			get
			{
				return _Mask;
			}
			set
			{
				_Mask = value;
			}
		}
		/// <summary>
		/// CHAR although it holds a length, so it stays text like the other strings here. It spans
		/// 324..327, or 648..655.
		/// </summary>
		[XmlElement("MASKLEN")]
		[RfcFieldAttribute(AbapName="MASKLEN", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=4, Length2=8, Offset=324, Offset2=648)]
		public string Masklen
		{ 
			get
			{
				return _Masklen;
			}
			set
			{
				_Masklen = value;
			}
		}
		/// <summary>
		/// CONVEXIT is five wide, 328..332, which is how HEADLEN reaches 333; doubled, 656 + 10 =
		/// 666.
		/// </summary>
		[XmlElement("CONVEXIT")]
		[RfcFieldAttribute(AbapName="CONVEXIT", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=5, Length2=10, Offset=328, Offset2=656)]
		public string Convexit
		{ 
			get
			{
				return _Convexit;
			}
			set
			{
				_Convexit = value;
			}
		}
		/// <summary>
		/// HEADLEN and SCRLEN1 through SCRLEN3 are two-wide CHAR fields at 333, 335, 337 and 339.
		/// FIELDTEXT then starts at 341.
		/// </summary>
		[XmlElement("HEADLEN")]
		[RfcFieldAttribute(AbapName="HEADLEN", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=2, Length2=4, Offset=333, Offset2=666)]
		public string Headlen
		{ 
			get
			{
				return _Headlen;
			}
			set
			{
				_Headlen = value;
			}
		}
		[XmlElement("SCRLEN1")]
		[RfcFieldAttribute(AbapName="SCRLEN1", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=2, Length2=4, Offset=335, Offset2=670)]
		public string Scrlen1
		{ 
			get
			{
				return _Scrlen1;
			}
			set
			{
				_Scrlen1 = value;
			}
		}
		[XmlElement("SCRLEN2")]
		[RfcFieldAttribute(AbapName="SCRLEN2", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=2, Length2=4, Offset=337, Offset2=674)]
		public string Scrlen2
		{ 
			get
			{
				return _Scrlen2;
			}
			set
			{
				_Scrlen2 = value;
			}
		}
		[XmlElement("SCRLEN3")]
		[RfcFieldAttribute(AbapName="SCRLEN3", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=2, Length2=4, Offset=339, Offset2=678)]
		public string Scrlen3
		{ 
			get
			{
				return _Scrlen3;
			}
			set
			{
				_Scrlen3 = value;
			}
		}
		/// <summary>
		/// FIELDTEXT runs sixty positions from 341 to 400, so REPTEXT begins at 401, or 802
		/// doubled.
		/// </summary>
		[XmlElement("FIELDTEXT")]
		[RfcFieldAttribute(AbapName="FIELDTEXT", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=60, Length2=120, Offset=341, Offset2=682)]
		public string Fieldtext
		{ 
			get
			{
				return _Fieldtext;
			}
			set
			{
				_Fieldtext = value;
			}
		}
		/// <summary>
		/// REPTEXT is 55 long, unlike the 60 of FIELDTEXT. Thus SCRTEXT_S starts at 401 + 55 = 456,
		/// or 912 doubled.
		/// </summary>
		[XmlElement("REPTEXT")]
		[RfcFieldAttribute(AbapName="REPTEXT", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=55, Length2=110, Offset=401, Offset2=802)]
		public string Reptext
		{ 
			get
			{
				return _Reptext;
			}
			set
			{
				_Reptext = value;
			}
		}
		/// <summary>
		/// The three screen texts are 10, 20 and 40 long. SCRTEXT_S covers 456..465, so SCRTEXT_M
		/// starts at 466.
		/// </summary>
		[XmlElement("SCRTEXT_S")]
		[RfcFieldAttribute(AbapName="SCRTEXT_S", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=10, Length2=20, Offset=456, Offset2=912)]
		public string Scrtext_S
		{ 
			get
			{
				return _Scrtext_S;
			}
			set
			{
				_Scrtext_S = value;
			}
		}
		/// <summary>
		/// SCRTEXT_M runs 466..485, and 466 + 20 = 486 is where SCRTEXT_L begins.
		/// </summary>
		[XmlElement("SCRTEXT_M")]
		[RfcFieldAttribute(AbapName="SCRTEXT_M", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=20, Length2=40, Offset=466, Offset2=932)]
		public string Scrtext_M
		{ 
			get
			{
				return _Scrtext_M;
			}
			set
			{
				_Scrtext_M = value;
			}
		}
		/// <summary>
		/// SCRTEXT_L covers 486..525, and 486 + 40 = 526 is the start of the one-position flags.
		/// </summary>
		[XmlElement("SCRTEXT_L")]
		[RfcFieldAttribute(AbapName="SCRTEXT_L", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=40, Length2=80, Offset=486, Offset2=972)]
		public string Scrtext_L
		{ 
			get
			{
				return _Scrtext_L;
			}
			set
			{
				_Scrtext_L = value;
			}
		}
		/// <summary>
		/// KEYFLAG through COMPTYPE are eleven one-position fields at 526..536, or 1052..1073
		/// doubled. Adding or dropping one shifts LFIELDNAME.
		/// </summary>
		[XmlElement("KEYFLAG")]
		[RfcFieldAttribute(AbapName="KEYFLAG", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=1, Length2=2, Offset=526, Offset2=1052)]
		public string Keyflag
		{ 
			get
			{
				return _Keyflag;
			}
			set
			{
				_Keyflag = value;
			}
		}
		/// <summary>
		/// Each flag adds one to the offset and two to the doubled offset, so LOWERCASE sits at
		/// 527, or 1054.
		/// </summary>
		[XmlElement("LOWERCASE")]
		[RfcFieldAttribute(AbapName="LOWERCASE", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=1, Length2=2, Offset=527, Offset2=1054)]
		public string Lowercase
		{ 
			get
			{
				return _Lowercase;
			}
			set
			{
				_Lowercase = value;
			}
		}
		[XmlElement("MAC")]
		[RfcFieldAttribute(AbapName="MAC", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=1, Length2=2, Offset=528, Offset2=1056)]
		public string Mac
		{ 
			get
			{
				return _Mac;
			}
			set
			{
				_Mac = value;
			}
		}
		[XmlElement("GENKEY")]
		[RfcFieldAttribute(AbapName="GENKEY", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=1, Length2=2, Offset=529, Offset2=1058)]
		public string Genkey
		{ 
			get
			{
				return _Genkey;
			}
			set
			{
				_Genkey = value;
			}
		}
		[XmlElement("NOFORKEY")]
		[RfcFieldAttribute(AbapName="NOFORKEY", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=1, Length2=2, Offset=530, Offset2=1060)]
		public string Noforkey
		{ 
			get
			{
				return _Noforkey;
			}
			set
			{
				_Noforkey = value;
			}
		}
		[XmlElement("VALEXI")]
		[RfcFieldAttribute(AbapName="VALEXI", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=1, Length2=2, Offset=531, Offset2=1062)]
		public string Valexi
		{ 
			get
			{
				return _Valexi;
			}
			set
			{
				_Valexi = value;
			}
		}
		[XmlElement("NOAUTHCH")]
		[RfcFieldAttribute(AbapName="NOAUTHCH", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=1, Length2=2, Offset=532, Offset2=1064)]
		public string Noauthch
		{ 
			get
			{
				return _Noauthch;
			}
			set
			{
				_Noauthch = value;
			}
		}
		/// <summary>
		/// SIGN is the eighth of the eleven flags, at 526 + 7 = 533, or 1066 doubled.
		/// </summary>
		[XmlElement("SIGN")]
		[RfcFieldAttribute(AbapName="SIGN", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=1, Length2=2, Offset=533, Offset2=1066)]
		public string Sign
		{ 
			get
			{
				return _Sign;
			}
			set
			{
				_Sign = value;
			}
		}
		[XmlElement("DYNPFLD")]
		[RfcFieldAttribute(AbapName="DYNPFLD", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=1, Length2=2, Offset=534, Offset2=1068)]
		public string Dynpfld
		{ 
			get
			{
				return _Dynpfld;
			}
			set
			{
				_Dynpfld = value;
			}
		}
		[XmlElement("F4AVAILABL")]
		[RfcFieldAttribute(AbapName="F4AVAILABL", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=1, Length2=2, Offset=535, Offset2=1070)]
		public string F4availabl
		{ 
			get
			{
				return _F4availabl;
			}
			set
			{
				_F4availabl = value;
			}
		}
		[XmlElement("COMPTYPE")]
		[RfcFieldAttribute(AbapName="COMPTYPE", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=1, Length2=2, Offset=536, Offset2=1072)]
		public string Comptype
		{ 
			// COMPTYPE at 536 is the last flag, and 536 + 1 = 537 is where LFIELDNAME starts.
			get
			{
				return _Comptype;
			}
			set
			{
				_Comptype = value;
			}
		}
		/// <summary>
		/// The last field, 132 long. Its end at 669, or 1338 doubled, must equal the structure
		/// Length and Length2 above.
		/// </summary>
		[XmlElement("LFIELDNAME")]
		[RfcFieldAttribute(AbapName="LFIELDNAME", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=132, Length2=264, Offset=537, Offset2=1074)]
		public string Lfieldname
		{ 
			get
			{
				return _Lfieldname;
			}
			set
			{
				// Nothing keeps the value within 132 characters. The setter stores whatever string
				// it receives, null included.
				_Lfieldname = value;
			}
		}
	}
}
