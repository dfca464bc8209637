/*
 * A custom dialog that shows title, header and information text, only the chosen buttons and icon,
 * and any extra controls added beneath the text. With EnableSkip, the user can tick a box to
 * remember the answer. The result is stored in the app settings under the calling method's type
 * and name. Later EnableSkip calls from that method return a SkippedMessageBox built with the
 * stored result instead of this form. ShowDialog parents the dialog to the application's main form
 * when there is one, and marshals to that form's thread when needed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Ninject.Core;
using SoldeNex.Net.Core;

namespace Zennonix.Empathy.Admin.Framework
{
	public partial class MessageBox : Form, IMessageBox
	{
		/// <summary>
		/// MessageBoxIcon has aliases (Information = Asterisk, Warning = Exclamation, Error = Hand
		/// = Stop), so these five keys cover every member; e.g. Error looks up the Hand entry and
		/// shows the system error icon.
		/// </summary>
		private static readonly IDictionary<MessageBoxIcon, Icon> iconMapping = new Dictionary<MessageBoxIcon, Icon>
		{
			{ MessageBoxIcon.None, null },
			{ MessageBoxIcon.Asterisk, SystemIcons.Information },
			{ MessageBoxIcon.Question, SystemIcons.Question },
			{ MessageBoxIcon.Exclamation, SystemIcons.Warning }, // = MessageBoxIcon.Warning
			{ MessageBoxIcon.Hand, SystemIcons.Error }, // = MessageBoxIcon.Stop = MessageBoxIcon.Error
		};

		private readonly IKernel kernel;
		private readonly IAppSettings appSettings;
		private string skipMessageKey;
		private MessageBoxButtons buttons;
		private MessageBoxIcon icon;

		/// <summary>
		/// The list is read from the settings on every access; when it is missing, an empty list is
		/// put into the settings so that later writes to it land there.
		/// </summary>
		private KeyValueList SkippedMessages
		{
			get
			{
				var skippedMessages = this.appSettings.Get<KeyValueList>("SkippedMessages");
				if (skippedMessages == null)
				{
					skippedMessages = new KeyValueList();
					this.appSettings.Set("SkippedMessages", skippedMessages);
				}
				return skippedMessages;
			}
		}

		public string Title
		{
			get { return Text; }
			set { Text = value; }
		}

		public string Header
		{
			get { return this.labelHeader.Text; }
			set { this.labelHeader.Text = value; }
		}

		public string Information
		{
			get { return this.labelInformation.Text; }
			set { this.labelInformation.Text = value; }
		}

		public MessageBoxButtons Buttons
		{
			get { return buttons; }
			set
			{
				// There is no Abort or Ignore button, so AbortRetryIgnore is refused with
				// NotSupportedException.
				if (value == MessageBoxButtons.AbortRetryIgnore)
					throw new NotSupportedException();
				// E.g. YesNoCancel shows Yes, No and Cancel; RetryCancel shows Retry and Cancel;
				// OK shows only OK.
				this.buttonYes.Visible = (value == MessageBoxButtons.YesNo || value == MessageBoxButtons.YesNoCancel);
				this.buttonNo.Visible = (value == MessageBoxButtons.YesNo || value == MessageBoxButtons.YesNoCancel);
				this.buttonOk.Visible = (value == MessageBoxButtons.OK || value == MessageBoxButtons.OKCancel);
				this.buttonCancel.Visible = (value == MessageBoxButtons.OKCancel || value == MessageBoxButtons.YesNoCancel || value == MessageBoxButtons.RetryCancel);
				this.buttonRetry.Visible = (value == MessageBoxButtons.RetryCancel);
				buttons = value;
			}
		}

		public MessageBoxIcon Icon
		{
			get { return icon; }
			set
			{
				// An unknown value throws KeyNotFoundException from the lookup; None maps to null,
				// which hides the icon panel.
				var icon = iconMapping[value];
				this.panelIcon.Visible = icon != null;
				this.pictureBoxIcon.Image = icon == null ? null : icon.ToBitmap();
				this.icon = value;
			}
		}

		public MessageBox(IKernel kernel, IAppSettings appSettings)
		{
			this.kernel = kernel;
			this.appSettings = appSettings;
			InitializeComponent();
			ApplyLayout();
		}

		public IMessageBox AddContent(Control control)
		{
			this.flowLayoutPanelInformation.Controls.Add(control);
			return this;
		}

		public IMessageBox EnableSkip()
		{
			// Frame 1 is the method that called EnableSkip, so every message enabled from the same
			// method shares one remembered answer; e.g. a call from Confirm on UserInteraction
			// gives the key "UserInteraction.Confirm".
			var method = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod();
			this.skipMessageKey = method.ReflectedType.Name + "." + method.Name;
			// A missing key yields 0, which is DialogResult.None and means nothing was remembered.
			var savedResult = (DialogResult)SkippedMessages.GetValue(this.skipMessageKey, 0);
			if (savedResult != DialogResult.None)
				return new SkippedMessageBox(savedResult);
			this.checkBoxSkip.Visible = true;
			return this;
		}

		public IMessageBox HideButtons()
		{
			this.flowLayoutPanelActions.Visible = false;
			return this;
		}

		protected override void OnClosed(EventArgs e)
		{
			// The checkbox becomes visible only through EnableSkip, which also sets
			// skipMessageKey; the result is stored as its integer value (Yes as 6, for example)
			// and the settings are saved at once.
			if (this.checkBoxSkip.Checked)
			{
				this.SkippedMessages[this.skipMessageKey] = (int)this.DialogResult;
				this.appSettings.Save();
			}
			base.OnClosed(e);
		}

		DialogResult IMessageBox.ShowDialog()
		{
			// Without a main form, the dialog is shown with no owner.
			var applicationContext = kernel.Get<IApplicationContext>();
			if (applicationContext != null && applicationContext.MainForm != null)
			{
				var form = applicationContext.MainForm;
				// For calls from another thread, Invoke runs Form.ShowDialog(owner) on the main
				// form's thread and returns its boxed result.
				if (form.InvokeRequired)
					return (DialogResult)form.Invoke(new Func<IWin32Window, DialogResult>(this.ShowDialog), form);
				return this.ShowDialog(form);
			}
			// Inside the class, this.ShowDialog names Form.ShowDialog rather than this explicit
			// implementation, so the call does not recurse.
			return this.ShowDialog();
		}

		DialogResult IMessageBox.DialogResult
		{
			get { return DialogResult; }
			set { DialogResult = value; }
		}

		bool IMessageBox.TopMost
		{
			get { return TopMost; }
			set { TopMost = value; }
		}
	}
}
