/*
 * Typed table of DDTYPEDESC rows, so a list of type descriptions nests two levels deep: each row
 * can carry its own DDFIELDS table of DFIES rows. CreateNewRow and GetElementType name the row
 * class for SAPTable.
 */
using System;
using System.Xml.Serialization;
using SAP.Connector.Rfc;

namespace SAP.Connector.Rfc
{
	public class DDTYPELIST: SAPTable
	{  
		public override Type GetElementType()
		{
			return typeof(DDTYPEDESC);
		}

		public override object CreateNewRow()
		{
			return new DDTYPEDESC();
		}
  		public DDTYPEDESC this[int index]
		{
			get
			{
				return (DDTYPEDESC)List[index];
			}
			set
			{
				List[index] = value;
			}
		}
		public int Add(DDTYPEDESC value)
		{
			return List.Add(value);
		}
		public void Insert(int index, DDTYPEDESC value)
		{
			List.Insert(index, value);
		}
		public int IndexOf(DDTYPEDESC value)
		{
			return List.IndexOf(value);
		}
		public bool Contains(DDTYPEDESC value)
		{
			return List.Contains(value);
		}
		public void Remove(DDTYPEDESC value)
		{
			List.Remove(value);
		}
		public void CopyTo(DDTYPEDESC[] array, int index)
		{
			List.CopyTo(array, index);
		}
	}
}
