using System;
using System.Windows.Forms;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The parts the media and configuration documents of this folder share: labelled fields and
	/// a row of buttons.
	/// </summary>
	internal static class MediaViewLayout
	{
		/// <summary>
		/// A table of caption and control pairs, docked at the top.
		/// </summary>
		public static TableLayoutPanel Fields(params object[] captionsAndControls)
		{
			var table = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2, Padding = new Padding(4) };
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
			for (var i = 0; i < captionsAndControls.Length; i += 2)
			{
				var control = (Control)captionsAndControls[i + 1];
				control.Dock = DockStyle.Fill;
				table.Controls.Add(new Label { Text = (string)captionsAndControls[i], AutoSize = true, Anchor = AnchorStyles.Left });
				table.Controls.Add(control);
			}
			return table;
		}

		public static FlowLayoutPanel Buttons(params Control[] buttons)
		{
			var panel = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(4) };
			panel.Controls.AddRange(buttons);
			return panel;
		}

		public static Button Button(string name, string text, Action click)
		{
			var button = new Button { Name = name, Text = text, AutoSize = true };
			button.Click += (sender, e) => click();
			return button;
		}
	}
}
