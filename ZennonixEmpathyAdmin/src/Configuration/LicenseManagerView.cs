/*
 * Edits a tenant's licence through an ILicenseManagerPresenter. Six base parameters appear as text
 * boxes, the feature licences are listed with their validity, and a status line reports on the
 * base licence. The presenter must be set before UpdateLicenses or any button is used, since each
 * of them calls it, and setting it passes this view to the presenter through SetView. Base edits
 * stay in the boxes until Save copies the changed values to the presenter and assigns TenantId
 * again. Feature add and remove go to the presenter at once and redraw only the feature list and
 * the status.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// Part of the tenant editor: the tenant's base licence parameters and feature licences, with
	/// their validity as the licence checks find it.
	/// </summary>
	public class LicenseManagerView : UserControl, ILicenseManagerView
	{
		/// <summary>
		/// The order here is the order of rows in the field grid. Each name is both the presenter's
		/// parameter key and the prefix of its box's Name.
		/// </summary>
		private static readonly string[] baseParameters = { "MaxUsers", "MaxSessions", "MaxSurfaceUsers", "MaxSurfaceSessions", "ValidUntil", "Signature" };
		/// <summary>
		/// Filled once in the constructor with one box per base parameter, keyed by parameter name;
		/// UpdateLicenses and OnSave index it with the same names.
		/// </summary>
		private readonly Dictionary<string, TextBox> parameterBoxes = new Dictionary<string, TextBox>();
		private readonly Label statusLabel;
		private readonly ListView featureList;
		private readonly ComboBox featureNameBox;
		private readonly TextBox featureSignatureBox;
		private ILicenseManagerPresenter presenter;

		public LicenseManagerView()
		{
			var fields = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 2, AutoSize = true };
			fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 140));
			fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			// Each pass adds a label and then its box, so with two columns every row reads as
			// name, then box.
			foreach (var name in baseParameters)
			{
				var box = new TextBox { Name = name + "Box", Dock = DockStyle.Fill };
				parameterBoxes[name] = box;
				fields.Controls.Add(new Label { Text = name + ":", AutoSize = true, Anchor = AnchorStyles.Left });
				fields.Controls.Add(box);
			}
			statusLabel = new Label { Name = "licenceStatusLabel", Dock = DockStyle.Top, Height = 22 };
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
			buttons.Controls.Add(MediaViewLayout.Button("saveLicenceButton", "Save", OnSave));
			buttons.Controls.Add(MediaViewLayout.Button("validateLicenceButton", "Validate", (sender, e) => ShowStatus()));
			// Clear goes straight to the presenter and then redraws every field, so base values
			// that were typed but not saved are lost.
			buttons.Controls.Add(MediaViewLayout.Button("clearLicenceButton", "Clear", (sender, e) => { presenter.Clear(); UpdateLicenses(); }));

			featureList = new ListView { Name = "featureList", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
			featureList.Columns.Add("Feature licence", 200);
			featureList.Columns.Add("Validity", 120);
			// The licence types are offered, since a feature is removed by its type.
			featureNameBox = new ComboBox { Name = "featureNameBox", Width = 140, DropDownStyle = ComboBoxStyle.DropDownList };
			foreach (LicenseType type in Enum.GetValues(typeof(LicenseType)))
			{
				if (type != LicenseType.Invalid && type != LicenseType.Base)
					featureNameBox.Items.Add(type.ToString());
			}
			featureSignatureBox = new TextBox { Name = "featureSignatureBox", Width = 240 };
			var featureBar = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
			featureBar.Controls.Add(new Label { Text = "Feature:", AutoSize = true });
			featureBar.Controls.Add(featureNameBox);
			featureBar.Controls.Add(new Label { Text = "Signature:", AutoSize = true });
			featureBar.Controls.Add(featureSignatureBox);
			featureBar.Controls.Add(MediaViewLayout.Button("addFeatureButton", "Add", OnAddFeature));
			featureBar.Controls.Add(MediaViewLayout.Button("removeFeatureButton", "Remove", OnRemoveFeature));

			// WinForms docks the last-added control first, so the fields, added last, sit at the
			// very top, and the list, added first, fills what is left.
			Controls.Add(featureList);
			Controls.Add(featureBar);
			Controls.Add(buttons);
			Controls.Add(statusLabel);
			Controls.Add(fields);
		}

		public ILicenseManagerPresenter Presenter
		{
			get { return presenter; }
			set
			{
				presenter = value;
				presenter.SetView(this);
			}
		}

		/// <summary>
		/// The view's Shown event is routed to the control's Load event, so its handlers run when
		/// the control is first loaded.
		/// </summary>
		event EventHandler IView.Shown
		{
			add { Load += value; }
			remove { Load -= value; }
		}

		/// <summary>
		/// Shows the licences of the presenter's tenant; changes made here are saved with Save.
		/// </summary>
		public void UpdateLicenses()
		{
			foreach (var name in baseParameters)
			{
				// A parameter the presenter returns as null shows as an empty box.
				parameterBoxes[name].Text = presenter.GetBaseParameter(name) ?? "";
			}
			ShowFeatures();
		}

		/// <summary>
		/// Shows the feature licences only, so base fields typed and not yet saved are kept.
		/// </summary>
		private void ShowFeatures()
		{
			featureList.BeginUpdate();
			featureList.Items.Clear();
			foreach (var feature in presenter.GetFeatures())
			{
				// The Tag keeps the feature object. The validity column is the presenter's check
				// of the feature's Value, shown as text.
				featureList.Items.Add(new ListViewItem(new[] { feature.Name, presenter.ValidateFeature(feature.Value).ToString() }) { Tag = feature });
			}
			featureList.EndUpdate();
			// The status is redrawn here because adding or removing a feature reaches this method
			// without passing through UpdateLicenses.
			ShowStatus();
		}

		private void ShowStatus()
		{
			statusLabel.Text = presenter.ValidateLicense() ? "The base licence is valid." : "The base licence is invalid.";
		}

		private void OnSave(object sender, EventArgs e)
		{
			foreach (var name in baseParameters)
			{
				// Null is compared as an empty string, so an untouched empty box never writes an
				// empty string over a missing value, and only parameters whose text differs are
				// set.
				if ((presenter.GetBaseParameter(name) ?? "") != parameterBoxes[name].Text)
				{
					presenter.SetBaseParameter(name, parameterBoxes[name].Text);
				}
			}
			// Setting the tenant again saves the changed licences and reads them back.
			presenter.TenantId = presenter.TenantId;
			UpdateLicenses();
		}

		private void OnAddFeature(object sender, EventArgs e)
		{
			// A DropDownList combo box has empty text until a type is picked, so nothing is added
			// without one; the signature may be empty.
			if (featureNameBox.Text.Length > 0)
			{
				presenter.AddFeature(featureNameBox.Text, featureSignatureBox.Text);
				ShowFeatures();
			}
		}

		private void OnRemoveFeature(object sender, EventArgs e)
		{
			LicenseType type;
			// The list shows each feature's Name, so "$license" is stripped before the text is
			// parsed as a LicenseType. If the text names no type, or no single row is selected,
			// nothing is removed.
			if (featureList.SelectedItems.Count == 1 && Enum.TryParse(featureList.SelectedItems[0].Text.Replace("$license", ""), out type))
			{
				presenter.RemoveLicense(type);
				ShowFeatures();
			}
		}
	}
}
