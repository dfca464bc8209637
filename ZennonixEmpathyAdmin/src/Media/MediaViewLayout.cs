using System;
using System.Windows.Forms;
using Zennonix.Empathy.Admin.ApplicationLogic.Media;
using Zennonix.Empathy.Admin.Data.Media;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The parts the media, theme and TV background documents share: labelled fields, a row of
	/// buttons and the content of an item; the buttons serve the other documents too.
	/// </summary>
	internal static class MediaViewLayout
	{
		/// <summary>
		/// A table of caption and control pairs, docked at the top.
		/// </summary>
		public static TableLayoutPanel Fields(params object[] captionsAndControls)
		{
			var table = EditorLayout.Editor(captionsAndControls);
			table.Dock = DockStyle.Top;
			table.AutoSize = true;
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

		public static Button Button(string name, string text, EventHandler click)
		{
			var button = new Button { Name = name, Text = text, AutoSize = true };
			button.Click += click;
			return button;
		}

		/// <summary>
		/// Gives the control shown back to the creator and shows the one created for the item
		/// instead; returns it (null for no item or a type without a control).
		/// </summary>
		public static Control ShowContent(IMediaControlCreator creator, Panel panel, Control shown, IMediaItem item)
		{
			if (shown != null)
			{
				panel.Controls.Remove(shown);
				creator.Release(shown);
			}
			var control = item != null ? creator.Create(item) : null;
			if (control != null)
			{
				control.Dock = DockStyle.Fill;
				panel.Controls.Add(control);
			}
			return control;
		}
	}
}
