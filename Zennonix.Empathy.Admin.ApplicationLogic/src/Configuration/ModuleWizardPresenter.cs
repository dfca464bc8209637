/*
 * Supplies the module wizard with module blocks read from an XML manifest resource embedded in
 * this assembly. The list is deserialized once, when the type is first used, and every presenter
 * instance returns that same shared sequence through Modules.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

using Ninject.Framework.WinForms;

using Zennonix.Empathy.Admin.Data.Configuration;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public class ModuleWizardPresenter : PresenterBase<IModuleWizardView>, IModuleWizardPresenter
    {
        /// <summary>
        /// The static initializer runs once per application domain. If the resource is malformed,
        /// the exception from XmlSerializer surfaces as a TypeInitializationException on first use
        /// of the type.
        /// </summary>
        private static readonly IEnumerable<ModuleBlock> moduleConfiguration = ReadModuleConfiguration();

        public IEnumerable<ModuleBlock> Modules
        {
            get { return moduleConfiguration; }
        }

        private static IEnumerable<ModuleBlock> ReadModuleConfiguration()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resourceName = "Zennonix.Empathy.Admin.ApplicationLogic.Module Wizard.xml";

            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                // A missing resource yields an empty module list rather than an error.
                if (stream == null)
                    return new ModuleBlock[] { };
                // The XML root must describe an array of ModuleBlock, matching the type given to
                // XmlSerializer.
                var serializer = new XmlSerializer(typeof(ModuleBlock[]));
                return (ModuleBlock[])serializer.Deserialize(stream);
            }
        }
    }
}
