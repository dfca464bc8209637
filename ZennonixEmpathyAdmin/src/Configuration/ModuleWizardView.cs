/*
 * A fixed-size dialog that lists the presenter's ModuleBlock presets as check boxes, checked on
 * click. The description, client type and module names of the selected preset appear below the
 * list. Setting the injected presenter gives it this view and fills the list, so it must happen
 * before the dialog is shown, and a second assignment adds the presets again. After the dialog
 * closes, Modules returns the checked blocks.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The module wizard: the presets of the module wizard file to check; Modules are the checked
	/// ones.
	/// </summary>
	public class ModuleWizardView : Form, IModuleWizardView
	{
		private readonly CheckedListBox presetList;
		private readonly Label descriptionLabel;

		public ModuleWizardView()
		{
			Text = "Module wizard";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(360, 320);

			var hint = new Label { Text = "Check the presets whose modules the tenant gets:", Location = new Point(12, 12), AutoSize = true };
			presetList = new CheckedListBox { Name = "presetList", Location = new Point(12, 36), Size = new Size(336, 180), CheckOnClick = true, IntegralHeight = false };
			descriptionLabel = new Label { Location = new Point(12, 222), Size = new Size(336, 50) };
			presetList.SelectedIndexChanged += (sender, e) => ShowDescription();
			// The button's DialogResult closes the dialog with OK, and AcceptButton and
			// CancelButton below map Enter and Escape to the two buttons.
			var okButton = new Button { Name = "okButton", Text = "Assign", DialogResult = DialogResult.OK, Location = new Point(186, 282), Size = new Size(76, 28) };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(272, 282), Size = new Size(76, 28) };
			Controls.AddRange(new Control[] { hint, presetList, descriptionLabel, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		[Inject]
		public IModuleWizardPresenter Presenter
		{
			set
			{
				value.SetView(this);
				presetList.Items.AddRange(value.Modules.Cast<object>().ToArray());
			}
		}

		public IEnumerable<ModuleBlock> Modules
		{
			// A new list copies the checked items as they stand at the time of the call.
			get { return presetList.CheckedItems.Cast<ModuleBlock>().ToList(); }
		}

		private void ShowDescription()
		{
			var block = (ModuleBlock)presetList.SelectedItem;
			// A block with description D, client type C and modules a and b shows "D (C): a, b".
			// Null modules leave the part after the colon empty, and no selection clears the
			// label.
			descriptionLabel.Text = block == null ? "" : string.Format("{0} ({1}): {2}", block.Description, block.ClientType, string.Join(", ", block.Modules ?? new string[0]));
		}
	}
}
