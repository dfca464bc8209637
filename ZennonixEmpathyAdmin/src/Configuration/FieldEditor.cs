using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// A label and a box per named property of the edited object (a check box for a bool); typing
	/// writes the value straight into the object. The box of property P is named "PBox".
	/// </summary>
	public class FieldEditor : TableLayoutPanel
	{
		private readonly Type type;
		private readonly string[] properties;
		private object edited;
		private bool loading;

		public FieldEditor(Type type, params string[] properties)
		{
			this.type = type;
			this.properties = properties;
			ColumnCount = 2;
			AutoScroll = true;
			ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 190));
			ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			foreach (var name in properties)
			{
				var property = Property(name);
				Control box = property.PropertyType == typeof(bool) ? (Control)new CheckBox() : new TextBox { Width = 300 };
				box.Name = name + "Box";
				box.Enabled = false;
				EventHandler changed = (sender, e) => Write(property, box);
				if (box is CheckBox)
					((CheckBox)box).CheckedChanged += changed;
				else
					box.TextChanged += changed;
				Controls.Add(new Label { Text = name, AutoSize = true, Anchor = AnchorStyles.Left });
				Controls.Add(box);
				RowStyles.Add(new RowStyle(SizeType.AutoSize));
			}
			// The last row takes the rest of the height.
			RowStyles.Add(new RowStyle(SizeType.Percent, 100));
			RowCount = properties.Length + 1;
		}

		/// <summary>
		/// The object shown and edited; null empties and disables the boxes.
		/// </summary>
		public object Edited
		{
			get { return edited; }
			set
			{
				edited = value;
				loading = true;
				foreach (var name in properties)
				{
					var box = Controls[name + "Box"];
					var current = value != null ? Property(name).GetValue(value, null) : null;
					if (box is CheckBox)
						((CheckBox)box).Checked = current is bool && (bool)current;
					else
						box.Text = Convert.ToString(current, CultureInfo.InvariantCulture);
					box.Enabled = value != null;
				}
				loading = false;
			}
		}

		private PropertyInfo Property(string name)
		{
			return type.GetProperty(name);
		}

		private void Write(PropertyInfo property, Control box)
		{
			if (loading || edited == null)
				return;
			if (box is CheckBox)
			{
				property.SetValue(edited, ((CheckBox)box).Checked, null);
				return;
			}
			int number;
			if (property.PropertyType == typeof(int))
			{
				// A number is taken once it reads as one.
				if (int.TryParse(box.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
					property.SetValue(edited, number, null);
				return;
			}
			property.SetValue(edited, box.Text, null);
		}
	}
}
