/*
 * Offers the application's standard dialogs. Confirmations, retry offers, notices, and error and
 * log reports are built through the message box factory. Save and open file dialogs take their
 * texts from localization keys. Methods that ask a question record the raw dialog result in
 * LastResult, so a caller can tell No from Cancel after Confirm returns false. Notify, Deliver and
 * ShowLogInfo leave LastResult unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using Zennonix.Empathy.Services;

namespace Zennonix.Empathy.Admin.Framework
{
	public class UserInteraction : IUserInteraction, IUserInteractionService
	{
		private readonly IMessageBoxFactory messageBoxFactory;
		private readonly ILocalizationService localizationService;
		private readonly ISaveFileDialog saveFileDialog;
		private readonly ILoadFileDialog loadFileDialog;

		public DialogResult LastResult { get; private set; }

		public UserInteraction(IMessageBoxFactory messageBoxFactory, ILocalizationService localizationService, ISaveFileDialog saveFileDialog, ILoadFileDialog loadFileDialog)
		{
			this.messageBoxFactory = messageBoxFactory;
			this.localizationService = localizationService;
			this.saveFileDialog = saveFileDialog;
			this.loadFileDialog = loadFileDialog;
		}

		public bool Confirm(string localizationKeyBase, params object[] args)
		{
			// Yes gives true; No and Cancel both give false and differ only in LastResult.
			var messageBox = messageBoxFactory.Create(MessageBoxIcon.Question, MessageBoxButtons.YesNoCancel, localizationKeyBase, args);
			LastResult = messageBox.ShowDialog();
			return LastResult == DialogResult.Yes;
		}

		public bool OfferRetry(string localizationKeyBase, params object[] args)
		{
			// Only Retry gives true; Cancel gives false.
			var messageBox = messageBoxFactory.Create(MessageBoxIcon.Information, MessageBoxButtons.RetryCancel, localizationKeyBase, args);
			LastResult = messageBox.ShowDialog();
			return LastResult == DialogResult.Retry;
		}

		public void Notify(string localizationKeyBase, params object[] args)
		{
			var messageBox = messageBoxFactory.Create(MessageBoxIcon.Information, MessageBoxButtons.OK, localizationKeyBase, args);
			messageBox.ShowDialog();
		}

		public void Deliver(string localizationKeyBase, object message, params object[] args)
		{
			var messageBox = messageBoxFactory.Create(MessageBoxIcon.Error, MessageBoxButtons.OK, localizationKeyBase, args);
			// The optional message goes into a read-only, vertically scrolling text box placed
			// under the header and information texts.
			if (message != null)
			{
				var textBox = new TextBox
				{
					Text = message.ToString(),
					Multiline = true,
					ReadOnly = true,
					ScrollBars = ScrollBars.Vertical,
					Width = 640,
					Height = 160,
					Margin = new Padding(12, 5, 8, 10),
				};
				messageBox.AddContent(textBox);
			}
			messageBox.ShowDialog();
		}

		public void Deliver(Exception exception)
		{
			// The exception's ToString, with its stack trace, fills the text box, while its
			// Message becomes argument {0} for the GenericError texts.
			this.Deliver("GenericError", exception, exception.Message);
		}

		public string Save(string localizationKeyBase, params object[] args)
		{
			// Missing texts become empty strings before formatting. These texts are formatted with
			// the invariant culture, unlike the message box texts, which use the current UI
			// culture.
			var title = String.Format(CultureInfo.InvariantCulture, localizationService.GetText(localizationKeyBase + "Title") ?? "", args);
			var filter = String.Format(CultureInfo.InvariantCulture, localizationService.GetText(localizationKeyBase + "Filter") ?? "", args);
			var extension = String.Format(CultureInfo.InvariantCulture, localizationService.GetText(localizationKeyBase + "Extension") ?? "", args);
			// The Name text is set as the initial FileName before the dialog is shown.
			saveFileDialog.FileName = String.Format(CultureInfo.InvariantCulture, localizationService.GetText(localizationKeyBase + "Name") ?? "", args);
			LastResult = saveFileDialog.ShowDialog(title, filter, extension);
			// Any result other than OK returns null; otherwise the method returns the file name
			// taken from the dialog.
			if (LastResult != DialogResult.OK)
				return null;
			return saveFileDialog.FileName;
		}

		public string Load(string localizationKeyBase, params object[] args)
		{
			var title = String.Format(CultureInfo.InvariantCulture, localizationService.GetText(localizationKeyBase + "Title") ?? "", args);
			var filter = String.Format(CultureInfo.InvariantCulture, localizationService.GetText(localizationKeyBase + "Filter") ?? "", args);
			var extension = String.Format(CultureInfo.InvariantCulture, localizationService.GetText(localizationKeyBase + "Extension") ?? "", args);
			// Unlike Save, no file name is preset; any result other than OK returns null.
			LastResult = loadFileDialog.ShowDialog(title, filter, extension);
			if (LastResult != DialogResult.OK)
				return null;
			return loadFileDialog.FileName;
		}

		/// <summary>
		/// Works like Deliver but uses the information icon and a taller text box (460 rather than
		/// 160 pixels) for longer log text.
		/// </summary>
		public void ShowLogInfo(string localizationKeyBase, object message, params object[] args)
		{
			var messageBox = messageBoxFactory.Create(MessageBoxIcon.Information, MessageBoxButtons.OK, localizationKeyBase, args);
			if (message != null)
			{
				var textBox = new TextBox
				{
					Text = message.ToString(),
					Multiline = true,
					ReadOnly = true,
					ScrollBars = ScrollBars.Vertical,
					Width = 640,
					Height = 460,
					Margin = new Padding(12, 5, 8, 10),
				};
				messageBox.AddContent(textBox);
			}
			messageBox.ShowDialog();
		}
	}
}
