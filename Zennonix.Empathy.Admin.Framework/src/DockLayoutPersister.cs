/*
 * Saves and restores a DockPanel's layout in the app settings under the form's name plus "Layout",
 * e.g. "MainFormLayout". Form must be set before Load or Save; FrameworkModule sets it when it
 * creates the persister. On load, each stored content entry is matched to a public property of the
 * form by the last dot-separated part of its persist string.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace Zennonix.Empathy.Admin.Framework
{
	public class DockLayoutPersister : IDockLayoutPersister
	{
		private readonly IAppSettings appSettings;

		/// <summary>
		/// The form for whose controls the dock layout is persisted.
		/// </summary>
		public Form Form { get; set; }

		public DockLayoutPersister(IAppSettings appSettings)
		{
			this.appSettings = appSettings;
		}

		public void Load(DockPanel dockPanel)
		{
			var layout = this.appSettings.Get<DockLayout>(this.Form.Name + "Layout");
			if (layout != null)
			{
				using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(layout.Xml)))
					dockPanel.LoadFromXml(stream, DeserializeDockContent);
			}
		}

		public void Save(DockPanel dockPanel)
		{
			using (var stream = new MemoryStream())
			{
				dockPanel.SaveAsXml(stream, Encoding.UTF8);
				var xml = Encoding.UTF8.GetString(stream.ToArray());

				// Drops anything before the root element, such as a byte order mark or an XML
				// declaration, because DockLayout.WriteXml inserts this text raw into the settings
				// document.
				var startIndex = xml.IndexOf("<DockPanel ", StringComparison.Ordinal);
				this.appSettings.Set(this.Form.Name + "Layout", new DockLayout { Xml = xml.Substring(startIndex) });
			}
		}

		private IDockContent DeserializeDockContent(string persistString)
		{
			// E.g. "Some.Namespace.OutputWindow" yields "OutputWindow"; with no dot the index is
			// -1 and the whole string is used.
			var index = persistString.LastIndexOf('.');
			var name = persistString.Substring(index + 1);
			var propertyInfo = this.Form.GetType().GetProperty(name);
			if (propertyInfo == null)
				return null;
			// A property whose value is not an IDockContent makes this cast throw
			// InvalidCastException.
			return (IDockContent)propertyInfo.GetValue(this.Form, null);
		}
	}
}
