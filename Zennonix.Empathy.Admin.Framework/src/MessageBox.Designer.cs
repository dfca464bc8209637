using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Zennonix.Empathy.Admin.Framework
{
	public partial class MessageBox
	{
		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageBox));
			this.buttonCancel = new System.Windows.Forms.Button();
			this.labelHeader = new System.Windows.Forms.Label();
			this.flowLayoutPanelActions = new System.Windows.Forms.FlowLayoutPanel();
			this.buttonOk = new System.Windows.Forms.Button();
			this.buttonRetry = new System.Windows.Forms.Button();
			this.buttonNo = new System.Windows.Forms.Button();
			this.buttonYes = new System.Windows.Forms.Button();
			this.flowLayoutPanelInformation = new System.Windows.Forms.FlowLayoutPanel();
			this.labelInformation = new System.Windows.Forms.Label();
			this.checkBoxSkip = new System.Windows.Forms.CheckBox();
			this.panelIcon = new System.Windows.Forms.Panel();
			this.pictureBoxIcon = new System.Windows.Forms.PictureBox();
			this.flowLayoutPanelActions.SuspendLayout();
			this.flowLayoutPanelInformation.SuspendLayout();
			this.panelIcon.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxIcon)).BeginInit();
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// labelHeader
			// 
			this.labelHeader.AutoEllipsis = true;
			resources.ApplyResources(this.labelHeader, "labelHeader");
			this.labelHeader.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(38)))), ((int)(((byte)(62)))), ((int)(((byte)(153)))));
			this.labelHeader.Name = "labelHeader";
			this.labelHeader.UseMnemonic = false;
			// 
			// flowLayoutPanelActions
			// 
			this.flowLayoutPanelActions.Controls.Add(this.buttonCancel);
			this.flowLayoutPanelActions.Controls.Add(this.buttonOk);
			this.flowLayoutPanelActions.Controls.Add(this.buttonRetry);
			this.flowLayoutPanelActions.Controls.Add(this.buttonNo);
			this.flowLayoutPanelActions.Controls.Add(this.buttonYes);
			resources.ApplyResources(this.flowLayoutPanelActions, "flowLayoutPanelActions");
			this.flowLayoutPanelActions.Name = "flowLayoutPanelActions";
			// 
			// buttonOk
			// 
			resources.ApplyResources(this.buttonOk, "buttonOk");
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.UseVisualStyleBackColor = true;
			// 
			// buttonRetry
			// 
			this.buttonRetry.DialogResult = System.Windows.Forms.DialogResult.Retry;
			resources.ApplyResources(this.buttonRetry, "buttonRetry");
			this.buttonRetry.Name = "buttonRetry";
			this.buttonRetry.UseVisualStyleBackColor = true;
			// 
			// buttonNo
			// 
			resources.ApplyResources(this.buttonNo, "buttonNo");
			this.buttonNo.DialogResult = System.Windows.Forms.DialogResult.No;
			this.buttonNo.Name = "buttonNo";
			this.buttonNo.UseVisualStyleBackColor = true;
			// 
			// buttonYes
			// 
			resources.ApplyResources(this.buttonYes, "buttonYes");
			this.buttonYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.buttonYes.Name = "buttonYes";
			this.buttonYes.UseVisualStyleBackColor = true;
			// 
			// flowLayoutPanelInformation
			// 
			resources.ApplyResources(this.flowLayoutPanelInformation, "flowLayoutPanelInformation");
			this.flowLayoutPanelInformation.BackColor = System.Drawing.Color.White;
			this.flowLayoutPanelInformation.Controls.Add(this.labelHeader);
			this.flowLayoutPanelInformation.Controls.Add(this.labelInformation);
			this.flowLayoutPanelInformation.ForeColor = System.Drawing.Color.Black;
			this.flowLayoutPanelInformation.MaximumSize = new System.Drawing.Size(1024, 768);
			this.flowLayoutPanelInformation.Name = "flowLayoutPanelInformation";
			// 
			// labelInformation
			// 
			this.labelInformation.AutoEllipsis = true;
			resources.ApplyResources(this.labelInformation, "labelInformation");
			this.labelInformation.Name = "labelInformation";
			this.labelInformation.UseMnemonic = false;
			// 
			// checkBoxSkip
			// 
			resources.ApplyResources(this.checkBoxSkip, "checkBoxSkip");
			this.checkBoxSkip.Name = "checkBoxSkip";
			this.checkBoxSkip.UseVisualStyleBackColor = true;
			// 
			// panelIcon
			// 
			this.panelIcon.BackColor = System.Drawing.Color.White;
			this.panelIcon.Controls.Add(this.pictureBoxIcon);
			resources.ApplyResources(this.panelIcon, "panelIcon");
			this.panelIcon.Name = "panelIcon";
			// 
			// pictureBoxIcon
			// 
			resources.ApplyResources(this.pictureBoxIcon, "pictureBoxIcon");
			this.pictureBoxIcon.Name = "pictureBoxIcon";
			this.pictureBoxIcon.TabStop = false;
			// 
			// MessageBox
			// 
			this.AcceptButton = this.buttonOk;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.checkBoxSkip);
			this.Controls.Add(this.flowLayoutPanelInformation);
			this.Controls.Add(this.panelIcon);
			this.Controls.Add(this.flowLayoutPanelActions);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MessageBox";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.TopMost = true;
			this.flowLayoutPanelActions.ResumeLayout(false);
			this.flowLayoutPanelInformation.ResumeLayout(false);
			this.flowLayoutPanelInformation.PerformLayout();
			this.panelIcon.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxIcon)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label labelHeader;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelActions;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelInformation;
		private System.Windows.Forms.Label labelInformation;
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonNo;
		private System.Windows.Forms.Button buttonYes;
		private System.Windows.Forms.CheckBox checkBoxSkip;
		private System.Windows.Forms.Panel panelIcon;
		private System.Windows.Forms.PictureBox pictureBoxIcon;
		private Button buttonRetry;

		#endregion
	}
}
