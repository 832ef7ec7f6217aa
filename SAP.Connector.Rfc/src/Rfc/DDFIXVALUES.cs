/*
 * Typed table of DDFIXVALUE rows, and like its row type it is visible only inside the assembly.
 * GetElementType and CreateNewRow name the row class for SAPTable, and the other members wrap the
 * base's untyped List.
 */
using System;
using System.Xml.Serialization;
using SAP.Connector.Rfc;

namespace SAP.Connector.Rfc
{
	internal class DDFIXVALUES: SAPTable
	{  
		public override Type GetElementType()
		{
			return typeof(DDFIXVALUE);
		}

		public override object CreateNewRow()
		{
			// Each call returns a new row whose five strings are all null.
			return new DDFIXVALUE();
		}
  		public DDFIXVALUE this[int index]
		{
			get
			{
				return (DDFIXVALUE)List[index];
			}
			set
			{
				List[index] = value;
			}
		}
		public int Add(DDFIXVALUE value)
		{
			return List.Add(value);
		}
		public void Insert(int index, DDFIXVALUE value)
		{
			List.Insert(index, value);
		}
		public int IndexOf(DDFIXVALUE value)
		{
			return List.IndexOf(value);
		}
		public bool Contains(DDFIXVALUE value)
		{
			return List.Contains(value);
		}
		public void Remove(DDFIXVALUE value)
		{
			List.Remove(value);
		}
		public void CopyTo(DDFIXVALUE[] array, int index)
		{
			List.CopyTo(array, index);
		}
	}
}
