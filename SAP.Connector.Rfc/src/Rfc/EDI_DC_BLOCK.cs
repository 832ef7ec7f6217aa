/*
 * Maps EDI_DC_BLOCK as a single Block string of 464 characters, or 928 in the Length2 layout. That
 * is the same total size as EDI_DC, but the record is not split into fields. EDI_DC_BLOCKList
 * offers typed add, find and copy operations on a table of these rows.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace SAP.Connector.Rfc
{
	[Serializable]
	[RfcStructureAttribute (AbapName = "EDI_DC_BLOCK", Length = 464, Length2= 928)]
	public class EDI_DC_BLOCK : SAPStructure
	{
		private String _Block;

		/// <summary>
		/// Starting at 0 with lengths 464 and 928, Block covers the structure from end to end. The
		/// setter stores any string without checking its length.
		/// </summary>
		[RfcFieldAttribute ("BLOCK", RFCTYPE.RFCTYPE_CHAR, 464, 928, 0, 0, 0)]
		public String Block
		{
			get { return _Block; }
			set { _Block = value; }
		}
	}

	[Serializable]
	[ToolboxItem(false)]
	public class EDI_DC_BLOCKList : SAPTable
	{
		public override Type GetElementType()
		{
			return typeof (EDI_DC_BLOCK);
		}
		public override object CreateNewRow()
		{
			return new EDI_DC_BLOCK();
		}
		public EDI_DC_BLOCK this[int index]
		{
			get { return (EDI_DC_BLOCK)List[index]; }
			set { List[index] = value; }
		}
		public int Add(EDI_DC_BLOCK value)
		{
			return List.Add(value);
		}
		public void Insert(int index, EDI_DC_BLOCK value)
		{
			List.Insert(index, value);
		}
		public int IndexOf(EDI_DC_BLOCK value)
		{
			return List.IndexOf(value);
		}
		public bool Contains(EDI_DC_BLOCK value)
		{
			return List.Contains(value);
		}
		public void Remove(EDI_DC_BLOCK value)
		{
			List.Remove(value);
		}
		/// <summary>
		/// ICollection.CopyTo throws if array cannot hold every element from index onward.
		/// </summary>
		public void CopyTo(EDI_DC_BLOCK[] array, int index)
		{
			((System.Collections.ICollection)this.List).CopyTo(array, index);
		}
	}
}
