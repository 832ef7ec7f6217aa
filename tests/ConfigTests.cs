using System.Diagnostics;
using System.IO;
using System.Xml;
using SAP.Connector;
using Xunit;

namespace SAP.Connector.Tests
{
    public class ConfigTests
    {
        const string Section = @"<Connector ValidateRfcStructures='true'>
  <Trace Level='Warning' File='trace.log' />
  <ConnectionPool MaxOpenConnections='3' MaxIdleTime='60' />
  <AllowedToStart><Item Name='sapgui' /><Item Name='other prog' Allowed='false' /></AllowedToStart>
  <Destinations Default='QA'>
    <Item DestinationName='DEV' AppServerHost='devhost' SystemNumber='1' Client='100' Username='u' Password='p' Language='EN' />
    <Item DestinationName='QA' AppServerHost='qahost' SystemNumber='2' Client='200' />
  </Destinations>
</Connector>";

        static Config Read(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return (Config)new SectionHandler().Create(null, null, doc.DocumentElement);
        }

        [Fact]
        public void SectionFillsConfigAndDefaultDestinationComesFirst()
        {
            Config config = Read(Section);

            Assert.True(config.ValidateRfcStructures);
            Assert.Equal(TraceLevel.Warning, config.Trace.Level);
            Assert.Equal("trace.log", config.Trace.File);
            Assert.Equal(3, config.ConnectionPool.MaxOpenConnections);
            Assert.Equal(60, config.ConnectionPool.MaxIdleTime);
            Assert.Equal(5, config.ConnectionPool.CleanupInterval);
            Assert.Equal(2, config.AllowedToStart.Length);
            Assert.False(config.AllowedToStart[1].Allowed);

            Assert.Equal("QA", config.GetDestinationByName(null).DestinationName);
            ConfigDestination dev = config.GetDestinationByName("DEV");
            Assert.Equal("ASHOST=devhost SYSNR=01 CLIENT=100 USER=u PASSWD=p LANG=EN", dev.ConnectionString);
            Assert.Null(config.GetDestinationByName("PROD"));
        }

        [Fact]
        public void SerializeWritesOnlyWhatDiffersFromTheDefaults()
        {
            Config config = Read("<Connector><Trace Level='Info' /></Connector>");
            XmlDocument doc = new XmlDocument();
            XmlElement section = doc.CreateElement("Connector");
            new SectionHandler().Serialize(config, section, doc);

            Assert.Equal("<Connector><Trace Level=\"Info\" /></Connector>", section.OuterXml);
        }

        [Fact]
        public void TraceWritesOnlyLinesItsLevelAllows()
        {
            Config config = Config.Instance;
            string file = Path.GetTempFileName();
            config.Trace.File = file;
            try
            {
                config.Trace.Level = TraceLevel.Off;
                NCoTrace.WriteError("off {0}", 1);
                Assert.Equal("", File.ReadAllText(file));

                config.Trace.Level = TraceLevel.Warning;
                NCoTrace.WriteError("error {0}", 2);
                NCoTrace.WriteInfo("info {0}", 3);
                string text = File.ReadAllText(file);
                Assert.Contains("error 2", text);
                Assert.DoesNotContain("info 3", text);
            }
            finally
            {
                config.Trace.Level = TraceLevel.Off;
                config.Trace.File = null;
                File.Delete(file);
            }
        }
    }
}
