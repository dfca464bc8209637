using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.SystemClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// Settings of the user in one XML file: each value is stored XML-serialised under its key, and
	/// the client id made on the first start stays in the file for later starts.
	/// </summary>
	public class AppSettings : IAppSettings
	{
		private static string fileName;

		private readonly object syncRoot = new object();
		/// <summary>
		/// The values in use: Get hands out the stored object itself, so changes made to it are
		/// saved too.
		/// </summary>
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();
		/// <summary>
		/// Values read from the file and not asked for yet, as XML.
		/// </summary>
		private readonly Dictionary<string, string> storedValues = new Dictionary<string, string>();
		private readonly string clientId;

		/// <summary>
		/// The settings file: the "SettingsFile" application setting, else Settings.xml in the
		/// user's application data folder.
		/// </summary>
		public static string FileName
		{
			get
			{
				if (fileName == null)
				{
					fileName = ConfigurationManager.AppSettings["SettingsFile"];
					if (string.IsNullOrEmpty(fileName))
					{
						fileName = Path.Combine(
							Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
							Path.Combine("Zennonix", Path.Combine("Empathy Administrator", "Settings.xml")));
					}
				}
				return fileName;
			}
			set { fileName = value; }
		}

		public AppSettings()
		{
			if (File.Exists(FileName))
			{
				var document = new XmlDocument();
				document.Load(FileName);
				clientId = document.DocumentElement.GetAttribute("ClientId");
				foreach (XmlElement setting in document.DocumentElement.SelectNodes("Setting"))
				{
					storedValues[setting.GetAttribute("Key")] = setting.InnerXml;
				}
			}
			if (string.IsNullOrEmpty(clientId))
			{
				clientId = Guid.NewGuid().ToString();
				Save();
			}
		}

		public string ClientId
		{
			get { return clientId; }
		}

		public string Version
		{
			get { return typeof(AppSettings).Assembly.GetName().Version.ToString(); }
		}

		public string Username
		{
			get { return ConfigurationManager.AppSettings["Username"]; }
		}

		public string Password
		{
			get { return ConfigurationManager.AppSettings["Password"]; }
		}

		public EmpathyCapabilities ServerCapabilities { get; set; }

		/// <summary>
		/// The stored value, or the default of T when the key was never set.
		/// </summary>
		public T Get<T>(string key)
		{
			lock (syncRoot)
			{
				object value;
				if (values.TryGetValue(key, out value))
				{
					return (T)value;
				}
				string xml;
				if (!storedValues.TryGetValue(key, out xml))
				{
					return default(T);
				}
				using (var reader = new StringReader(xml))
				{
					value = new XmlSerializer(typeof(T)).Deserialize(reader);
				}
				storedValues.Remove(key);
				values[key] = value;
				return (T)value;
			}
		}

		public void Set<T>(string key, T value)
		{
			lock (syncRoot)
			{
				storedValues.Remove(key);
				values[key] = value;
			}
		}

		public void Save()
		{
			lock (syncRoot)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FileName)));
				using (var writer = XmlWriter.Create(FileName, new XmlWriterSettings { Indent = true }))
				{
					writer.WriteStartElement("Settings");
					writer.WriteAttributeString("ClientId", clientId);
					foreach (var value in storedValues)
					{
						WriteSetting(writer, value.Key, value.Value);
					}
					foreach (var value in values.Where(v => v.Value != null))
					{
						WriteSetting(writer, value.Key, Serialize(value.Value));
					}
					writer.WriteEndElement();
				}
			}
		}

		private static void WriteSetting(XmlWriter writer, string key, string xml)
		{
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("Key", key);
			writer.WriteRaw(xml);
			writer.WriteEndElement();
		}

		private static string Serialize(object value)
		{
			var xml = new StringBuilder();
			using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				var namespaces = new XmlSerializerNamespaces();
				namespaces.Add("", "");
				new XmlSerializer(value.GetType()).Serialize(writer, value, namespaces);
			}
			return xml.ToString();
		}
	}
}
