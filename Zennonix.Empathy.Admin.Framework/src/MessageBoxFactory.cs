/*
 * Builds MessageBox instances whose title, header and information texts come from localized texts,
 * each keyed by a common base plus a suffix and formatted with the caller's arguments. The
 * overloads chain: the icon overload calls the buttons overload, which calls the basic one, and
 * each then sets one more property on the result.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using Ninject.Core;

namespace Zennonix.Empathy.Admin.Framework
{
	public class MessageBoxFactory : IMessageBoxFactory
	{
		private readonly IKernel kernel;
		private readonly IAppSettings appSettings;
		private readonly ILocalizationService localizationService;

		public MessageBoxFactory(IKernel kernel, IAppSettings appSettings, ILocalizationService localizationService)
		{
			this.kernel = kernel;
			this.appSettings = appSettings;
			this.localizationService = localizationService;
		}

		public IMessageBox Create(string localizationKeyBase, params object[] args)
		{
			// E.g. the base "DeleteItem" reads "DeleteItemTitle", "DeleteItemHeader" and
			// "DeleteItemInformation", each formatted with the same args.
			return new MessageBox(this.kernel, this.appSettings)
			{
				Title = Format(this.localizationService.GetText(localizationKeyBase + "Title"), args),
				Header = Format(this.localizationService.GetText(localizationKeyBase + "Header"), args),
				Information = Format(this.localizationService.GetText(localizationKeyBase + "Information"), args),
			};
		}

		private static string Format(string format, object[] args)
		{
			// Null or empty text passes through unformatted. Otherwise, a placeholder beyond the
			// supplied args throws FormatException. Each two-character sequence of a backslash
			// followed by n becomes a real line break, so one stored text can span several lines.
			if (!String.IsNullOrEmpty(format))
				return String.Format(CultureInfo.CurrentUICulture, format, args).Replace("\\n", Environment.NewLine);
			return format;
		}

		public IMessageBox Create(MessageBoxButtons buttons, string localizationKeyBase, params object[] args)
		{
			var messageBox = this.Create(localizationKeyBase, args);
			messageBox.Buttons = buttons;
			return messageBox;
		}

		public IMessageBox Create(MessageBoxIcon icon, MessageBoxButtons buttons, string localizationKeyBase, params object[] args)
		{
			var messageBox = this.Create(buttons, localizationKeyBase, args);
			messageBox.Icon = icon;
			return messageBox;
		}
	}
}
