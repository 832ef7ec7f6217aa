/*
 * Holds the connector's settings for tracing, connection pooling, programs an RFC server may
 * start, and named destinations, and hands them out through two entry points. Instance reads the
 * "SAP/Connector" section once through the application configuration and caches it, using a
 * default Config when no section exists. GetConfig builds a fresh Config on every call through a
 * configuration system chosen per component, and keeps that system so Save can write through it.
 * Both entry points share the initializing flag under a lock on the Config type, so a lookup that
 * starts while a load is running returns null. Connection reads its pool limits from Instance.
 */
using System;
using SAP.Connector.Internal;
using System.ComponentModel;
using SAP.Connector.Design;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics;

namespace SAP.Connector
{
    /// <summary>
    /// <para>Represents the configuration settings used by the SAP .NET Connector.</para>
    /// </summary>
    [DesignerSerializer("SAP.Connector.Design.ConfigDesignerSerializer, SAP.Connector.Design", "System.ComponentModel.Design.Serialization.CodeDomSerializer, System.Design")]
    public class Config
    {
        /// <summary>
        /// Cached result of Instance: the section read on first use, or defaults without one.
        /// </summary>
        private static Config instance = null;
        /// <summary>
        /// True only while Instance or GetConfig is loading. Both check it under the type lock and
        /// return null while it is set, so their finally blocks must reset it even when loading
        /// throws.
        /// </summary>
        private static bool initializing = false;

        public class TraceSettings
        {
            [
            DefaultValue(TraceLevel.Off),
            Description("The trace level that SAP .NET Connector should use.")
            ]
            public TraceLevel Level
            {
                get { return level;  }
                set { level = value; }
            }

            [
            DefaultValue(null),
            Description("The name of the file where SAP .NET Connector should write it's trace information to.")
            ]
            public String File
            {
                get { return file;  }
                set { file = value; }
            }

            private TraceLevel level = TraceLevel.Off;
            private string file      = null;
        }

        /// <summary>
        /// Pool options. Connection copies MaxIdleTime, CleanupInterval and MaxCapacity into its
        /// own statics once, in its static constructor. It reads MaxOpenConnections and
        /// UseAutoPooling from Config.Instance on every call, so only these two take effect when
        /// changed later.
        /// </summary>
        public class ConnectionPoolSettings
        {
            /// <summary>
            /// Static, unlike the other settings: every ConnectionPoolSettings, whichever Config
            /// owns it, shares these two values, so loading or setting them on any instance changes
            /// them for all.
            /// </summary>
            private static bool _autoPooling = false;
            private static bool _keepContext = false;
            /// <summary>
            /// Zero or less means no limit. Otherwise Connection blocks Open and pool lookups while
            /// this many connections are open.
            /// </summary>
            private int maxOpenConnections = 0;
            private int maxUnusedConnections = 0;
            private int maxIdleTime = 200;
            private int cleanupInterval = 5;

            [
            Description("Allows to controls the maximum number of Connection objects returned from NCo."),
            DefaultValue(0)]
            public int MaxOpenConnections
            {
                get { return maxOpenConnections;  }
                set { maxOpenConnections = value; }
            }

            /// <summary>
            /// Backed by maxUnusedConnections. Connection treats 0 as an unbounded pool; otherwise,
            /// when the pool holds this many, the connection idle longest is closed before another
            /// is added.
            /// </summary>
            [
            Description("Controls the maximum size of the connection pool."),
            DefaultValue(0)]
            public int MaxCapacity
            {
                get { return maxUnusedConnections;  }
                set { maxUnusedConnections = value; }
            }

            /// <summary>
            /// Seconds. A pooled connection whose idle count has reached this value is closed on
            /// the next cleanup tick.
            /// </summary>
            [
            DefaultValue(200),
            Description("Controls the maximum time (in seconds) that a connection is keept open when it stays in the connection pool.")]
            public int MaxIdleTime
            {
                get { return maxIdleTime; }
                set { maxIdleTime = value; }
            }

            /// <summary>
            /// Seconds. Connection multiplies it by 1000 for its timer period and adds it to each
            /// pooled connection's idle count on every tick.
            /// </summary>
            [Description("Controls the time interval (in seconds) that the cleanup thread waits beween clean ups.")]
            [DefaultValue(5)]
            public int CleanupInterval
            {
                get { return cleanupInterval; }
                set { cleanupInterval = value; }
            }

           [
            DefaultValue(false),
            Description("Controls if the GetConnection function will automatically return pooled connections.")]
            public bool UseAutoPooling
            {
                get { return _autoPooling; }
                set { _autoPooling = value; }
            }

            [
            DefaultValue(false),
            Description("If set to true, the User Context is not cleared when a connection is put into the connection pool.")]
            public bool KeepContext
            {
                get { return _keepContext; }
                set { _keepContext = value; }
            }
        }

        /// <summary>
        /// One entry of AllowedToStart. A new entry counts as allowed unless its Allowed attribute
        /// says otherwise.
        /// </summary>
        public class AllowedProgramSettings
        {
            private string name = null;
            private bool allowed = true;

            public string Name
            {
                get { return name;  }
                set { name = value; }
            }

            public bool Allowed
            {
                get { return allowed;  }
                set { allowed = value; }
            }
        }


