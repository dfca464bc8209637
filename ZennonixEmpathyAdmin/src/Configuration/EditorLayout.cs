using System;
using System.Threading;
using System.Windows.Forms;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// Small builders shared by the content documents: tool buttons, a two-column editor of
	/// labelled controls and the hop to the UI thread for calls presenters make from other threads.
	/// </summary>
	internal static class EditorLayout
	{
		public static ToolStripButton Button(string text, string name, EventHandler click)
		{
			var button = new ToolStripButton(text) { Name = name };
			button.Click += click;
			return button;
		}

		/// <summary>
		/// Pairs of caption and control, one row each, filling the rest of the document.
		/// </summary>
		public static TableLayoutPanel Editor(params object[] captionsAndControls)
		{
			var panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true, Padding = new Padding(6) };
			panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
			for (int i = 0; i < captionsAndControls.Length; i += 2)
			{
				var control = (Control)captionsAndControls[i + 1];
				control.Dock = DockStyle.Fill;
				panel.Controls.Add(new Label { Text = (string)captionsAndControls[i], AutoSize = true, Anchor = AnchorStyles.Left | AnchorStyles.Top, Padding = new Padding(0, 4, 0, 0) });
				panel.Controls.Add(control);
			}
			return panel;
		}

		/// <summary>
		/// True when the call was passed on to the UI thread of the view (or the view is gone), so
		/// the caller returns at once.
		/// </summary>
		public static bool Marshal(Control view, Action call)
		{
			if (view.IsDisposed)
			{
				return true;
			}
			if (view.InvokeRequired)
			{
				view.BeginInvoke(call);
				return true;
			}
			return false;
		}

		/// <summary>
		/// True when the call came from another thread than the view's own: it is passed on to the
		/// view's thread, or left out while the view has no window yet (it fills itself when
		/// shown) or is gone. The caller then returns at once.
		/// </summary>
		public static bool Marshal(Control view, Thread viewThread, Action call)
		{
			if (Thread.CurrentThread == viewThread)
			{
				return view.IsDisposed;
			}
			if (view.IsHandleCreated && !view.IsDisposed)
			{
				view.BeginInvoke(call);
			}
			return true;
		}
	}
}
