/*
 * Describes a named type as a structure with two character fields and a nested DDFIELDS table.
 * Attributes give its XML element names and both RFC record layouts.
 */
using System.Xml.Serialization;
using SAP.Connector.Rfc;

namespace SAP.Connector.Rfc
{
	[XmlTypeAttribute(Namespace="urn:sap-com:document:sap:rfc:functions")]
	[RfcStructureAttribute(AbapName="DDTYPEDESC", Length=48, Length2=80)]
	public class DDTYPEDESC: SAPStructure
	{
		private string _Typename;
		private string _Typekind;
		/// <summary>
		/// Stays null until it is assigned, because nothing in this class creates the table.
		/// </summary>
		private DDFIELDS _Fields;
		[XmlElement("TYPENAME")]
		[RfcFieldAttribute(AbapName="TYPENAME", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=30, Length2=60, Offset=0, Offset2=0)]
		public string Typename
		{ 
			get
			{
				return _Typename;
			}
			set
			{
				_Typename = value;
			}
		}
		[XmlElement("TYPEKIND")]
		[RfcFieldAttribute(AbapName="TYPEKIND", RfcType=RFCTYPE.RFCTYPE_CHAR, Length=4, Length2=8, Offset=30, Offset2=60)]
		public string Typekind
		{ 
			get
			{
				return _Typekind;
			}
			set
			{
				_Typekind = value;
			}
		}
		/// <summary>
		/// FIELDS starts at 40 (72) rather than where TYPEKIND ends at 34 (68). The totals of 48
		/// and 80 leave 8 bytes for it in each layout.
		/// </summary>
		[XmlElement("FIELDS")]
		[RfcFieldAttribute(AbapName="FIELDS", RfcType=RFCTYPE.RFCTYPE_XMLDATA, Offset=40, Offset2=72)]
		public DDFIELDS Fields
		{ 
			get
			{
				return _Fields;
			}
			set
			{
				_Fields = value;
			}
		}
	}
}
