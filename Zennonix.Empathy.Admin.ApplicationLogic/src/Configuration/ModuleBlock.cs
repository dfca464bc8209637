using System.Xml.Serialization;

using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    /// <summary>
    /// A module preset of the embedded "Module Wizard.xml": the modules one client type gets.
    /// </summary>
    public class ModuleBlock
    {
        [XmlAttribute]
        public string Name { get; set; }

        public string Description { get; set; }

        public ClientType ClientType { get; set; }

        [XmlArrayItem("Module")]
        public string[] Modules { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
