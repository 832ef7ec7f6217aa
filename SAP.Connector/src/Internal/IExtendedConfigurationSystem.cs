using System.ComponentModel;
using System.Configuration;

namespace SAP.Connector.Internal
{
    /// <summary>
    /// Extended IConfigurationSystem.
    /// </summary>
    public interface IExtendedConfigurationSystem
    {
        /// <summary>
        /// Initializes the configuration system.
        /// </summary>
        /// <param name="component">Configuration root component.</param>
        /// <returns>True if a load for a data source referenced by the root component should be started.</returns>
        bool Init(IComponent component);

        /// <summary>
        /// Registers a handler for a specific configuration section.
        /// </summary>
        /// <param name="path">Configuration path.</param>
        /// <param name="handler">Handler.</param>
        void RegisterHandler(string path, IConfigurationSectionHandler handler);

        /// <summary>
        /// Returns the value of the section at the specified path.
        /// </summary>
        /// <param name="path">Configuration path</param>
        /// <returns>Section</returns>
        object GetConfig(string path);

        /// <summary>
        /// Sets the value of the section at the specified path.
        /// </summary>
        /// <param name="path">Configuration path</param>
        /// <param name="value">New value.</param>
        void SetConfig(string path, object value);

        /// <summary>
        /// Saves the changed configuration values.
        /// </summary>
        void Save();
    }

    /// <summary>
    /// IConfigurationSectionHandler that is able to process read and write configuration data.
    /// </summary>
    public interface IReadWriteConfigurationSectionHandler : IConfigurationSectionHandler
    {
        /// <summary>
        /// Serializes a configuration section.
        /// </summary>
        /// <param name="o">The value to serialize.</param>
        /// <param name="section">The XML section containing the settings.</param>
        /// <param name="doc">The parent document.</param>
        /// <remarks>o is null if section contains empty element.</remarks>
        void Serialize(object o, System.Xml.XmlElement section, System.Xml.XmlDocument doc);
    }
}
