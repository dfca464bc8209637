using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// Runs the program around its main form; the program ends when the main form closes.
	/// </summary>
	public class AdminApplicationContext : ApplicationContext, IApplicationContext
	{
		/// <summary>
		/// Set once the main form is gone, so a thread held by UnhandledLoop may end.
		/// </summary>
		private readonly ManualResetEvent ended = new ManualResetEvent(false);

		public bool RestartRequested { get; set; }

		/// <summary>
		/// Runs the action on the thread of the main form, or at once where there is no form
		/// handle to marshal through.
		/// </summary>
		public void Invoke(Action action)
		{
			var form = MainForm;
			if (form != null && form.IsHandleCreated && !form.IsDisposed && form.InvokeRequired)
			{
				form.Invoke(action);
			}
			else
			{
				action();
			}
		}

		public void Shutdown()
		{
			Invoke(ExitThread);
		}

		/// <summary>
		/// Keeps a thread with an unhandled exception alive while the program runs on, since the
		/// process ends when that thread returns; the UI thread itself returns at once.
		/// </summary>
		public void UnhandledLoop()
		{
			var form = MainForm;
			if (form != null && form.IsHandleCreated && form.InvokeRequired)
			{
				ended.WaitOne();
			}
		}

		public Button CreateCommandButton(string text, string information)
		{
			return new Button
			{
				Text = string.IsNullOrEmpty(information) ? text : text + Environment.NewLine + information,
				TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
				Height = 40,
			};
		}

		public void CopyToClipboard(string text)
		{
			Invoke(() => Clipboard.SetText(text));
		}

		public string PasteFromClipboard()
		{
			string text = null;
			Invoke(() => text = Clipboard.GetText());
			return text;
		}

		public void SendKeys(string keys)
		{
			Invoke(() => System.Windows.Forms.SendKeys.SendWait(keys));
		}

		public void CloseMainForm()
		{
			Invoke(() =>
			{
				if (MainForm != null && !MainForm.IsDisposed)
				{
					MainForm.Close();
				}
			});
		}

		public void StartProcess(string fileName)
		{
			Process.Start(fileName);
		}

		protected override void ExitThreadCore()
		{
			ended.Set();
			base.ExitThreadCore();
		}
	}
}
