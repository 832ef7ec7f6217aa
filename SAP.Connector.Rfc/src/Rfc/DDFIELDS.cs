/*
 * Typed table of DFIES rows built on SAPTable. GetElementType and CreateNewRow tell the base class
 * which row type it holds and how to make a row. The indexer and list methods pass DFIES values to
 * the base's untyped List and cast them back when read.
 */
using System;
using System.Xml.Serialization;
using SAP.Connector.Rfc;

namespace SAP.Connector.Rfc
{
	public class DDFIELDS: SAPTable
	{  
		public override Type GetElementType()
		{
			return typeof(DFIES);
		}

		public override object CreateNewRow()
		{
			return new DFIES();
		}
  		public DFIES this[int index]
		{
			get
			{
				return (DFIES)List[index];
			}
			set
			{
				List[index] = value;
			}
		}
		public int Add(DFIES value)
		{
			return List.Add(value);
		}
		public void Insert(int index, DFIES value)
		{
			List.Insert(index, value);
		}
		public int IndexOf(DFIES value)
		{
			return List.IndexOf(value);
		}
		public bool Contains(DFIES value)
		{
			return List.Contains(value);
		}
		public void Remove(DFIES value)
		{
			List.Remove(value);
		}
		public void CopyTo(DFIES[] array, int index)
		{
			List.CopyTo(array, index);
		}
	}
}
