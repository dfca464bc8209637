/*
 * XML-serializable set of locales and modules; XmlSerializer writes each array item as a Locale or
 * Module element inside Locales and Modules.
 */
using System;
using System.Xml.Serialization;

namespace Zennonix.Empathy.Admin.Data.Configuration
{
    [Serializable]
    public class LocalizationDefinition
    {
        [XmlArrayItem("Locale")]
        public LocaleDefinition[] Locales { get; set; }

        [XmlArrayItem("Module")]
        public LocaleModule[] Modules { get; set; }
    }
}
