/*
 * Shows the selected tenant's text block categories as a tree and edits the current one: name,
 * description, parent, assigned groups and its text blocks, which are read-only here. The
 * presenter holds the current category and item, the loaded categories, the groups and the
 * assignments; the view writes the user's selection into it and redraws from it. UpdateAll
 * rebuilds the tree through the category filter and reselects the current category, Select fills
 * the editor, and group check changes are stored back once the check has taken effect. The showing
 * flag keeps tree-selection and check events from acting while the view fills those controls
 * itself.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// Text block categories of the selected tenant as a tree: the editor of the current category
	/// with its parent and the groups it is offered to, and the text blocks in it.
	/// </summary>
	public class TextBlockView : PresentedDockContent<ITextBlockPresenter>, ITextBlockView
	{
		/// <summary>
		/// The thread that created the view; UpdateAll passes it to EditorLayout.Marshal and, when
		/// that returns true, leaves the work to the marshalled call.
		/// </summary>
		private readonly System.Threading.Thread viewThread = System.Threading.Thread.CurrentThread;
		private readonly ToolStripTextBox filterBox;
		private readonly TreeView categoryTree;
		private readonly TextBox nameBox;
		private readonly TextBox descriptionBox;
		private readonly ComboBox parentBox;
		private readonly TextBox groupFilterBox;
		private readonly CheckedListBox groupList;
		private readonly ListView itemList;
		private readonly TextBox itemTextBox;
		/// <summary>
		/// True while the view fills the tree or the group list, so the selection and check events
		/// ignore those changes.
		/// </summary>
		private bool showing;

		[Ninject.Core.Inject]
		public IUserInteraction UserInteraction { get; set; }

		public TextBlockView()
		{
			Text = "Text blocks";

			filterBox = new ToolStripTextBox { Name = "filterBox", AutoSize = false, Width = 160 };
			filterBox.TextChanged += (s, e) => UpdateAll();
			var toolStrip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
			toolStrip.Items.Add(EditorLayout.Button("New category", "newButton", (s, e) => Create(0)));
			// The parent is the current category's id, or 0 (top level) when no category is
			// current.
			toolStrip.Items.Add(EditorLayout.Button("New subcategory", "newChildButton", (s, e) => Create(Presenter.CurrentTextBlockCategory != null ? Presenter.CurrentTextBlockCategory.Id : 0)));
			toolStrip.Items.Add(EditorLayout.Button("Save", "saveButton", OnSave));
			toolStrip.Items.Add(EditorLayout.Button("Delete", "deleteButton", OnDelete));
			toolStrip.Items.Add(new ToolStripSeparator());
			toolStrip.Items.Add(new ToolStripLabel("Filter:"));
			toolStrip.Items.Add(filterBox);

			categoryTree = new TreeView { Name = "categoryTree", Dock = DockStyle.Left, Width = 220, HideSelection = false };
			categoryTree.AfterSelect += (s, e) =>
			{
				if (!showing && e.Node != null)
				{
					// Acts only on the user's selection; selections made while UpdateAll fills the
					// tree are skipped.
					Select((TextBlockCategory)e.Node.Tag);
				}
			};

			nameBox = new TextBox { Name = "nameBox" };
			descriptionBox = new TextBox { Name = "descriptionBox" };
			parentBox = new ComboBox { Name = "parentBox", DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" };
			groupFilterBox = new TextBox { Name = "groupFilterBox" };
			groupFilterBox.TextChanged += (s, e) => ShowGroups();
			groupList = new CheckedListBox { Name = "groupList", CheckOnClick = true, DisplayMember = "Name", Height = 110, IntegralHeight = false };
			groupList.ItemCheck += (s, e) =>
			{
				if (!showing)
				{
					// ItemCheck fires before the check state changes, so StoreGroups is posted
					// with BeginInvoke and reads the new state.
					BeginInvoke((Action)StoreGroups);
				}
			};
			itemList = new ListView { Name = "itemList", View = View.Details, FullRowSelect = true, HideSelection = false, Height = 110 };
			itemList.Columns.Add("Text block", 160);
			itemList.Columns.Add("Text", 400);
			itemList.SelectedIndexChanged += (s, e) =>
			{
				// Only the first selected row becomes the current item.
				Presenter.CurrentTextBlockItem = itemList.SelectedItems.Count > 0 ? (TextBlockItem)itemList.SelectedItems[0].Tag : null;
				itemTextBox.Text = Presenter.CurrentTextBlockItem != null ? Presenter.CurrentTextBlockItem.Text : "";
			};
			itemTextBox = new TextBox { Multiline = true, ReadOnly = true, Height = 60 };
			var editor = EditorLayout.Editor(
				"Name:", nameBox,
				"Description:", descriptionBox,
				"Parent:", parentBox,
				"Group filter:", groupFilterBox,
				"Groups:", groupList,
				"Text blocks:", itemList,
				"Text:", itemTextBox);

			Controls.Add(editor);
			Controls.Add(new Splitter { Dock = DockStyle.Left });
			Controls.Add(categoryTree);
			Controls.Add(toolStrip);
		}

		/// <summary>
		/// Reloads categories (narrowed by the filter) and groups, and shows them.
		/// </summary>
		public void UpdateAll()
		{
			if (EditorLayout.Marshal(this, viewThread, UpdateAll))
			{
				return;
			}
			try
			{
				Presenter.ReloadCategories(filterBox.Text);
			}
			catch (ArgumentException)
			{
				// A filter typed halfway is not yet a valid pattern; the tree stays as it was.
				return;
			}
			showing = true;
			categoryTree.BeginUpdate();
			categoryTree.Nodes.Clear();
			// AddNodes also selects the current category's node while showing is set, so no Select
			// runs during the rebuild.
			AddNodes(categoryTree.Nodes, Presenter.RootCategories);
			categoryTree.ExpandAll();
			categoryTree.EndUpdate();
			showing = false;
			ShowGroups();
		}

		protected override void OnPresenterConnected(ITextBlockPresenter connectedPresenter)
		{
			base.OnPresenterConnected(connectedPresenter);
			UpdateAll();
		}

		private void AddNodes(TreeNodeCollection nodes, System.Collections.Generic.IEnumerable<TextBlockCategory> categories)
		{
			foreach (var category in categories)
			{
				var node = nodes.Add(category.Name);
				node.Tag = category;
				if (Presenter.CurrentTextBlockCategory != null && Presenter.CurrentTextBlockCategory.Id == category.Id)
				{
					categoryTree.SelectedNode = node;
				}
				if (Presenter.ExistChildCategory(category.Id))
				{
					// Recurses, so categories at every depth appear under their parents.
					AddNodes(node.Nodes, Presenter.GetChildCategories(category.Id));
				}
			}
		}

		private void Create(int parentId)
		{
			Select(Presenter.CreateCategory(parentId));
		}

		private void Select(TextBlockCategory category)
		{
			Presenter.CurrentTextBlockCategory = category;
			Presenter.CurrentTextBlockItem = null;
			Presenter.GetCategoryGroups();
			nameBox.Text = category != null ? category.Name : "";
			descriptionBox.Text = category != null ? category.Description : "";
			parentBox.Items.Clear();
			// This entry keeps the default Id of 0, which OnSave stores as "no parent".
			parentBox.Items.Add(new TextBlockCategory { Name = "(none)" });
			// Every loaded category except the one being edited can be chosen; a category that
			// lies below it is rejected when saving.
			foreach (var other in Presenter.Categories.Where(c => category == null || c.Id != category.Id))
			{
				parentBox.Items.Add(other);
			}
			// Falls back to "(none)" when there is no category or no loaded category matches its
			// ParentId.
			parentBox.SelectedItem = parentBox.Items.Cast<TextBlockCategory>().FirstOrDefault(c => category != null && c.Id == category.ParentId) ?? parentBox.Items[0];
			itemList.Items.Clear();
			// Only categories with a positive Id have their text blocks loaded.
			if (category != null && category.Id > 0)
			{
				foreach (var item in Presenter.GetTextBlockItemsByCategoryId(category.Id))
				{
					itemList.Items.Add(new ListViewItem(new[] { item.Name, item.Text }) { Tag = item });
				}
			}
			itemTextBox.Text = "";
			ShowGroups();
		}

		private void ShowGroups()
		{
			try
			{
				Presenter.ReloadGroups(groupFilterBox.Text);
			}
			catch (ArgumentException)
			{
				return;
			}
			// A null CategoryGroups counts as no assignments.
			var assigned = (Presenter.CategoryGroups ?? new TextBlockCategoryGroup[0]).Select(g => g.GroupId).ToList();
			showing = true;
			groupList.Items.Clear();
			foreach (var group in Presenter.Groups)
			{
				groupList.Items.Add(group, assigned.Contains(group.Id));
			}
			showing = false;
		}

		/// <summary>
		/// The checked groups become the category's groups; those hidden by the group filter keep
		/// their assignment.
		/// </summary>
		private void StoreGroups()
		{
			if (Presenter.CurrentTextBlockCategory == null)
			{
				return;
			}
			// Example: the filter shows groups 1 and 2, and the category has groups 2 and 5;
			// checking 1 while leaving 2 checked stores 5 (hidden, kept), 1 and 2.
			var shown = groupList.Items.Cast<IGroup>().Select(g => g.Id).ToList();
			var kept = (Presenter.CategoryGroups ?? new TextBlockCategoryGroup[0]).Where(g => !shown.Contains(g.GroupId));
			var chosen = groupList.CheckedItems.Cast<IGroup>().Select(g => new TextBlockCategoryGroup { CategoryId = Presenter.CurrentTextBlockCategory.Id, GroupId = g.Id });
			Presenter.SetCategoryGroups(kept.Concat(chosen).ToList());
		}

		private void OnSave(object sender, EventArgs e)
		{
			var category = Presenter.CurrentTextBlockCategory;
			if (category == null)
			{
				return;
			}
			var parent = (TextBlockCategory)parentBox.SelectedItem;
			var parentId = parent != null ? parent.Id : 0;
			// When the presenter reports the chosen parent as lying below this category, the user
			// is told and nothing is saved.
			if (category.Id > 0 && parentId > 0 && Presenter.IsChildCategory(category.Id, parentId))
			{
				UserInteraction.Notify("TextBlockParentBelow", parent.Name);
				return;
			}
			category.Name = nameBox.Text;
			category.Description = descriptionBox.Text;
			category.ParentId = parentId;
			Presenter.SaveCategory();
			// Rebuilds the tree for a changed name or parent, then reselects the category to
			// refresh the editor.
			UpdateAll();
			Select(Presenter.CurrentTextBlockCategory);
		}

		private void OnDelete(object sender, EventArgs e)
		{
			if (Presenter.CurrentTextBlockCategory == null)
			{
				return;
			}
			Presenter.DeleteCategory();
			// If the current category is no longer among the loaded categories after deletion, it
			// is cleared so the editor empties.
			if (Presenter.CurrentTextBlockCategory != null && Presenter.Categories.All(c => c.Id != Presenter.CurrentTextBlockCategory.Id))
			{
				Presenter.CurrentTextBlockCategory = null;
			}
			UpdateAll();
			Select(Presenter.CurrentTextBlockCategory);
		}
	}
}
