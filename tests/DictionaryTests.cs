/*
 * Exercises how the connector lays out structures against the backend's data dictionary.
 * DictionaryProxy maps four methods onto STFC_STRUCTURE, each with a different structure class,
 * and one onto DDIF_FIELDINFO_GET. Each calls SAPInvoke with its own method name and the inbound
 * values, then casts element 0 of the result to its out value. The tests compare what comes back
 * for four cases: a flat structure whose stated layout disagrees with the dictionary, one the
 * dictionary doesn't know, a deep structure with a nested one, and XML data of a table type. All
 * tests share one backend through BackendFixture.
 */
using System;
using System.IO;
using SAP.Connector;
using SAP.Connector.Rfc;
using Xunit;

namespace SAP.Connector.Tests
{
    /// <summary>
    /// Part of RFCTEST, with RFCCHAR30 stated 10 characters long where the backend's dictionary
    /// says 30.
    /// </summary>
    [RfcStructure(AbapName = "RFCTEST", Length = 88, Length2 = 144)]
    public class RFCTEST_PART : SAPStructure
    {
        /// <summary>
        /// Length/Offset and Length2/Offset2 give two layouts; the second doubles each CHAR size, 4
        /// to 8 here and 10 to 20 below.
        /// </summary>
        [RfcField(AbapName = "RFCCHAR4", RfcType = RFCTYPE.CHAR, Length = 4, Length2 = 8, Offset = 8, Offset2 = 8)]
        public string RfcChar4 { get; set; }
        /// <summary>
        /// Offsets 55 and 84 fall inside the stated lengths 88 and 144. With validation on, the
        /// test expects the dictionary's 30 characters to win over the 10 stated here.
        /// </summary>
        [RfcField(AbapName = "RFCCHAR30", RfcType = RFCTYPE.CHAR, Length = 10, Length2 = 20, Offset = 55, Offset2 = 84)]
        public string RfcChar30 { get; set; }
    }

    /// <summary>
    /// Not in the backend's dictionary, so with validation on the connector keeps these attributes
    /// and writes the failure to the trace.
    /// </summary>
    [RfcStructure(AbapName = "ZNOTKNOWN", Length = 4, Length2 = 8)]
    public class ZNOTKNOWN : SAPStructure
    {
        [RfcField(AbapName = "RFCCHAR4", RfcType = RFCTYPE.CHAR, Length = 4, Length2 = 8, Offset = 0, Offset2 = 0)]
        public string RfcChar4 { get; set; }
    }

    /// <summary>
    /// No lengths are given; offsets 0 and 1 only order the fields, as in RFCDEEP.
    /// </summary>
    [RfcStructure(AbapName = "RFCINNER")]
    public class RFCINNER : SAPStructure
    {
        public RFCINNER() { }
        /// <summary>
        /// The parameter names shadow the properties, hence the this. qualifiers.
        /// </summary>
        public RFCINNER(string Code, int Amount) { this.Code = Code; this.Amount = Amount; }

        [RfcField(AbapName = "CODE", RfcType = RFCTYPE.CHAR, Offset = 0)]
        public string Code { get; set; }
        [RfcField(AbapName = "AMOUNT", RfcType = RFCTYPE.INT, Offset = 1)]
        public int Amount { get; set; }
    }

    /// <summary>
    /// A deep structure: its layout comes from the backend's dictionary; the offsets here only
    /// order the properties.
    /// </summary>
    [RfcStructure(AbapName = "RFCDEEP", IsRfcDeepStruct = true)]
    public class RFCDEEP : SAPStructure
    {
        [RfcField(AbapName = "NAME", RfcType = RFCTYPE.CHAR, Offset = 0)]
        public string Name { get; set; }
        [RfcField(AbapName = "INNER", RfcType = RFCTYPE.STRUCTURE, Offset = 1)]
        public RFCINNER Inner { get; set; }
        [RfcField(AbapName = "COUNT", RfcType = RFCTYPE.INT2, Offset = 2)]
        public short Count { get; set; }
    }

