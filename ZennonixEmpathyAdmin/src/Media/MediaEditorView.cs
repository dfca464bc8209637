/*
 * Edits a tenant's media library in a dock document, with categories and group visibility on the
 * left, the items of the chosen category next to them, and the selected item's details and content
 * filling the rest. Every user action goes to the presenter, and the view then redraws from the
 * presenter's properties. The updating flag is set while the view fills its own controls, so the
 * change events those fills raise are not sent back to the presenter. Changes to the item list
 * arrive through MediaItemsChanged.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Zennonix.Empathy.Admin.ApplicationLogic.Media;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Data.Media;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.MediaClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The media library: the tenant's categories with the groups that see them, the items of the
	/// current category with a filter, and the selected item's name, description, files and
	/// content. Edits are saved when the selection moves or with Save.
	/// </summary>
	public class MediaEditorView : PresentedDockContent<IMediaEditorPresenter>, IMediaEditorView
	{
		private readonly TextBox categoryNameBox;
		private readonly ListBox categoryList;
		private readonly TextBox groupFilterBox;
		private readonly CheckedListBox groupList;
		private readonly TextBox itemFilterBox;
		private readonly ListBox itemList;
		private readonly TextBox nameBox;
		private readonly TextBox descriptionBox;
		private readonly Label typeLabel;
		private readonly ListBox fileList;
		private readonly Panel contentPanel;
		/// <summary>
		/// The control created for the current item; ShowContent gives it back to
		/// MediaControlCreator before showing the next one, and again when the view closes.
		/// </summary>
		private Control content;
		/// <summary>
		/// Checked by SelectCategory, ToggleGroup, SelectItem and Edit, which ignore events while
		/// it is true.
		/// </summary>
		private bool updating;

		[Inject]
		public IMediaControlCreator MediaControlCreator { get; set; }

		[Inject]
		public IMediaService MediaService { get; set; }

		[Inject]
		public IUserInteraction UserInteraction { get; set; }

		public MediaEditorView()
		{
			Text = "Media library";

			categoryNameBox = new TextBox { Name = "categoryNameBox", Dock = DockStyle.Top };
			categoryList = new ListBox { Name = "categoryList", Dock = DockStyle.Fill, IntegralHeight = false, DisplayMember = "Name" };
			categoryList.SelectedIndexChanged += (sender, e) => SelectCategory();
			groupFilterBox = new TextBox { Name = "groupFilterBox", Dock = DockStyle.Top };
			groupFilterBox.TextChanged += (sender, e) => ShowGroups(true);
			groupList = new CheckedListBox { Name = "groupList", Dock = DockStyle.Bottom, Height = 140, CheckOnClick = true, IntegralHeight = false };
			// ItemCheck fires before the box changes state, so ToggleGroup reads the new state
			// from e.NewValue and not from the list.
			groupList.ItemCheck += (sender, e) => ToggleGroup(e);
			var groupPanel = new Panel { Dock = DockStyle.Bottom, Height = 184 };
			groupPanel.Controls.Add(groupList);
			groupPanel.Controls.Add(groupFilterBox);
			groupPanel.Controls.Add(new Label { Text = "Visible for groups:", Dock = DockStyle.Top });
			var categoryPanel = new Panel { Dock = DockStyle.Left, Width = 220 };
			categoryPanel.Controls.Add(categoryList);
			categoryPanel.Controls.Add(groupPanel);
			categoryPanel.Controls.Add(MediaViewLayout.Buttons(
				MediaViewLayout.Button("newCategoryButton", "New", CreateCategory),
				MediaViewLayout.Button("renameCategoryButton", "Rename", RenameCategory),
				MediaViewLayout.Button("deleteCategoryButton", "Delete", DeleteCategory)));
			categoryPanel.Controls.Add(categoryNameBox);

			itemFilterBox = new TextBox { Name = "itemFilterBox", Dock = DockStyle.Top };
			itemFilterBox.TextChanged += (sender, e) => ReloadItems();
			itemList = new ListBox { Name = "itemList", Dock = DockStyle.Fill, IntegralHeight = false };
			itemList.SelectedIndexChanged += (sender, e) => SelectItem();
			var itemPanel = new Panel { Dock = DockStyle.Left, Width = 220 };
			itemPanel.Controls.Add(itemList);
			itemPanel.Controls.Add(MediaViewLayout.Buttons(
				MediaViewLayout.Button("newItemButton", "New item", () => Presenter.CreateMediaItem()),
				MediaViewLayout.Button("deleteItemButton", "Delete item", DeleteItem)));
			itemPanel.Controls.Add(itemFilterBox);
			itemPanel.Controls.Add(new Label { Text = "Filter:", Dock = DockStyle.Top, AutoSize = true });

			nameBox = new TextBox { Name = "nameBox" };
			// The text goes straight into the current item object; Edit skips it when there is no
			// item or while the view is refilling.
			nameBox.TextChanged += (sender, e) => Edit(item => item.Name = nameBox.Text);
			descriptionBox = new TextBox { Name = "descriptionBox" };
			descriptionBox.TextChanged += (sender, e) => Edit(item => item.Description = descriptionBox.Text);
			typeLabel = new Label { Name = "typeLabel", AutoSize = true };
			fileList = new ListBox { Name = "fileList", Dock = DockStyle.Top, Height = 80, IntegralHeight = false };
			contentPanel = new Panel { Dock = DockStyle.Fill };

			// WinForms docks the last added control first, so categoryPanel takes the left edge,
			// itemPanel sits beside it, the fields, buttons and file list stack at the top, and
			// contentPanel fills what is left.
			Controls.Add(contentPanel);
			Controls.Add(fileList);
			Controls.Add(MediaViewLayout.Buttons(
				MediaViewLayout.Button("saveButton", "Save", Save),
				MediaViewLayout.Button("addFileButton", "Add file...", AddFile),
				MediaViewLayout.Button("deleteFileButton", "Delete file", DeleteFile)));
			Controls.Add(MediaViewLayout.Fields("Name:", nameBox, "Description:", descriptionBox, "Type:", typeLabel));
			Controls.Add(itemPanel);
			Controls.Add(categoryPanel);
		}

		/// <summary>
		/// Shows the categories and loads the items and groups of the current one.
		/// </summary>
		public void UpdateCategories()
		{
			// Without this flag, setting SelectedItem below would call SelectCategory, which calls
			// this method again.
			updating = true;
			categoryList.Items.Clear();
			categoryList.Items.AddRange(Presenter.Categories.Cast<object>().ToArray());
			categoryList.SelectedItem = Presenter.CurrentCategory;
			categoryNameBox.Text = Presenter.CurrentCategory != null ? Presenter.CurrentCategory.Name : "";
			updating = false;
			// Runs after updating is cleared because UpdateMediaItems sets and clears the flag
			// itself.
			ReloadItems();
			// Fetches the current category's group links before ShowGroups reads CategoryGroups;
			// passing false keeps the loaded group list and its filter.
			Presenter.GetCategoryGroups();
			ShowGroups(false);
		}

		/// <summary>
		/// Shows the items of the current category and the current item.
		/// </summary>
		public void UpdateMediaItems()
		{
			updating = true;
			// Read before the list is refilled, because setting SelectedItem under updating does
			// not write back to the presenter.
			var current = Presenter.CurrentMediaItem;
			itemList.BeginUpdate();
			itemList.Items.Clear();
			itemList.Items.AddRange(Presenter.MediaItems.Cast<object>().ToArray());
			itemList.SelectedItem = current;
			itemList.EndUpdate();
			nameBox.Text = current != null ? current.Name : "";
			descriptionBox.Text = current != null ? current.Description : "";
			// The g format gives the short date and short time, for example "Image, created
			// 3/4/2021 14:05 by admin".
			typeLabel.Text = current != null ? string.Format("{0}, created {1:g} by {2}", current.Type, current.Created, current.CreatedBy) : "";
			nameBox.Enabled = descriptionBox.Enabled = current != null;
			fileList.Items.Clear();
			if (current != null)
			{
				fileList.Items.AddRange(current.Files.Cast<object>().ToArray());
			}
			// With no current item the old control is released and the panel stays empty.
			content = MediaViewLayout.ShowContent(MediaControlCreator, contentPanel, content, current);
			updating = false;
		}

		protected override void OnPresenterConnected(IMediaEditorPresenter connectedPresenter)
		{
			base.OnPresenterConnected(connectedPresenter);
			// An empty filter loads every group once the presenter is connected.
			connectedPresenter.ReloadGroups("");
			// BeginInvoke queues UpdateMediaItems on the form's thread, so it runs there whichever
			// thread raised the event.
			connectedPresenter.MediaItemsChanged += (sender, e) => BeginInvoke((Action)UpdateMediaItems);
		}

		protected override void OnClosed(EventArgs e)
		{
			content = MediaViewLayout.ShowContent(MediaControlCreator, contentPanel, content, null);
			base.OnClosed(e);
		}

		private void SelectCategory()
		{
			if (!updating)
			{
				// SelectedItem is null when the selection is cleared, and that null becomes the
				// current category.
				Presenter.CurrentCategory = (MediaCategory)categoryList.SelectedItem;
				UpdateCategories();
			}
		}

		private void CreateCategory()
		{
			if (categoryNameBox.Text.Length > 0)
			{
				Presenter.CreateCategory(categoryNameBox.Text);
			}
		}

		/// <summary>
		/// The sub-folders "old/..." move along with the category.
		/// </summary>
		private void RenameCategory()
		{
			if (Presenter.CurrentCategory != null && categoryNameBox.Text.Length > 0)
			{
				// Called first, while CurrentCategory.Name still holds the old name that it
				// receives as its second argument.
				Presenter.RenameSubFolders(categoryNameBox.Text, Presenter.CurrentCategory.Name);
				Presenter.RenameCategory(categoryNameBox.Text);
			}
		}

		private void DeleteCategory()
		{
			Presenter.DeleteCategory();
		}

		/// <summary>
		/// Lists the groups, checked where they see the current category; a new filter reloads
		/// them.
		/// </summary>
		private void ShowGroups(bool reload)
		{
			if (reload)
			{
				Presenter.ReloadGroups(groupFilterBox.Text);
			}
			updating = true;
			groupList.Items.Clear();
			foreach (var group in Presenter.Groups)
			{
				// A group is checked when any link of the current category names its Id.
				groupList.Items.Add(group, Presenter.CategoryGroups.Any(g => g.GroupId == group.Id));
			}
			updating = false;
		}

		/// <summary>
		/// The groups hidden by the filter keep their setting.
		/// </summary>
		private void ToggleGroup(ItemCheckEventArgs e)
		{
			if (updating || Presenter.CurrentCategory == null)
			{
				return;
			}
			// Rebuilds the links from CategoryGroups instead of from the visible boxes, so links
			// to filtered-out groups survive. For example, with links to groups 1 and 2,
			// unchecking 2 sends {1} and checking 3 sends {1, 2, 3}.
			var group = (IGroup)groupList.Items[e.Index];
			var groups = Presenter.CategoryGroups.Where(g => g.GroupId != group.Id).ToList();
			if (e.NewValue == CheckState.Checked)
			{
				groups.Add(new MediaCategoryGroup { CategoryId = Presenter.CurrentCategory.Id, GroupId = group.Id });
			}
			Presenter.SetCategoryGroups(groups);
		}

		private void ReloadItems()
		{
			// Categories is null until the presenter has loaded them; before then filter changes
			// do nothing.
			if (Presenter.Categories != null)
			{
				Presenter.ReloadMediaItems(itemFilterBox.Text);
				UpdateMediaItems();
			}
		}

		private void SelectItem()
		{
			if (!updating)
			{
				Presenter.CurrentMediaItem = (IMediaItem)itemList.SelectedItem;
			}
		}

		private void Edit(Action<IMediaItem> change)
		{
			if (!updating && Presenter.CurrentMediaItem != null)
			{
				change(Presenter.CurrentMediaItem);
			}
		}

		/// <summary>
		/// The presenter saves an edited item when it is left, so Save leaves it and comes back.
		/// </summary>
		private void Save()
		{
			var current = Presenter.CurrentMediaItem;
			// Setting null first makes the presenter leave the item, so setting it back afterwards
			// also saves it.
			Presenter.CurrentMediaItem = null;
			Presenter.CurrentMediaItem = current;
		}

		private void DeleteItem()
		{
			if (Presenter.CurrentMediaItem != null)
			{
				Presenter.DeleteMediaItem();
				// Clears the selection so that the deleted item is no longer current.
				Presenter.CurrentMediaItem = null;
			}
		}

		private void AddFile()
		{
			var item = Presenter.CurrentMediaItem;
			// Without a current item no file dialog opens, and a null from Load ends the method as
			// well.
			var path = item != null ? UserInteraction.Load("MediaFile") : null;
			if (path == null)
			{
				return;
			}
			// A failed upload is reported, but the item is still refreshed below.
			if (!MediaUpload.Upload(MediaService, item.Id, item.Type, path))
			{
				UserInteraction.Notify("MediaUploadFailed", path);
			}
			// Reloads the item from the presenter so the file list includes the uploaded file.
			Presenter.RefreshCurrentMediaItem();
		}

		private void DeleteFile()
		{
			// The as cast gives null when nothing is selected, and the method then does nothing.
			var file = fileList.SelectedItem as IMediaBaseObject;
			if (file != null)
			{
				Presenter.DeleteMediaItemFile(file.BaseObject);
				Presenter.RefreshCurrentMediaItem();
			}
		}
	}
}
