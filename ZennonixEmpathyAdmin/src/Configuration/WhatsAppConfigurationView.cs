/*
 * Shows and edits a tenant's WhatsApp numbers and Facebook pages on two tabs, each built by a
 * MessengerPage that reaches the presenter only through delegates. A page reloads its items with
 * its filter text, selects the presenter's current item again by id, and fills a name box and a
 * group drop-down keyed by group hash. The New, list selection, Save and Delete actions call
 * Create, Select, Write, Save and Delete, then redraw the page. Only the numbers tab shows the
 * tenant-wide WhatsApp type, which is stored as a tenant parameter before each save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The WhatsApp numbers and Facebook pages of the selected tenant, one tab each: a filterable
	/// list and the editor of the current entry with the group its messages go to.
	/// </summary>
	public class WhatsAppConfigurationView : PresentedDockContent<IWhatsAppConfigurationPresenter>, IWhatsAppConfigurationView
	{
		/// <summary>
		/// Holds the thread that built the view; UpdateAll passes it to EditorLayout.Marshal.
		/// </summary>
		private readonly System.Threading.Thread viewThread = System.Threading.Thread.CurrentThread;
		private readonly MessengerPage<WhatsAppNumber> numbers;
		private readonly MessengerPage<FacebookPage> pages;
		private readonly TextBox typeBox;

		public WhatsAppConfigurationView()
		{
			Text = "WhatsApp and Facebook";

			typeBox = new TextBox { Name = "whatsAppTypeBox" };
			// The type box is handed in so that this page adds a "Type" row to its editor.
			// StoreType runs as SaveFirst before each number is saved.
			numbers = new MessengerPage<WhatsAppNumber>("WhatsApp numbers", "whatsApp", typeBox)
			{
				SaveFirst = StoreType,
				Reload = filter => { Presenter.ReloadWhatsAppNumbers(filter); return Presenter.WhatsAppNumbers; },
				Create = () => Presenter.CreateWhatsAppNumber(),
				Select = item => Presenter.CurrentWhatsAppNumber = item,
				Current = () => Presenter.CurrentWhatsAppNumber,
				Save = () => Presenter.SaveWhatsAppNumber(),
				Delete = () => Presenter.DeleteWhatsAppNumber(),
				Groups = () => Presenter.Groups,
				Id = item => item.Id,
				Name = item => item.Name,
				Group = item => item.AssignedGroup,
				Write = (item, name, group) => { item.Name = name; item.AssignedGroup = group; },
			};
			// After each successful reload of numbers, the type box takes the presenter's value
			// again, replacing any unsaved edit.
			numbers.Reloaded += () => typeBox.Text = Presenter.WhatsAppType;
			// With a null type box this page builds the editor without the type row and has no
			// SaveFirst step.
			pages = new MessengerPage<FacebookPage>("Facebook pages", "facebook", null)
			{
				Reload = filter => { Presenter.ReloadFacebookPages(filter); return Presenter.FacebookPages; },
				Create = () => Presenter.CreateFacebookPage(),
				Select = item => Presenter.CurrentFacebookPage = item,
				Current = () => Presenter.CurrentFacebookPage,
				Save = () => Presenter.SaveFacebookPage(),
				Delete = () => Presenter.DeleteFacebookPage(),
				Groups = () => Presenter.Groups,
				Id = item => item.Id,
				Name = item => item.Name,
				Group = item => item.AssignedGroup,
				Write = (item, name, group) => { item.Name = name; item.AssignedGroup = group; },
			};

			var tabs = new TabControl { Dock = DockStyle.Fill };
			tabs.TabPages.Add(numbers.Page);
			tabs.TabPages.Add(pages.Page);
			Controls.Add(tabs);
		}

		/// <summary>
		/// Reloads both lists (after a tenant change also from a background thread).
		/// </summary>
		public void UpdateAll()
		{
			// When Marshal returns true, the call is left to it and nothing is redrawn here.
			if (EditorLayout.Marshal(this, viewThread, UpdateAll))
			{
				return;
			}
			numbers.ShowList();
			pages.ShowList();
		}

		protected override void OnPresenterConnected(IWhatsAppConfigurationPresenter connectedPresenter)
		{
			base.OnPresenterConnected(connectedPresenter);
			UpdateAll();
		}

		/// <summary>
		/// The WhatsApp type applies to all numbers of the tenant: a tenant parameter, stored when
		/// it was changed (tenant 0 is the tenant selected on the server).
		/// </summary>
		private void StoreType()
		{
			// An unchanged type makes no call to the configuration service.
			if (typeBox.Text == Presenter.WhatsAppType)
			{
				return;
			}
			// The presenter's copy is set first, so the next Reloaded puts the new value in the
			// box.
			Presenter.WhatsAppType = typeBox.Text;
			// The existing WhatsAppType parameter of tenant 0 is updated; if none exists, a new
			// one with that name is created and saved.
			var parameter = Presenter.ConfigurationService.GetTenantParameters(0).FirstOrDefault(p => p.Name == "WhatsAppType")
				?? new TenantParameter { Name = "WhatsAppType" };
			parameter.Value = typeBox.Text;
			Presenter.ConfigurationService.SaveTenantParameter(parameter);
		}

		/// <summary>
		/// One tab: WhatsApp numbers and Facebook pages share their shape (a name and the hash of
		/// the assigned group), so the controls are the same, named with the tab's prefix.
		/// </summary>
		private class MessengerPage<T> where T : class
		{
			/// <summary>
			/// Every delegate except SaveFirst is called without a null check, so each one must be
			/// set before the page is used.
			/// </summary>
			public Func<string, IEnumerable<T>> Reload;
			public Action SaveFirst;
			public Func<T> Create;
			public Action<T> Select;
			public Func<T> Current;
			public Action Save;
			public Action Delete;
			public Func<IEnumerable<IGroup>> Groups;
			public Func<T, int> Id;
			public Func<T, string> Name;
			public Func<T, string> Group;
			public Action<T, string, string> Write;
			public event Action Reloaded;

			public readonly TabPage Page;
			private readonly ToolStripTextBox filterBox;
			private readonly ListBox list;
			private readonly TextBox nameBox;
			private readonly ComboBox groupBox;
			/// <summary>
			/// True while ShowList refills the list, so the selection it sets is not sent back
			/// through Select.
			/// </summary>
			private bool showing;

			public MessengerPage(string caption, string prefix, Control typeBox)
			{
				Page = new TabPage(caption);
				filterBox = new ToolStripTextBox { Name = prefix + "FilterBox", AutoSize = false, Width = 160 };
				// Each change of the filter text reloads the list.
				filterBox.TextChanged += (s, e) => ShowList();
				var toolStrip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
				// The new item becomes current and appears in the editor, but the list is not
				// reloaded until the item is saved.
				toolStrip.Items.Add(EditorLayout.Button("New", prefix + "NewButton", (s, e) => { Select(Create()); ShowCurrent(); }));
				toolStrip.Items.Add(EditorLayout.Button("Save", prefix + "SaveButton", OnSave));
				toolStrip.Items.Add(EditorLayout.Button("Delete", prefix + "DeleteButton", OnDelete));
				toolStrip.Items.Add(new ToolStripSeparator());
				toolStrip.Items.Add(new ToolStripLabel("Filter:"));
				toolStrip.Items.Add(filterBox);

				list = new ListBox { Name = prefix + "List", Dock = DockStyle.Left, Width = 220, DisplayMember = "Name", IntegralHeight = false };
				list.SelectedIndexChanged += (s, e) =>
				{
					// SelectedItem is null after the list is cleared, and that case is skipped.
					if (!showing && list.SelectedItem != null)
					{
						Select((T)list.SelectedItem);
						ShowCurrent();
					}
				};
				nameBox = new TextBox { Name = prefix + "NameBox" };
				groupBox = new ComboBox { Name = prefix + "GroupBox", DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Value" };
				var editor = typeBox != null
					? EditorLayout.Editor("Name:", nameBox, "Group:", groupBox, "Type (all numbers):", typeBox)
					: EditorLayout.Editor("Name:", nameBox, "Group:", groupBox);

				Page.Controls.Add(editor);
				Page.Controls.Add(new Splitter { Dock = DockStyle.Left });
				Page.Controls.Add(list);
				Page.Controls.Add(toolStrip);
			}

			public void ShowList()
			{
				IEnumerable<T> items;
				try
				{
					items = Reload(filterBox.Text);
				}
				catch (ArgumentException)
				{
					// A filter typed halfway is not yet a valid pattern; the list stays as it was.
					return;
				}
				if (Reloaded != null)
				{
					Reloaded();
				}
				showing = true;
				list.Items.Clear();
				foreach (var item in items)
				{
					list.Items.Add(item);
				}
				var current = Current();
				// The current item is matched by Id among the reloaded items. Id 0 never matches,
				// so an unsaved new item leaves no selection while ShowCurrent still shows it.
				list.SelectedItem = current != null ? list.Items.Cast<T>().FirstOrDefault(i => Id(i) == Id(current) && Id(i) != 0) : null;
				showing = false;
				ShowCurrent();
			}

			private void ShowCurrent()
			{
				var current = Current();
				nameBox.Text = current != null ? Name(current) : "";
				groupBox.Items.Clear();
				// The first entry has an empty key and shows "(none)"; the Value of each pair is
				// displayed.
				groupBox.Items.Add(new KeyValuePair<string, string>("", "(none)"));
				foreach (var group in Groups())
				{
					groupBox.Items.Add(new KeyValuePair<string, string>(group.Hash, group.Name));
				}
				// A null group hash becomes "", which selects "(none)".
				var hash = current != null ? Group(current) ?? "" : "";
				groupBox.SelectedItem = groupBox.Items.Cast<KeyValuePair<string, string>>().FirstOrDefault(g => g.Key == hash);
			}

			private void OnSave(object sender, EventArgs e)
			{
				// The SaveFirst step runs even when there is no current item.
				if (SaveFirst != null)
				{
					SaveFirst();
				}
				var current = Current();
				if (current == null)
				{
					return;
				}
				// With no group selected, "" is written, the same as choosing "(none)".
				Write(current, nameBox.Text, groupBox.SelectedItem != null ? ((KeyValuePair<string, string>)groupBox.SelectedItem).Key : "");
				Save();
				ShowList();
			}

			private void OnDelete(object sender, EventArgs e)
			{
				var current = Current();
				// An item with Id 0 has not been saved, so there is nothing to delete.
				if (current == null || Id(current) == 0)
				{
					return;
				}
				Delete();
				// The current item is cleared before the reload, so ShowList selects nothing and
				// the editor is emptied.
				Select(null);
				ShowList();
			}
		}
	}
}