    /// <summary>
    /// A deep structure the dictionary doesn't know; since deep layouts come only from the
    /// dictionary, passing it fails with RfcMarshalException.
    /// </summary>
    [RfcStructure(AbapName = "ZDEEPUNKNOWN", IsRfcDeepStruct = true)]
    public class ZDEEPUNKNOWN : SAPStructure
    {
        [RfcField(AbapName = "NAME", RfcType = RFCTYPE.CHAR, Offset = 0)]
        public string Name { get; set; }
    }

    public class DictionaryProxy : SAPClient
    {
        public DictionaryProxy(string connectionString) : base(connectionString) { }

        [RfcMethod(AbapName = "STFC_STRUCTURE")]
        public void EchoPart(
            [RfcParameter(AbapName = "IMPORTSTRUCT", RfcType = RFCTYPE.STRUCTURE, Direction = RFCINOUT.IN)] RFCTEST_PART importstruct,
            [RfcParameter(AbapName = "ECHOSTRUCT", RfcType = RFCTYPE.STRUCTURE, Direction = RFCINOUT.OUT)] out RFCTEST_PART echostruct)
        {
            // The first element of the returned array holds the outbound ECHOSTRUCT and is cast
            // back to the declared class.
            echostruct = (RFCTEST_PART)SAPInvoke("EchoPart", new object[] { importstruct })[0];
        }

        [RfcMethod(AbapName = "STFC_STRUCTURE")]
        public void EchoUnknown(
            [RfcParameter(AbapName = "IMPORTSTRUCT", RfcType = RFCTYPE.STRUCTURE, Direction = RFCINOUT.IN)] ZNOTKNOWN importstruct,
            [RfcParameter(AbapName = "ECHOSTRUCT", RfcType = RFCTYPE.STRUCTURE, Direction = RFCINOUT.OUT)] out ZNOTKNOWN echostruct)
        {
            echostruct = (ZNOTKNOWN)SAPInvoke("EchoUnknown", new object[] { importstruct })[0];
        }

        [RfcMethod(AbapName = "STFC_STRUCTURE")]
        public void EchoDeep(
            [RfcParameter(AbapName = "IMPORTSTRUCT", RfcType = RFCTYPE.STRUCTURE, Direction = RFCINOUT.IN)] RFCDEEP importstruct,
            [RfcParameter(AbapName = "ECHOSTRUCT", RfcType = RFCTYPE.STRUCTURE, Direction = RFCINOUT.OUT)] out RFCDEEP echostruct)
        {
            echostruct = (RFCDEEP)SAPInvoke("EchoDeep", new object[] { importstruct })[0];
        }

        [RfcMethod(AbapName = "STFC_STRUCTURE")]
        public void EchoDeepUnknown(
            [RfcParameter(AbapName = "IMPORTSTRUCT", RfcType = RFCTYPE.STRUCTURE, Direction = RFCINOUT.IN)] ZDEEPUNKNOWN importstruct)
        {
            // No outbound parameter is declared, so the result is ignored; only the marshalling of
            // the inbound structure matters.
            SAPInvoke("EchoDeepUnknown", new object[] { importstruct });
        }

        [RfcMethod(AbapName = "DDIF_FIELDINFO_GET")]
        public void DdifFieldinfoGet(
            [RfcParameter(AbapName = "TABNAME", RfcType = RFCTYPE.CHAR, Direction = RFCINOUT.IN, Length = 30, Length2 = 60)] string tabname,
            [RfcParameter(AbapName = "LINES_DESCR", RfcType = RFCTYPE.XMLDATA, Direction = RFCINOUT.OUT)] out DDTYPELIST linesDescr)
        {
            // LINES_DESCR is XMLDATA, and the cast expects the connector to turn it into a
            // DDTYPELIST rather than raw text.
            linesDescr = (DDTYPELIST)SAPInvoke("DdifFieldinfoGet", new object[] { tabname })[0];
        }
    }

