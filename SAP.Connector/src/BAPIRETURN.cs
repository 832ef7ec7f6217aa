/*
 * Maps the BAPIRETURN structure's three character fields onto string properties. The attributes
 * give each field's byte length and offset for a single-byte partner and for a Unicode one, where
 * every figure doubles. In Unicode, MESSAGE starts at 12 and spans 440, so it ends at 452, the
 * structure's Length2.
 */
using System;
using SAP.Connector.Rfc;

namespace SAP.Connector
{
    /// <summary>
    /// Return structure of a BAPI: TYPE is 'S', 'I', 'W', 'E' or 'A', MESSAGE its text.
    /// </summary>
    [Serializable]
    [RfcStructure(AbapName = "BAPIRETURN", Length = 226, Length2 = 452)]
    public class BAPIRETURN : SAPStructure
    {
        private string type;
        private string code;
        private string message;

        /// <summary>
        /// TYPE takes byte 0 alone, so CODE begins at 1 and ends at 6, where MESSAGE begins.
        /// </summary>
        [RfcField(AbapName = "TYPE", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 1, Length2 = 2, Offset = 0, Offset2 = 0)]
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        [RfcField(AbapName = "CODE", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 5, Length2 = 10, Offset = 1, Offset2 = 2)]
        public string Code
        {
            get { return code; }
            set { code = value; }
        }

        [RfcField(AbapName = "MESSAGE", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 220, Length2 = 440, Offset = 6, Offset2 = 12)]
        public string Message
        {
            get { return message; }
            set { message = value; }
        }
    }
}
