using System;
using System.IO;
using System.Management;

namespace SoldeNex.LicenseServer.Support
{
    /// <summary>
    /// Represents a unique identifier of a host
    /// </summary>
    public class HostIdentifier
    {
        private readonly string id;

        /// <summary>
        /// Gets the unique identifier of the localhost
        /// </summary>
        public static HostIdentifier LocalHost { get { return localHost.Value; } }

        /// <summary>
        /// Initialize the HostIdentifier
        /// </summary>
        /// <param name="id">unique identifier</param>
        public HostIdentifier(string id)
        {
            // Null is rejected so that ToString, Equals and GetHashCode never meet a null id.
            if (id == null) throw new ArgumentNullException("id");

            this.id = id;
        }

        /// <summary>
        /// Initializes the localhost instance
        /// </summary>
        private HostIdentifier()
        {
            // WMI is not there on Unix; the machine id of the system stands in for the volume id.
            object ManagementObject = Environment.OSVersion.Platform == PlatformID.Unix
                ? RetrieveMachineId()
                : RetrieveWmiProperty("Win32_Volume", "deviceID");
            // This is null when there are no volumes or the first one has no deviceID value.
            if (ManagementObject == null)
            {
                // This runs on first use of LocalHost, which then throws this exception.
                throw new InvalidOperationException("Failed to receive the host identifier of the local machine");
            }
            id = ManagementObject.ToString();
            int pos1 = id.IndexOf('{');
            if (pos1 >= 0)
            {
                // The search starts at the opening brace, so a '}' that comes before it is
                // ignored.
                int pos2 = id.IndexOf('}', pos1);
                if (pos2 >= 0)
                {
                    // Keeps only the text between the first '{' and the first '}' after it, so
                    // "x{ab}y" becomes "ab". With no braces, or no closing brace, the whole device
                    // id is kept.
                    id = id.Substring(pos1 + 1, pos2 - pos1 - 1);
                }
            }
        }

        /// <summary>
        /// Retrieved the specified property of the specified WMI (Windows Management Instrumentation)
        /// </summary>
        /// <param name="managementClass">name of the WMI</param>
        /// <param name="propertyName">name of the property</param>
        /// <returns></returns>
        private static object RetrieveWmiProperty(string managementClass, string propertyName)
        {
            ManagementClass HostClass = new  ManagementClass(managementClass);
            ManagementObjectCollection ManagementObjectCollection = HostClass.GetInstances();

            ManagementBaseObject ManagementObject = RetrieveFirstObject(ManagementObjectCollection);
            if (ManagementObject != null)
            {
                return ManagementObject.Properties[propertyName].Value;
            }
            return null;
        }

        /// <summary>
        /// Reads the machine id of a Unix system (systemd's, or D-Bus's where that is missing)
        /// </summary>
        /// <returns>the id, or null when the system has none</returns>
        private static object RetrieveMachineId()
        {
            foreach (string file in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
            {
                if (File.Exists(file))
                {
                    string machineId = File.ReadAllText(file).Trim();
                    if (machineId.Length > 0) return machineId;
                }
            }
            return null;
        }

        /// <summary>
        /// Retrieved the first item object from WMI (Windows Management Instrumentation)
        /// </summary>
        /// <param name="collection">WMI （Windows Management Instrumentation）collection</param>
        /// <returns></returns>
        private static ManagementBaseObject RetrieveFirstObject(ManagementObjectCollection collection)
        {
            ManagementObjectCollection.ManagementObjectEnumerator collectioNenumerator = collection.GetEnumerator();
            // An empty collection gives null instead of throwing.
            if (!collectioNenumerator.MoveNext()) return null;

            return collectioNenumerator.Current;
        }

        /// <summary>
        /// Gets the textual representation of the identifier
        /// </summary>
        /// <returns>textual representation of the identifier</returns>
        public override string ToString()
        {
            return id;
        }

        /// <summary>
        /// Equality operator
        /// </summary>
        /// <param name="id1">left value</param>
        /// <param name="id2">right value</param>
        /// <returns><b>true</b> if the identifiers are equal</returns>
        public static bool operator==(HostIdentifier id1, HostIdentifier id2)
        {
            // ReferenceEquals avoids calling this operator again. Two nulls are equal, and a null
            // and a non-null are not.
            if (Object.ReferenceEquals(id1, null)) return Object.ReferenceEquals(id2, null);
            return id1.Equals(id2);
        }

        /// <summary>
        /// Inequality operator
        /// </summary>
        /// <param name="id1">left value</param>
        /// <param name="id2">right value</param>
        /// <returns><b>true</b> if the identifiers are not equal</returns>
        public static bool operator!=(HostIdentifier id1, HostIdentifier id2)
        {
            return !(id1 == id2);
        }

        /// <summary>
        /// Equality operator
        /// </summary>
        /// <param name="id1">left value</param>
        /// <param name="id2">right value</param>
        /// <returns><b>true</b> if the identifiers are equal</returns>
        public static bool operator==(HostIdentifier id1, string id2)
        {
            // A null identifier equals only a null string.
            if (Object.ReferenceEquals(id1, null)) return Object.ReferenceEquals(id2, null);
            return id1.Equals(id2);
        }

        /// <summary>
        /// Inequality operator
        /// </summary>
        /// <param name="id1">left value</param>
        /// <param name="id2">right value</param>
        /// <returns><b>true</b> if the identifiers are not equal</returns>
        public static bool operator!=(HostIdentifier id1, string id2)
        {
            return !(id1 == id2);
        }

        /// <summary>
        /// Equality operator
        /// </summary>
        /// <param name="id1">left value</param>
        /// <param name="id2">right value</param>
        /// <returns><b>true</b> if the identifiers are equal</returns>
        public static bool operator==(string id1, HostIdentifier id2)
        {
            // The operands are swapped so the (HostIdentifier, string) overload does the work.
            return id2 == id1;
        }

        /// <summary>
        /// Inequality operator
        /// </summary>
        /// <param name="id1">left value</param>
        /// <param name="id2">right value</param>
        /// <returns><b>true</b> if the identifiers are not equal</returns>
        public static bool operator!=(string id1, HostIdentifier id2)
        {
            return !(id2 == id1);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/>
        /// is equal to the current <see cref="HostIdentifier"/>
        /// </summary>
        /// <param name="obj">identifier tested for identity</param>
        /// <returns><b>true</b> if the specified
        /// <see cref="System.Object"/> is equal to the
        /// current <see cref="HostIdentifier"/></returns>
        public override bool Equals(object obj)
        {
            HostIdentifier test1 = obj as HostIdentifier;
            // Identifiers compare by their text, which is ordinal and case-sensitive.
            if (!Object.ReferenceEquals(test1, null)) return id == test1.id;

            // A plain string with the same text also counts as equal, which keeps Equals
            // consistent with the string operators.
            string test2 = obj as string;
            return test2 != null && id == test2;
        }

        /// <summary>
        /// Serves as a hash function for the <b>HostIdentifier</b> type
        /// </summary>
        /// <returns>hash code for the type</returns>
        public override int GetHashCode()
        {
            // The string's own hash is used, so an identifier and its text hash alike.
            return id.GetHashCode();
        }
        
        // define a static variable for all instances, to save cost.
        private static readonly Lazy<HostIdentifier> localHost = new Lazy<HostIdentifier>(() => new HostIdentifier());
    }
}