    public class DictionaryTests : IClassFixture<BackendFixture>
    {
        private readonly BackendFixture backend;

        public DictionaryTests(BackendFixture backend)
        {
            this.backend = backend;
        }

        [Fact]
        public void ValidationTakesTheLayoutFromTheBackendsDictionary()
        {
            DictionaryProxy proxy = new DictionaryProxy(backend.ConnectionString);
            proxy.Connection.Open();
            ((SAPConnection)proxy.Connection).ShouldValidateRfcStructure = true;
            RFCTEST_PART part = new RFCTEST_PART();
            part.RfcChar4 = "ABCD";
            // This string is 26 characters, more than the 10 stated on RfcChar30. It survives the
            // echo only if the dictionary's 30-character layout is used.
            part.RfcChar30 = "longer than ten characters";
            RFCTEST_PART echo;
            proxy.EchoPart(part, out echo);
            Assert.Equal("ABCD", echo.RfcChar4);
            Assert.Equal("longer than ten characters", echo.RfcChar30);

            // A structure the dictionary doesn't know keeps its own layout; the failure is traced.
            string trace = Path.GetTempFileName();
            // The trace file is global configuration. It is pointed at a temp file and put back in
            // the finally block, so other tests keep their trace setting.
            string oldFile = Config.Instance.Trace.File;
            Config.Instance.Trace.File = trace;
            try
            {
                ZNOTKNOWN unknown = new ZNOTKNOWN();
                unknown.RfcChar4 = "WXYZ";
                ZNOTKNOWN echoed;
                proxy.EchoUnknown(unknown, out echoed);
                Assert.Equal("WXYZ", echoed.RfcChar4);
                // The trace must name the structure the dictionary lacked.
                Assert.Contains("ZNOTKNOWN", File.ReadAllText(trace));
            }
            finally
            {
                Config.Instance.Trace.File = oldFile;
                File.Delete(trace);
            }
            proxy.Connection.Close();
        }

        [Fact]
        public void DeepStructuresAreFlattenedFromTheDictionary()
        {
            DictionaryProxy proxy = new DictionaryProxy(backend.ConnectionString);
            RFCDEEP deep = new RFCDEEP();
            deep.Name = "outer";
            deep.Inner = new RFCINNER();
            deep.Inner.Code = "IN1";
            deep.Inner.Amount = 4711;
            deep.Count = 3;
            RFCDEEP echo;
            proxy.EchoDeep(deep, out echo);
            Assert.Equal("outer", echo.Name);
            Assert.Equal("IN1", echo.Inner.Code);
            Assert.Equal(4711, echo.Inner.Amount);
            Assert.Equal(3, echo.Count);

            ZDEEPUNKNOWN unknown = new ZDEEPUNKNOWN();
            Assert.Throws<RfcMarshalException>(() => proxy.EchoDeepUnknown(unknown));
            proxy.Connection.Close();
        }

        [Fact]
        public void XmlDataOfATableTypeArrivesAsThatTable()
        {
            DictionaryProxy proxy = new DictionaryProxy(backend.ConnectionString);
            DDTYPELIST types;
            // Asks the dictionary to describe RFCDEEP. The answer lists its one nested type,
            // RFCINNER, with two fields.
            proxy.DdifFieldinfoGet("RFCDEEP", out types);
            Assert.Single(types);
            DDTYPEDESC inner = types[0];
            Assert.Equal("RFCINNER", inner.Typename);
            Assert.Equal(2, inner.Fields.Count);
            // Fields keep the dictionary's order, so AMOUNT comes second, after CODE.
            Assert.Equal("AMOUNT", inner.Fields[1].Fieldname);
            Assert.Equal("I", inner.Fields[1].Inttype);
            proxy.Connection.Close();
        }
    }
}
