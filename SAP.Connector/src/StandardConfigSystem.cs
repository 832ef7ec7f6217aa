/*
 * Passes section reads straight to the application configuration through
 * ConfigurationSettings.GetConfig. Handler registration, storing, saving and Init do nothing, so
 * with this system Config.Save changes nothing and the registered SectionHandler is never used.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Configuration;
using SAP.Connector.Internal;

namespace SAP.Connector
{
    internal class StandardConfigSystem : IExtendedConfigurationSystem
    {
        public bool Init(IComponent component)
        {
            return true;
        }

        public void RegisterHandler(string path, System.Configuration.IConfigurationSectionHandler handler)
        {
        }

        public object GetConfig(string path)
        {
            return ConfigurationSettings.GetConfig(path);
        }

        public void SetConfig(string path, object value)
        {
        }

        public void Save()
        {
        }
    }
}