        /// <summary>
        /// Get-only: SectionHandler fills the existing TraceSettings from the Trace element instead
        /// of replacing it. Content visibility makes the designer serialize its members.
        /// </summary>
        [
        Description("The trace settings."),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        TypeConverter(typeof(ExpandableObjectConverter))]
        public TraceSettings Trace
        {
            get { return trace;  }
        }
        private TraceSettings trace = new TraceSettings();
    
        [
        Description("Specifies a list of programs that are allowed to be executed by a RFC server."),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        TypeConverter(typeof(TypeConverter))]
        public AllowedProgramSettings[] AllowedToStart
        {
            get { return allowedToStart;  }
            set { allowedToStart = value; }
        }
        private AllowedProgramSettings[] allowedToStart = new AllowedProgramSettings[0];


        [
        Description("Contains settings that are related to Connection creation and connection pool."),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        TypeConverter(typeof(ExpandableObjectConverter))]
        public ConnectionPoolSettings ConnectionPool
        {
            get { return connectionPool; }
        }
        private ConnectionPoolSettings connectionPool = new ConnectionPoolSettings();


        /// <summary>
        /// Hidden from the property browser, but SectionHandler still reads and writes it as an
        /// attribute like any other bool.
        /// </summary>
        [
        Browsable(false),
        DefaultValue(false)]
        public bool ValidateRfcStructures
        {
            get { return validateRfcStructures; }
            set { validateRfcStructures = value; }
        }
        private bool validateRfcStructures = false;


        [
        Description("Contains a list of specifications for ConfigDestination instances"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        TypeConverter(typeof(TypeConverter))]
        public ConfigDestination[] Destinations
        {
            get { return destinations; }
            set { destinations = value; }
        }
        /// <summary>
        /// Starts empty, not null, because GetDestinationByName reads its Length and enumerates it
        /// directly.
        /// </summary>
        private ConfigDestination[] destinations = new ConfigDestination[0];

        /// <summary>
        /// A null name picks the first destination, where SectionHandler places entries that match
        /// the Destinations element's Default attribute. Otherwise the first destination with an
        /// equal DestinationName is returned, and null when none matches or the list is empty.
        /// </summary>
        public ConfigDestination GetDestinationByName(string name)
        {
            if (name == null && Destinations.Length > 0)
            {
                return Destinations[0];
            }

            foreach (ConfigDestination o in Destinations)
            {
                if (o.DestinationName == name)
                    return o;
            }
            return null;
        }

        internal Config()
        {
        }

        /// <summary>
        /// Stores the configuration settings. The exact behaviour of this method depends on the
        /// actual underlying configuration system.
        /// </summary>
        public void Save()
        {
            // Only a Config returned by GetConfig has a configuration system, so Save does nothing
            // for one from Instance. With StandardConfigSystem both calls are empty as well.
            if (configSystem != null)
            {
                configSystem.SetConfig("SAP/Connector", this);
                configSystem.Save();
            }
        }

        private IExtendedConfigurationSystem configSystem;

        /// <summary>
        /// Static helper method to be used by components/controls.
        /// It registers this Config object with the configuration
        /// system and returns it.
        /// </summary>
        public static Config GetConfig(IComponent component)
        {
            // This first lock only checks the flag: a call made while any load is in progress
            // returns null at once.
            lock (typeof(Config))
            {
                if (initializing)
                    return null;
            }
            lock (typeof(Config))
            {
                try
                {
                    initializing = true;

                    // Starts with the application's own configuration. In design mode the designer
                    // assembly's system is tried by name, and the standard one is kept when that
                    // type cannot be loaded.
                    IExtendedConfigurationSystem system = new StandardConfigSystem();
                    if (component != null && component.Site != null && component.Site.DesignMode)
                    {
                        // replace standard config system with one that reads the configu from VisualStudio
                        Type t = Type.GetType("SAP.Connector.Design.ConfigProcessor, SAP.Connector.Design");
                        if (t != null)
                            system = Activator.CreateInstance(t) as IExtendedConfigurationSystem;
                    }

                    // The section is deserialized into the new Config given to this handler.
                    // StandardConfigSystem ignores the registration and reads through the
                    // application configuration instead.
                    system.RegisterHandler("SAP/Connector", new SectionHandler(new Config()));

                    system.Init(component);

                    // Links the loaded object to its system so a later Save writes through it. A
                    // missing section gives null and no link.
                    Config config = (Config)system.GetConfig("SAP/Connector");
                    if (config != null)
                        config.configSystem = system;

                    return config;
                }
                finally
                {
                    initializing = false;
                }
            }
        }

/// <summary>
/// Returns the one and only Config object for this application.
/// This static method should be used from a production environment,
/// while the GetConfig() method should only be used from a control
/// or component that wants to access it's specific configuration
/// settings.
/// </summary>
static public Config Instance
        {
            get
            {
                lock (typeof(Config)) { if (initializing) return null; }
                // Checked outside the lock, so once the section is cached, later reads skip
                // locking entirely.
                if (instance == null)
                {
                    lock (typeof(Config))
                    {
                        try
                        {
                            initializing = true;

                            // The section is kept once read: under Mono the first web service
                            // proxy replaces the configuration system with the web's, which no
                            // longer finds the application's sections. With no section present,
                            // defaults are created once and cached.
                            Config config = (Config)System.Configuration.ConfigurationSettings.GetConfig("SAP/Connector");
                            // A missing section yields a default Config, so the getter returns
                            // null only through the initializing check above.
                            instance = (config != null) ? config : new Config();
                        }
                        finally
                        {
                            initializing = false;
                        }
                    }
                }
                return instance;
            }
        }
    }
}
