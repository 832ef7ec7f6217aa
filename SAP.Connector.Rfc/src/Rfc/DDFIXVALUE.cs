/*
 * Holds one row of five character fields and stores the values without checking them. Attributes
 * map each property to an XML element and to a fixed position in an RFC record.
 */
using System.Xml.Serialization;
using SAP.Connector.Rfc;

namespace SAP.Connector.Rfc
{
	/// <summary>
	/// Each field's Offset is the previous field's Offset plus its Length: LOW at 0 plus 10 puts
	/// HIGH at 10, then OPTION at 20, DDLANGUAGE at 22 and DDTEXT at 23, and 23 plus 60 gives the
	/// total of 83. Every Length2 and Offset2 is exactly double, so the second total is 166.
	/// </summary>
	[XmlTypeAttribute(Namespace="urn:sap-com:document:sap:rfc:functions")]
	[RfcStructureAttribute(AbapName="DDFIXVALUE", Length=83, Length2=166)]
	internal class DDFIXVALUE: SAPStructure
	{
		private string _Low;
		private string _High;
		private string _Option;
		private string _Ddlanguage;
		private string _Ddtext;
		[XmlElement("LOW")]
		[RfcFieldAttribute(AbapName="LOW", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=10, Length2=20, Offset=0, Offset2=0)]
		public string Low
		{ 
			get
			{
				return _Low;
			}
			set
			{
				_Low = value;
			}
		}
		[XmlElement("HIGH")]
		[RfcFieldAttribute(AbapName="HIGH", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=10, Length2=20, Offset=10, Offset2=20)]
		public string High
		{ 
			get
			{
				return _High;
			}
			set
			{
				_High = value;
			}
		}
		[XmlElement("OPTION")]
		[RfcFieldAttribute(AbapName="OPTION", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=2, Length2=4, Offset=20, Offset2=40)]
		public string Option
		{ 
			get
			{
				return _Option;
			}
			set
			{
				_Option = value;
			}
		}
		[XmlElement("DDLANGUAGE")]
		[RfcFieldAttribute(AbapName="DDLANGUAGE", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=1, Length2=2, Offset=22, Offset2=44)]
		public string Ddlanguage
		{ 
			get
			{
				return _Ddlanguage;
			}
			set
			{
				_Ddlanguage = value;
			}
		}
		[XmlElement("DDTEXT")]
		[RfcFieldAttribute(AbapName="DDTEXT", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=60, Length2=120, Offset=23, Offset2=46)]
		public string Ddtext
		{ 
			get
			{
				return _Ddtext;
			}
			set
			{
				_Ddtext = value;
			}
		}
	}
}
