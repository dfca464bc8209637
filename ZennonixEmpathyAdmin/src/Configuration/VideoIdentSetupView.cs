/*
 * Asks which sets of default ID cards to create for a tenant that has none. The caller shows it
 * modally and, after OK, reads CreateOld and CreateNew, which may both be false.
 */
using System.Drawing;
using System.Windows.Forms;
using Ninject.Core;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// Asked when a tenant has no ID cards yet: which sets of default cards to create.
	/// </summary>
	public class VideoIdentSetupView : Form, IVideoIdentSetupView
	{
		private readonly CheckBox createOldBox = new CheckBox { Name = "createOldBox", Text = "Create the default cards of the older set", Location = new Point(16, 44), AutoSize = true };
		/// <summary>
		/// Only the newer set starts checked.
		/// </summary>
		private readonly CheckBox createNewBox = new CheckBox { Name = "createNewBox", Text = "Create the default cards of the newer set", Location = new Point(16, 70), AutoSize = true, Checked = true };

		public VideoIdentSetupView()
		{
			Text = "Video ident set-up";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(400, 140);

			var infoLabel = new Label { Text = "This tenant has no ID cards yet.", Location = new Point(14, 14), AutoSize = true };
			var okButton = new Button { Name = "okButton", Text = "Create", DialogResult = DialogResult.OK, Location = new Point(222, 104) };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(308, 104) };
			Controls.AddRange(new Control[] { infoLabel, createOldBox, createNewBox, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		/// <summary>
		/// The presenter is only told about the view; the view keeps no reference to it.
		/// </summary>
		[Inject]
		public IVideoIdentSetupPresenter Presenter
		{
			set { value.SetView(this); }
		}

		public bool CreateOld
		{
			get { return createOldBox.Checked; }
		}

		public bool CreateNew
		{
			get { return createNewBox.Checked; }
		}
	}
}
