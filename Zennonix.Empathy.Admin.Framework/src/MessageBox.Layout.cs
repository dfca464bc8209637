using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zennonix.Empathy.Admin.Framework
{
	public partial class MessageBox
	{
		/// <summary>
		/// MessageBox.resx holds the texts only, so the layout is applied here after
		/// InitializeComponent.
		/// </summary>
		private void ApplyLayout()
		{
			this.SuspendLayout();
			foreach (var button in new[] { this.buttonCancel, this.buttonOk, this.buttonRetry, this.buttonNo, this.buttonYes })
			{
				button.Size = new Size(88, 26);
			}
			this.flowLayoutPanelActions.Dock = DockStyle.Bottom;
			this.flowLayoutPanelActions.FlowDirection = FlowDirection.RightToLeft;
			this.flowLayoutPanelActions.AutoSize = true;
			this.flowLayoutPanelActions.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.flowLayoutPanelActions.Padding = new Padding(8);

			this.panelIcon.Dock = DockStyle.Left;
			this.panelIcon.Width = 56;
			this.pictureBoxIcon.Location = new Point(14, 16);
			this.pictureBoxIcon.Size = new Size(32, 32);

			this.flowLayoutPanelInformation.Dock = DockStyle.Fill;
			this.flowLayoutPanelInformation.FlowDirection = FlowDirection.TopDown;
			this.flowLayoutPanelInformation.WrapContents = false;
			this.flowLayoutPanelInformation.AutoSize = true;
			this.flowLayoutPanelInformation.Padding = new Padding(4, 14, 12, 8);
			this.labelHeader.AutoSize = true;
			this.labelHeader.MaximumSize = new Size(640, 0);
			this.labelHeader.Font = new Font(this.Font.FontFamily, 11.0f);
			this.labelHeader.Margin = new Padding(3, 0, 3, 10);
			this.labelInformation.AutoSize = true;
			this.labelInformation.MaximumSize = new Size(640, 0);

			this.checkBoxSkip.AutoSize = true;
			this.checkBoxSkip.Visible = false;
			this.checkBoxSkip.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

			this.ClientSize = new Size(460, 170);
			this.checkBoxSkip.Location = new Point(12, this.ClientSize.Height - 32);
			this.StartPosition = FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Mono lays out an AutoSize form only when its size changes, which leaves a short box
		/// unlaid; so the box grows to fit its texts and content here, before it is shown.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			var preferred = this.GetPreferredSize(Size.Empty);
			this.Size = new Size(Math.Max(this.Width, preferred.Width), Math.Max(this.Height, preferred.Height));
			base.OnLoad(e);
		}
	}
}
