/*
 * Checks how the connector's configuration is read, written back and used. One test reads the
 * values of the test project's App.config through Config.Instance. Another runs Config.GetConfig
 * for a design-mode component and the SAP logon destination in a fresh application domain and
 * passes the results back as domain data. The others turn XML into objects with SectionHandler and
 * serialize them back, and switch the shared trace settings to see which lines NCoTrace writes,
 * restoring them in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using SAP.Connector;
using Xunit;

namespace SAP.Connector.Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// SectionHandler.Create gets the section element itself; its first two arguments are
        /// passed as null here.
        /// </summary>
        static Config Read(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return (Config)new SectionHandler().Create(null, null, doc.DocumentElement);
        }

        [Fact]
        public void ApplicationConfigLandsInConfigInstance()
        {
            // tests/App.config
            Config config = Config.Instance;
            Assert.Equal(TraceLevel.Error, config.Trace.Level);
            Assert.Equal("sap-trace.log", config.Trace.File);
            Assert.Equal(2, config.ConnectionPool.MaxCapacity);
            Assert.Equal(1, config.ConnectionPool.CleanupInterval);
            Assert.Equal(0, config.ConnectionPool.MaxOpenConnections);
            Assert.Equal(2, config.AllowedToStart.Length);
            Assert.False(config.AllowedToStart[1].Allowed);

            // A null name yields the destination named QA, and an unknown name gives null rather
            // than an exception.
            Assert.Equal("QA", config.GetDestinationByName(null).DestinationName);
            Assert.Equal("ASHOST=qahost SYSNR=01 CLIENT=100", config.GetDestinationByName("QA").ConnectionString);
            Assert.Equal("ASHOST=localhost SYSNR=00 CLIENT=000 USER=DEMO PASSWD=secret LANG=EN", config.GetDestinationByName("DEV").ConnectionString);
            Assert.Null(config.GetDestinationByName("PROD"));
        }

        /// <summary>
        /// An ISite whose DesignMode is true and whose GetService gives null for every type, so the
        /// component counts as designed but finds no designer services.
        /// </summary>
        class DesignSite : System.ComponentModel.ISite
        {
            public System.ComponentModel.IComponent Component { get; set; }
            public System.ComponentModel.IContainer Container { get { return null; } }
            public bool DesignMode { get { return true; } }
            public string Name { get; set; }
            public object GetService(Type serviceType) { return null; }
        }

        /// <summary>
        /// Runs in a new application domain, as at an application's start: under Mono the first
        /// web service proxy of a domain replaces its configuration system, after which the
        /// application's configuration file is no longer read.
        /// </summary>
        static void InFreshDomain()
        {
            // A component in design mode, where no designer configuration processor is present.
            System.ComponentModel.Component component = new System.ComponentModel.Component();
            component.Site = new DesignSite();
            Config config = Config.GetConfig(component);
            AppDomain.CurrentDomain.SetData("allowed", config.AllowedToStart.Length);
            AppDomain.CurrentDomain.SetData("systems", string.Join(",", SAPLogonDestination.GetSystemNames()));
            SAPLogonDestination logon = new SAPLogonDestination();
            logon.SystemName = "Quality system";
            logon.Client = 200;
            logon.Username = "U";
            AppDomain.CurrentDomain.SetData("logon", logon.ConnectionString);
        }

        [Fact]
        public void ComponentConfigAndSapLogonIniComeFromTheApplicationsSettings()
        {
            // The new domain takes this domain's setup information, including its configuration
            // file.
            AppDomain domain = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The domains share no objects, so InFreshDomain stores its results with SetData
                // and they are read back here with GetData.
                domain.DoCallBack(InFreshDomain);
                Assert.Equal(2, domain.GetData("allowed"));
                Assert.Equal("Development system,Quality system", domain.GetData("systems"));
                // Host and system number come from the Quality system entry, while client 200 and
                // user U come from the properties set in InFreshDomain.
                Assert.Equal("ASHOST=qahost SYSNR=01 CLIENT=200 USER=U", domain.GetData("logon"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void SerializeWritesOnlyWhatDiffersFromTheDefaults()
        {
            // Only the trace level differs from the defaults, so the serialized section holds just
            // that one attribute.
            Config config = Read("<Connector><Trace Level='Info' /></Connector>");
            XmlDocument doc = new XmlDocument();
            XmlElement section = doc.CreateElement("Connector");
            new SectionHandler().Serialize(config, section, doc);

            Assert.Equal("<Connector><Trace Level=\"Info\" /></Connector>", section.OuterXml);

            // Other value types than primitives read back from where they are written.
            Limits limits = new Limits();
            limits.Until = new DateTime(2026, 12, 14, 8, 30, 0);
            limits.Amount = 12.5m;
            // Writes Limits into the same element, then reads it back through a SectionHandler
            // built around a new Limits, checking that DateTime and decimal values round-trip.
            new SectionHandler().Serialize(limits, section, doc);
            Limits read = (Limits)new SectionHandler(new Limits()).Create(null, null, section);
            Assert.Equal(limits.Until, read.Until);
            Assert.Equal(12.5m, read.Amount);
        }

        public class Limits
        {
            public DateTime Until { get; set; }
            public decimal Amount { get; set; }
        }

        [Fact]
        public void TraceWritesOnlyLinesItsLevelAllows()
        {
            Config config = Config.Instance;
            TraceLevel level = config.Trace.Level;
            // GetTempFileName creates the file empty, so ReadAllText gives "" when nothing has
            // been written.
            string oldFile = config.Trace.File, file = Path.GetTempFileName();
            config.Trace.File = file;
            try
            {
                config.Trace.Level = TraceLevel.Off;
                NCoTrace.WriteError("off {0}", 1);
                Assert.Equal("", File.ReadAllText(file));

                // At Warning the error line is written but the info line is not.
                config.Trace.Level = TraceLevel.Warning;
                NCoTrace.WriteError("error {0}", 2);
                NCoTrace.WriteInfo("info {0}", 3);
                string text = File.ReadAllText(file);
                Assert.Contains("error 2", text);
                Assert.DoesNotContain("info 3", text);
            }
            finally
            {
                config.Trace.Level = level;
                config.Trace.File = oldFile;
                File.Delete(file);
            }
        }
    }
}
