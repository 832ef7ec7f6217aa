/*
 * Maps EDI_DC40_BLOCK as a single 524-character field, Block, so the whole record is handled as
 * one unsplit string. EDI_DC40_BLOCKList gives typed access to a table of these rows.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace SAP.Connector.Rfc
{
	[Serializable]
	[RfcStructureAttribute (AbapName = "EDI_DC40_BLOCK", Length = 524, Length2= 1048)]
	public class EDI_DC40_BLOCK : SAPStructure
	{
		private String _Block;

		/// <summary>
		/// The lengths 524 and 1048 equal the structure's Length and Length2, so this one field
		/// fills the whole record from Offset 0.
		/// </summary>
		[RfcFieldAttribute ("BLOCK", RFCTYPE.RFCTYPE_CHAR, 524, 1048, 0, 0, 0)]
		public String Block
		{
			get { return _Block; }
			set { _Block = value; }
		}


	}

	[Serializable]
	[ToolboxItem(false)]
	public class EDI_DC40_BLOCKList : SAPTable
	{
		public override Type GetElementType()
		{
			return typeof (EDI_DC40_BLOCK);
		}
		public override object CreateNewRow()
		{
			return new EDI_DC40_BLOCK();
		}
		public EDI_DC40_BLOCK this[int index]
		{
			// The cast throws InvalidCastException if an element of another type has been stored
			// in List.
			get { return (EDI_DC40_BLOCK)List[index]; }
			set { List[index] = value; }
		}
		public int Add(EDI_DC40_BLOCK value)
		{
			return List.Add(value);
		}
		public void Insert(int index, EDI_DC40_BLOCK value)
		{
			List.Insert(index, value);
		}
		public int IndexOf(EDI_DC40_BLOCK value)
		{
			return List.IndexOf(value);
		}
		public bool Contains(EDI_DC40_BLOCK value)
		{
			return List.Contains(value);
		}
		public void Remove(EDI_DC40_BLOCK value)
		{
			List.Remove(value);
		}
		public void CopyTo(EDI_DC40_BLOCK[] array, int index)
		{
			((System.Collections.ICollection)this.List).CopyTo(array, index);
		}
	}
}
