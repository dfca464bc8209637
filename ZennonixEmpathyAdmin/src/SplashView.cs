/*
 * Shows an about dialog with product, version and client labels at fixed coordinates. The version
 * and client text is written only when the injected settings arrive through the write-only
 * property, so both labels stay blank until then. The single OK button is both the accept and the
 * cancel button, so Enter and Escape both close the dialog with DialogResult.OK.
 */
using System.Drawing;
using System.Windows.Forms;
using Ninject.Core;
using Zennonix.Empathy.Admin.ApplicationLogic;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The about box: product, version and the client id of this installation.
	/// </summary>
	public class SplashView : Form, ISplashView
	{
		private readonly Label versionLabel;
		private readonly Label clientLabel;

		public SplashView()
		{
			Text = "About Empathy Administrator";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(420, 170);

			// Keeps the family of the form's font, at 14 points bold.
			var productLabel = new Label { Text = "Zennonix Empathy Administrator", Font = new Font(Font.FontFamily, 14f, FontStyle.Bold), Location = new Point(16, 16), AutoSize = true };
			versionLabel = new Label { Location = new Point(18, 56), AutoSize = true };
			clientLabel = new Label { Location = new Point(18, 80), AutoSize = true };
			var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(324, 128), Size = new Size(80, 28) };

			Controls.AddRange(new Control[] { productLabel, versionLabel, clientLabel, okButton });
			AcceptButton = okButton;
			CancelButton = okButton;
		}

		[Inject]
		public IAppSettings AppSettings
		{
			set
			{
				versionLabel.Text = "Version " + value.Version;
				clientLabel.Text = "Client " + value.ClientId;
			}
		}
	}
}
