/*
 * Describes one property or field of an object by its XML serialization attributes. The
 * constructor scans the member's attributes to decide whether it is ignored and what name it
 * carries, then reads the member's current value and declared type from the given instance.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;

namespace SoldeNex.Net.Core.Http
{
    internal class HttpFormField
    {
        /// <summary>
        /// Set when the member carries XmlIgnore; XmlValue and Type then stay null.
        /// </summary>
        private readonly bool xmlIgnore;
        private string xmlName;
        private readonly object xmlValue;
        private readonly Type type;

        public bool XmlIgnore
        {
            get { return xmlIgnore; }
        }

        public string XmlName
        {
            get { return xmlName; }
            set { xmlName = value; }
        }

        public object XmlValue
        {
            get { return xmlValue; }
        }

        public Type Type
        {
            get { return type; }
        }

        public HttpFormField(MemberInfo mi, object packet)
        {
            var attributes = mi.GetCustomAttributes(true);
            if (attributes != null)
            {
                foreach (object attribute in attributes)
                {
                    if (attribute is XmlIgnoreAttribute)
                    {
                        xmlIgnore = true;
                    }
                    else
                    {
                        var xmlAttributeAttribute = attribute as XmlAttributeAttribute;
                        if (xmlAttributeAttribute != null)
                        {
                            // When a member carries several naming attributes, the last one
                            // enumerated sets the name.
                            xmlName = xmlAttributeAttribute.AttributeName;
                        }
                        else
                        {
                            var xmlElementAttribute = attribute as XmlElementAttribute;
                            if (xmlElementAttribute != null)
                            {
                                xmlName = xmlElementAttribute.ElementName;
                            }
                        }
                    }
                }
            }

            // An attribute without an explicit name leaves xmlName null or empty, so the member's
            // own name is used; e.g. a property Age marked [XmlElement] is named "Age".
            if (String.IsNullOrEmpty(xmlName))
            {
                xmlName = mi.Name;
            }

            // Members that are neither property nor field also leave XmlValue and Type null.
            if (xmlIgnore == false)
            {
                var pi = mi as PropertyInfo;
                if (pi != null)
                {
                    // The null index argument reads the property as a plain, non-indexed one from
                    // packet.
                    xmlValue = pi.GetValue(packet, null);
                    type = pi.PropertyType;
                }
                else
                {
                    var fi = mi as FieldInfo;
                    if (fi != null)
                    {
                        xmlValue = fi.GetValue(packet);
                        type = fi.FieldType;
                    }
                }
            }
        }
    }
}
