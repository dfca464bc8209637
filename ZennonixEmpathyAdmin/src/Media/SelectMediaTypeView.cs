using System;
using System.Drawing;
using System.Windows.Forms;
using Zennonix.Empathy.Admin.ApplicationLogic.Media;
using Zennonix.Empathy.Services.MediaClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// Asks for the type of a new media item.
	/// </summary>
	public class SelectMediaTypeView : Form, ISelectMediaTypeView
	{
		private readonly ListBox typeList;

		public SelectMediaTypeView()
		{
			Text = "New media item";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(260, 230);

			typeList = new ListBox { Name = "typeList", Location = new Point(12, 12), Size = new Size(236, 170) };
			foreach (MediaItemType type in Enum.GetValues(typeof(MediaItemType)))
			{
				typeList.Items.Add(type);
			}
			typeList.SelectedIndex = 0;
			var okButton = new Button { Name = "okButton", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(86, 192), Size = new Size(76, 28) };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(172, 192), Size = new Size(76, 28) };
			Controls.AddRange(new Control[] { typeList, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		public MediaItemType SelectedType
		{
			get { return (MediaItemType)typeList.SelectedItem; }
		}
	}
}
