using System;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using MediaItemType = Zennonix.Empathy.Services.MediaClient.MediaItemType;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The TV background image of the tenant, of the ready state and of each group, set from a
	/// file or removed, and what the TV shows after a call.
	/// </summary>
	public class TvBackgroundEditorView : PresentedDockContent<ITvBackgroundEditorPresenter>, ITvBackgroundEditorView
	{
		private readonly ListBox groupList;
		private readonly PictureBox imageBox;
		private readonly ComboBox afterCallBox;
		private bool updating;

		[Inject]
		public IMediaService MediaService { get; set; }

		[Inject]
		public IUserInteraction UserInteraction { get; set; }

		public TvBackgroundEditorView()
		{
			Text = "TV background";

			groupList = new ListBox { Name = "groupList", Dock = DockStyle.Left, Width = 240, IntegralHeight = false };
			groupList.SelectedIndexChanged += (sender, e) => ShowImage();
			imageBox = new PictureBox { Name = "imageBox", Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
			afterCallBox = new ComboBox { Name = "afterCallBox", DropDownStyle = ComboBoxStyle.DropDownList };
			afterCallBox.Items.AddRange(Enum.GetValues(typeof(TvBackgroundAfterCallImage)).Cast<object>().ToArray());
			afterCallBox.SelectedIndexChanged += (sender, e) =>
			{
				if (!updating)
				{
					Presenter.UpdateAfterCallImage((TvBackgroundAfterCallImage)afterCallBox.SelectedItem);
				}
			};

			Controls.Add(imageBox);
			Controls.Add(MediaViewLayout.Buttons(
				MediaViewLayout.Button("setImageButton", "Set image...", SetImage),
				MediaViewLayout.Button("removeImageButton", "Remove image", RemoveImage)));
			Controls.Add(MediaViewLayout.Fields("After a call:", afterCallBox));
			Controls.Add(groupList);
		}

		/// <summary>
		/// Called from the thread that announced the change.
		/// </summary>
		public void TenantChanged()
		{
			if (!EditorLayout.Marshal(this, TenantChanged))
			{
				ShowGroups();
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			ShowGroups();
		}

		private void ShowGroups()
		{
			updating = true;
			afterCallBox.SelectedItem = Presenter.AfterCallImage;
			groupList.Items.Clear();
			groupList.Items.AddRange(Presenter.CollectGroups("Tenant (every group)", "Ready (no call)").Cast<object>().ToArray());
			updating = false;
			groupList.SelectedIndex = 0;
		}

		/// <summary>
		/// The group selected, or null for none or the separator line.
		/// </summary>
		private IGroup SelectedGroup
		{
			get
			{
				var group = groupList.SelectedItem as IGroup;
				return group != null && group.Id != 0 ? group : null;
			}
		}

		private void ShowImage()
		{
			if (imageBox.Image != null)
			{
				imageBox.Image.Dispose();
			}
			imageBox.Image = SelectedGroup != null ? Presenter.LoadImage(SelectedGroup) : null;
		}

		/// <summary>
		/// A new image replaces the group's item with one holding just that file.
		/// </summary>
		private void SetImage()
		{
			var group = SelectedGroup;
			var path = group != null && Presenter.ImageCategory != null ? UserInteraction.Load("TvBackgroundImage") : null;
			if (path == null)
			{
				return;
			}
			Presenter.RemoveImage(group);
			var item = Presenter.GetOrCreateMediaItem(group);
			if (!MediaUpload.Upload(MediaService, item.Id, MediaItemType.Image, path))
			{
				UserInteraction.Notify("MediaUploadFailed", path);
			}
			ShowImage();
		}

		private void RemoveImage()
		{
			if (SelectedGroup != null)
			{
				Presenter.RemoveImage(SelectedGroup);
				ShowImage();
			}
		}
	}
}
