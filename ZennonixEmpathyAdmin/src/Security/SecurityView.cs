/*
 * Edits four tenant parameters through the presenter: three whole numbers in range-limited spin
 * boxes and a free-text list of allowed addresses. The constructor builds a two-column table of
 * caption and control rows. Once the presenter connects, UpdateSettings reads each parameter,
 * parsing and clamping the numbers, and fills the controls. Save checks the address list first,
 * then writes all four parameters and reads them back so the screen shows what is stored. The
 * button beside the expiry box passes the shown day count to the presenter after a confirmation,
 * separately from Save.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using Ninject.Core;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The security settings of the selected tenant: password length and expiry, failed logins
	/// before an account is locked and the addresses logins are allowed from.
	/// </summary>
	public class SecurityView : PresentedDockContent<ISecurityPresenter>, ISecurityView
	{
		private readonly NumericUpDown passwordLengthBox;
		private readonly NumericUpDown expiryBox;
		private readonly NumericUpDown failedLoginsBox;
		private readonly TextBox ipListBox;
		private readonly TableLayoutPanel form;

		[Inject]
		public IUserInteraction UserInteraction { get; set; }

		public SecurityView()
		{
			Text = "Security settings";
			DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.Document;

			// Each Maximum also bounds the values Number clamps into. Minimum stays at the
			// NumericUpDown default of 0, so a stored length of 200 shows as 128 and a negative
			// one as 0.
			passwordLengthBox = new NumericUpDown { Name = "passwordLengthBox", Maximum = 128 };
			expiryBox = new NumericUpDown { Name = "expiryBox", Maximum = 3650 };
			failedLoginsBox = new NumericUpDown { Name = "failedLoginsBox", Maximum = 100 };
			ipListBox = new TextBox { Name = "ipListBox", Multiline = true, ScrollBars = ScrollBars.Vertical, Width = 260, Height = 120 };
			var expiryPanel = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = Padding.Empty };
			expiryPanel.Controls.Add(expiryBox);
			expiryPanel.Controls.Add(MediaViewLayout.Button("applyExpiryButton", "Set for all users", OnApplyExpiry));

			// With two columns, each AddRow pair of caption label and control fills exactly one
			// row.
			form = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true, Padding = new Padding(6) };
			AddRow("Minimum password length (0 = default):", passwordLengthBox);
			AddRow("Passwords expire after days (0 = never):", expiryPanel);
			AddRow("Failed logins before locking (0 = no limit):", failedLoginsBox);
			AddRow("Allowed IP addresses (empty = all):", ipListBox);
			AddRow("", new Label { Text = "Addresses or ranges such as 10.0.0.0/8, separated by commas or lines.", AutoSize = true });
			AddRow("", MediaViewLayout.Button("saveButton", "Save", OnSave));
			Controls.Add(form);
		}

		/// <summary>
		/// Shows the settings the tenant holds; a setting it lacks shows its default.
		/// </summary>
		public void UpdateSettings()
		{
			passwordLengthBox.Value = Number(UserEditorPresenter.PasswordLengthParameter, passwordLengthBox);
			expiryBox.Value = Number(UserEditorPresenter.PasswordExpirationParameter, expiryBox);
			failedLoginsBox.Value = Number(SecurityPresenter.MaxFailedLoginsParameter, failedLoginsBox);
			// A missing list shows as an empty box, which the caption reads as all addresses
			// allowed.
			ipListBox.Text = Presenter.GetParameter(SecurityPresenter.AllowedIpListParameter) ?? "";
		}

		protected override void OnPresenterConnected(ISecurityPresenter connectedPresenter)
		{
			base.OnPresenterConnected(connectedPresenter);
			// Filling needs the presenter, so the controls keep their zero values until it
			// connects.
			UpdateSettings();
		}

		private decimal Number(string parameterName, NumericUpDown box)
		{
			// Parses with NumberStyles.Integer in the invariant culture. "12" reads as 12, but
			// "12.5", "abc" or a missing parameter give 0, the value that means no setting. A
			// parsed value is clamped into the box's range, so 5000 expiry days shows as 3650.
			decimal value;
			return decimal.TryParse(Presenter.GetParameter(parameterName), NumberStyles.Integer, CultureInfo.InvariantCulture, out value)
				? Math.Max(box.Minimum, Math.Min(box.Maximum, value))
				: 0;
		}

		/// <summary>
		/// Nothing is saved while the IP list is invalid; a zero removes its setting.
		/// </summary>
		private void OnSave(object sender, EventArgs e)
		{
			// The check comes before any write, so an invalid list leaves every parameter
			// unchanged, including the numbers.
			if (!Presenter.ValidateIpList(ipListBox.Text))
			{
				UserInteraction.Notify("InvalidIpList", ipListBox.Text);
				return;
			}
			Presenter.SetParameter(UserEditorPresenter.PasswordLengthParameter, ValueText(passwordLengthBox));
			Presenter.SetParameter(UserEditorPresenter.PasswordExpirationParameter, ValueText(expiryBox));
			Presenter.SetParameter(SecurityPresenter.MaxFailedLoginsParameter, ValueText(failedLoginsBox));
			// The list is stored trimmed, so a box holding only blank lines is stored as an empty
			// string rather than null.
			Presenter.SetParameter(SecurityPresenter.AllowedIpListParameter, ipListBox.Text.Trim());
			// Rereading shows the values as they came back from the presenter.
			UpdateSettings();
		}

		private void OnApplyExpiry(object sender, EventArgs e)
		{
			// Uses the box as it stands on screen, whether or not it was saved. The box shows no
			// decimals, so the cast loses nothing.
			var days = (int)expiryBox.Value;
			if (UserInteraction.Confirm("UpdatePasswordExpiration", days))
			{
				Presenter.UpdateUserPasswordExpirationDate(days);
			}
		}

		private static string ValueText(NumericUpDown box)
		{
			// Invariant digits match the invariant parse in Number, so 90 is stored as "90" and
			// read back as 90.
			return box.Value == 0 ? null : ((int)box.Value).ToString(CultureInfo.InvariantCulture);
		}

		private void AddRow(string caption, Control control)
		{
			form.Controls.Add(new Label { Text = caption, AutoSize = true, Margin = new Padding(3, 7, 3, 0) });
			form.Controls.Add(control);
		}
	}
}
