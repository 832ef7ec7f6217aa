using System;

namespace SAP.Connector.Rfc
{
    /// <summary>
    /// RFC data types. Both spellings name the same value; codes of 31 and above are the type
    /// handles of installed structures.
    /// </summary>
    [Serializable]
    public enum RFCTYPE
    {
        CHAR = 0, RFCTYPE_CHAR = 0,
        DATE = 1, RFCTYPE_DATE = 1,
        BCD = 2, RFCTYPE_BCD = 2,
        TIME = 3, RFCTYPE_TIME = 3,
        BYTE = 4, RFCTYPE_BYTE = 4,
        TABLE = 5, RFCTYPE_ITAB = 5,
        NUM = 6, RFCTYPE_NUM = 6,
        FLOAT = 7, RFCTYPE_FLOAT = 7,
        INT = 8, RFCTYPE_INT = 8,
        INT2 = 9, RFCTYPE_INT2 = 9,
        INT1 = 10, RFCTYPE_INT1 = 10,
        STRUCTURE = 17, RFCTYPE_STRUCTURE = 17,
        XMLDATA = 28, RFCTYPE_XMLDATA = 28,
        STRING = 29, RFCTYPE_STRING = 29,
        XSTRING = 30, RFCTYPE_XSTRING = 30
    }

    /// <summary>
    /// Direction of a function module parameter, seen from the caller.
    /// </summary>
    [Serializable]
    public enum RFCINOUT
    {
        IN = 0, RFCINOUT_IN = 0,
        OUT = 1, RFCINOUT_OUT = 1,
        INOUT = 2, RFCINOUT_INOUT = 2
    }

    /// <summary>
    /// Error groups reported by the RFC library.
    /// </summary>
    [Serializable]
    public enum RFC_ERROR_GROUP
    {
        RFC_ERROR_PROGRAM = 101,
        RFC_ERROR_COMMUNICATION = 102,
        RFC_ERROR_LOGON_FAILURE = 103,
        RFC_ERROR_SYSTEM_FAILURE = 104,
        RFC_ERROR_ABAP_EXCEPTION = 105,
        RFC_ERROR_RESOURCE = 106,
        RFC_ERROR_PROTOCOL = 107,
        RFC_ERROR_INTERNAL = 108,
        RFC_ERROR_CANCELLED = 109,
        RFC_ERROR_BUSY = 110
    }
}

namespace SAP.Connector
{
    using SAP.Connector.Rfc;

    /// <summary>
    /// Marks a proxy or server method as a function module. Several may stand on one method, one
    /// per Release; an empty Release is the general entry.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class RfcMethodAttribute : Attribute
    {
        private string abapName = "";
        private bool isTRfc = false;
        private string release = "";

        public string AbapName { get { return abapName; } set { abapName = value; } }
        public bool IsTRfc { get { return isTRfc; } set { isTRfc = value; } }
        public string Release { get { return release; } set { release = value; } }
    }

    /// <summary>
    /// Describes a function module parameter. Lengths are in bytes: Length for a single-byte
    /// partner, Length2 for a Unicode one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue, AllowMultiple = true)]
    public class RfcParameterAttribute : Attribute
    {
        private string abapName = "";
        private RFCTYPE rfcType = RFCTYPE.CHAR;
        private RFCINOUT direction = RFCINOUT.IN;
        private int length = 0;
        private int length2 = 0;
        private int decimals = 0;
        private string release = "";

        public string AbapName { get { return abapName; } set { abapName = value; } }
        public RFCTYPE RfcType { get { return rfcType; } set { rfcType = value; } }
        public RFCINOUT Direction { get { return direction; } set { direction = value; } }
        public int Length { get { return length; } set { length = value; } }
        public int Length2 { get { return length2; } set { length2 = value; } }
        public int Decimals { get { return decimals; } set { decimals = value; } }
        public string Release { get { return release; } set { release = value; } }
    }

    /// <summary>
    /// Describes the layout of an RFC structure class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RfcStructureAttribute : Attribute
    {
        private string abapName = "";
        private int length = 0;
        private int length2 = 0;
        private bool isRfcDeepStruct = false;
        private string release = "";

        public string AbapName { get { return abapName; } set { abapName = value; } }
        public int Length { get { return length; } set { length = value; } }
        public int Length2 { get { return length2; } set { length2 = value; } }
        public bool IsRfcDeepStruct { get { return isRfcDeepStruct; } set { isRfcDeepStruct = value; } }
        public string Release { get { return release; } set { release = value; } }
    }

    /// <summary>
    /// Describes one field of an RFC structure: Length and Offset for a single-byte partner,
    /// Length2 and Offset2 for a Unicode one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class RfcFieldAttribute : Attribute
    {
        private string abapName = "";
        private RFCTYPE rfcType = RFCTYPE.CHAR;
        private int length = 0;
        private int length2 = 0;
        private int decimals = 0;
        private int offset = 0;
        private int offset2 = 0;
        private string release = "";

        public RfcFieldAttribute()
        {
        }

        public RfcFieldAttribute(string abapName, RFCTYPE rfcType, int length, int length2, int decimals, int offset, int offset2)
        {
            this.abapName = abapName;
            this.rfcType = rfcType;
            this.length = length;
            this.length2 = length2;
            this.decimals = decimals;
            this.offset = offset;
            this.offset2 = offset2;
        }

        public string AbapName { get { return abapName; } set { abapName = value; } }
        public RFCTYPE RfcType { get { return rfcType; } set { rfcType = value; } }
        public int Length { get { return length; } set { length = value; } }
        public int Length2 { get { return length2; } set { length2 = value; } }
        public int Decimals { get { return decimals; } set { decimals = value; } }
        public int Offset { get { return offset; } set { offset = value; } }
        public int Offset2 { get { return offset2; } set { offset2 = value; } }
        public string Release { get { return release; } set { release = value; } }
    }
}
