using System.Windows.Forms;
using Ninject.Core;
using Zennonix.Empathy.Admin.ApplicationLogic.Media;
using Zennonix.Empathy.Admin.Data.Media;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The tenant's static web content: the items of the static category with a filter, the
	/// selected item's name, description, address and content. Edits are saved when the selection
	/// moves or with Save.
	/// </summary>
	public class StaticContentEditorView : PresentedDockContent<IStaticContentEditorPresenter>, IStaticContentEditorView
	{
		private readonly TextBox filterBox;
		private readonly ListBox itemList;
		private readonly TextBox nameBox;
		private readonly TextBox descriptionBox;
		private readonly TextBox addressBox;
		private readonly Panel contentPanel;
		private Control content;
		private bool updating;

		[Inject]
		public IMediaControlCreator MediaControlCreator { get; set; }

		public StaticContentEditorView()
		{
			Text = "Static content";

			filterBox = new TextBox { Name = "filterBox", Dock = DockStyle.Top };
			filterBox.TextChanged += (sender, e) => Filter();
			itemList = new ListBox { Name = "itemList", Dock = DockStyle.Fill, IntegralHeight = false };
			itemList.SelectedIndexChanged += (sender, e) => Select();
			var listPanel = new Panel { Dock = DockStyle.Left, Width = 260 };
			listPanel.Controls.Add(itemList);
			listPanel.Controls.Add(filterBox);
			listPanel.Controls.Add(new Label { Text = "Filter:", Dock = DockStyle.Top, AutoSize = true });

			nameBox = new TextBox { Name = "nameBox" };
			nameBox.TextChanged += (sender, e) => Edit(item => item.Name = nameBox.Text);
			descriptionBox = new TextBox { Name = "descriptionBox" };
			descriptionBox.TextChanged += (sender, e) => Edit(item => item.Description = descriptionBox.Text);
			addressBox = new TextBox { Name = "addressBox", ReadOnly = true };
			contentPanel = new Panel { Dock = DockStyle.Fill };

			Controls.Add(contentPanel);
			Controls.Add(MediaViewLayout.Buttons(
				MediaViewLayout.Button("saveButton", "Save", Save),
				MediaViewLayout.Button("deleteButton", "Delete", Delete)));
			Controls.Add(MediaViewLayout.Fields("Name:", nameBox, "Description:", descriptionBox, "Address:", addressBox));
			Controls.Add(new Splitter { Dock = DockStyle.Left });
			Controls.Add(listPanel);
		}

		/// <summary>
		/// Shows the presenter's items and the current one.
		/// </summary>
		public void UpdateMediaItems()
		{
			updating = true;
			var current = Presenter.CurrentMediaItem;
			itemList.BeginUpdate();
			itemList.Items.Clear();
			foreach (var item in Presenter.MediaItems)
			{
				itemList.Items.Add(item);
			}
			itemList.SelectedItem = current;
			itemList.EndUpdate();
			nameBox.Text = current != null ? current.Name : "";
			descriptionBox.Text = current != null ? current.Description : "";
			addressBox.Text = current != null ? Presenter.BaseUrl + current.Name : "";
			nameBox.Enabled = descriptionBox.Enabled = current != null;
			content = MediaViewLayout.ShowContent(MediaControlCreator, contentPanel, content, current);
			updating = false;
		}

		protected override void OnClosed(System.EventArgs e)
		{
			content = MediaViewLayout.ShowContent(MediaControlCreator, contentPanel, content, null);
			base.OnClosed(e);
		}

		private void Filter()
		{
			if (Presenter.StaticCategory != null)
			{
				Presenter.ReloadMediaItems(filterBox.Text);
				UpdateMediaItems();
			}
		}

		/// <summary>
		/// The presenter keeps the current item when another item has the edited name; the list
		/// then shows it selected again.
		/// </summary>
		private void Select()
		{
			if (!updating)
			{
				Presenter.CurrentMediaItem = (IMediaItem)itemList.SelectedItem;
				if (Presenter.CurrentMediaItem != itemList.SelectedItem)
				{
					UpdateMediaItems();
				}
			}
		}

		private void Edit(System.Action<IMediaItem> change)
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
			Presenter.CurrentMediaItem = null;
			if (Presenter.CurrentMediaItem == null)
			{
				Presenter.CurrentMediaItem = current;
			}
			else
			{
				UpdateMediaItems();
			}
		}

		private void Delete()
		{
			if (Presenter.CurrentMediaItem != null)
			{
				Presenter.DeleteMediaItem();
				Presenter.CurrentMediaItem = null;
			}
		}
	}
}
