/*
 * Edits one tenant's chat transcript settings held by the presenter. Toolbar and control handlers
 * write into presenter properties, and ShowConfiguration and ShowContent copy presenter state back
 * into the controls. Both show methods raise the showing flag, so the change events they cause
 * while filling controls neither write back nor mark the settings dirty. The content controls
 * always work on the object selected in contentList, so their edits land in the presenter's
 * document description directly. ReloadConfiguration may be called from another thread and is
 * first moved to the view's thread.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.WebService.Configuration;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The chat transcript settings of the selected tenant: the transcript switches, the PDF
	/// template with its form fields and the contents placed into it.
	/// </summary>
	public class ChatTranscriptConfigurationView : PresentedDockContent<IChatTranscriptConfigurationPresenter>, IChatTranscriptConfigurationView
	{
		/// <summary>
		/// Captured at construction, so it is the thread that built the view; EditorLayout.Marshal
		/// compares the calling thread with it to decide whether ReloadConfiguration must be
		/// queued.
		/// </summary>
		private readonly System.Threading.Thread viewThread = System.Threading.Thread.CurrentThread;
		private readonly Label tenantLabel;
		private readonly CheckBox textEnabledBox;
		private readonly ComboBox videoBox;
		private readonly CheckBox htmlCoverBox;
		private readonly Label templateLabel;
		private readonly ListBox fieldList;
		private readonly ListBox contentList;
		private readonly ComboBox bookmarkBox;
		private readonly ComboBox contentTypeBox;
		private readonly TextBox textContentBox;
		private readonly Label dirtyLabel;
		/// <summary>
		/// True while the view copies presenter values into controls; Edit ignores changes then, so
		/// filling never sets Presenter.Dirty.
		/// </summary>
		private bool showing;

		[Ninject.Core.Inject]
		public IUserInteraction UserInteraction { get; set; }

		public ChatTranscriptConfigurationView()
		{
			Text = "Chat transcript";

			var toolStrip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
			// Dirty is set here right after New, so the label reads "Unsaved changes" until a
			// Save; ShowConfiguration then redraws every control from the new state.
			toolStrip.Items.Add(EditorLayout.Button("New", "newButton", (s, e) => { Presenter.New(); Presenter.Dirty = true; ShowConfiguration(); }));
			toolStrip.Items.Add(EditorLayout.Button("Load", "loadButton", (s, e) => ReloadConfiguration()));
			toolStrip.Items.Add(EditorLayout.Button("Save", "saveButton", (s, e) => { Presenter.Save(); ShowConfiguration(); }));
			toolStrip.Items.Add(EditorLayout.Button("Upload template...", "uploadButton", OnUpload));
			toolStrip.Items.Add(new ToolStripSeparator());
			toolStrip.Items.Add(EditorLayout.Button("Add content", "addContentButton", OnAddContent));
			toolStrip.Items.Add(EditorLayout.Button("Remove content", "removeContentButton", OnRemoveContent));

			tenantLabel = new Label { Dock = DockStyle.Top, Height = 22, Padding = new Padding(4, 4, 0, 0) };
			textEnabledBox = new CheckBox { Name = "textEnabledBox", Text = "Transcripts of text chats" };
			textEnabledBox.CheckedChanged += (s, e) => Edit(() => Presenter.TranscriptEnabledText = textEnabledBox.Checked);
			videoBox = new ComboBox { Name = "videoBox" };
			videoBox.Items.AddRange(new object[] { "Disabled", "Enabled" });
			// The setting is taken from the combo box's text, and the box keeps its default
			// editable style, so typed text reaches the presenter as well as the two listed
			// choices.
			videoBox.TextChanged += (s, e) => Edit(() => Presenter.TranscriptEnabledVideo = videoBox.Text);
			htmlCoverBox = new CheckBox { Name = "htmlCoverBox", Text = "HTML cover page" };
			htmlCoverBox.CheckedChanged += (s, e) => Edit(() => Presenter.UseHtmlCover = htmlCoverBox.Checked);
			templateLabel = new Label { Name = "templateLabel", AutoSize = true };
			fieldList = new ListBox { Name = "fieldList", Height = 70, IntegralHeight = false };
			contentList = new ListBox { Name = "contentList", Height = 90, IntegralHeight = false };
			// Selecting another content refills the three content controls from it;
			// ShowConfiguration also calls ShowContent itself after rebuilding the list.
			contentList.SelectedIndexChanged += (s, e) => ShowContent();
			bookmarkBox = new ComboBox { Name = "bookmarkBox" };
			bookmarkBox.TextChanged += (s, e) => EditContent(content => content.BookmarkName = bookmarkBox.Text);
			contentTypeBox = new ComboBox { Name = "contentTypeBox", DropDownStyle = ComboBoxStyle.DropDownList };
			contentTypeBox.Items.AddRange(Enum.GetValues(typeof(ChatTranscriptContentType)).Cast<object>().ToArray());
			// The cast runs only when a user picks an item while a content is selected; the null
			// selection that ShowContent sets when there is no content is stopped by EditContent.
			contentTypeBox.SelectedIndexChanged += (s, e) => EditContent(content => content.ChatTranscriptContentType = (ChatTranscriptContentType)contentTypeBox.SelectedItem);
			textContentBox = new TextBox { Name = "textContentBox", Multiline = true, Height = 60, AcceptsReturn = true };
			textContentBox.TextChanged += (s, e) => EditContent(content => content.TextContent = textContentBox.Text);
			dirtyLabel = new Label { Name = "dirtyLabel", AutoSize = true };
			var editor = EditorLayout.Editor(
				"", textEnabledBox,
				"Video chats:", videoBox,
				"", htmlCoverBox,
				"PDF template:", templateLabel,
				"Template fields:", fieldList,
				"Contents:", contentList,
				"Placed at field:", bookmarkBox,
				"Content:", contentTypeBox,
				"Text:", textContentBox,
				"", dirtyLabel);

			Controls.Add(editor);
			Controls.Add(tenantLabel);
			Controls.Add(toolStrip);
		}

		/// <summary>
		/// Reads the configuration of the selected tenant again (after a tenant change also from a
		/// background thread).
		/// </summary>
		public void ReloadConfiguration()
		{
			// On the view's thread Marshal returns true only for a disposed view; from another
			// thread the call is queued with BeginInvoke, or dropped while the view has no window
			// yet.
			if (EditorLayout.Marshal(this, viewThread, ReloadConfiguration))
			{
				return;
			}
			Presenter.Load();
			ShowConfiguration();
		}

		protected override void OnPresenterConnected(IChatTranscriptConfigurationPresenter connectedPresenter)
		{
			base.OnPresenterConnected(connectedPresenter);
			connectedPresenter.Load();
			ShowConfiguration();
		}

		private ChatTranscriptContentConfiguration CurrentContent
		{
			get { return contentList.SelectedItem as ChatTranscriptContentConfiguration; }
		}

		private void ShowConfiguration()
		{
			showing = true;
			var tenant = Presenter.TenantRepository.SelectedTenant;
			tenantLabel.Text = tenant != null ? "Tenant: " + tenant.Name : "";
			textEnabledBox.Checked = Presenter.TranscriptEnabledText;
			videoBox.Text = Presenter.TranscriptEnabledVideo;
			htmlCoverBox.Checked = Presenter.UseHtmlCover;
			var template = Presenter.TemplateForm;
			templateLabel.Text = template != null ? template.FileName + " (" + template.FileSize + " bytes)" : "(none uploaded)";
			// Template fields can be null before any upload; their names fill both the read-only
			// field list and the suggestions for the placement field.
			var fieldNames = (Presenter.TemplateFormFields ?? Enumerable.Empty<Services.MediaClient.Field>()).Select(f => f.Name).ToArray();
			fieldList.Items.Clear();
			fieldList.Items.AddRange(fieldNames);
			bookmarkBox.Items.Clear();
			bookmarkBox.Items.AddRange(fieldNames);
			contentList.Items.Clear();
			// Without a document description the content list stays empty; Add content and Upload
			// template create one with Presenter.New.
			if (Presenter.DocumentDescription != null)
			{
				contentList.Items.AddRange(Presenter.DocumentDescription.Contents.ToArray());
			}
			// Each content is listed by its BookmarkName, the template field it is placed at.
			contentList.DisplayMember = "BookmarkName";
			showing = false;
			ShowContent();
		}

		private void ShowContent()
		{
			var content = CurrentContent;
			showing = true;
			bookmarkBox.Text = content != null ? content.BookmarkName : "";
			contentTypeBox.SelectedItem = content != null ? (object)content.ChatTranscriptContentType : null;
			textContentBox.Text = content != null ? content.TextContent : "";
			// With no content selected the three controls are emptied and disabled, so nothing can
			// be typed into them.
			bookmarkBox.Enabled = contentTypeBox.Enabled = textContentBox.Enabled = content != null;
			showing = false;
			ShowDirty();
		}

		private void ShowDirty()
		{
			dirtyLabel.Text = Presenter.Dirty ? "Unsaved changes" : "Saved";
		}

		private void Edit(Action change)
		{
			if (!showing)
			{
				change();
				// Every user edit marks the settings unsaved and updates the label at once.
				Presenter.Dirty = true;
				ShowDirty();
			}
		}

		private void EditContent(Action<ChatTranscriptContentConfiguration> change)
		{
			if (CurrentContent != null)
			{
				Edit(() => change(CurrentContent));
			}
		}

		private void OnAddContent(object sender, EventArgs e)
		{
			if (Presenter.DocumentDescription == null)
			{
				Presenter.New();
			}
			// New contents start as ChatTranscript with no field; the user picks the field
			// afterwards.
			var content = new ChatTranscriptContentConfiguration { ChatTranscriptContentType = ChatTranscriptContentType.ChatTranscript };
			Presenter.DocumentDescription.AddContent(content);
			Presenter.Dirty = true;
			ShowConfiguration();
			// Selecting the new object in the rebuilt list fills the content controls for it
			// through SelectedIndexChanged.
			contentList.SelectedItem = content;
		}

		private void OnRemoveContent(object sender, EventArgs e)
		{
			if (CurrentContent != null)
			{
				Presenter.DocumentDescription.Contents.Remove(CurrentContent);
				Presenter.Dirty = true;
				ShowConfiguration();
			}
		}

		private void OnUpload(object sender, EventArgs e)
		{
			var fileName = UserInteraction.Load("UploadTemplate");
			// A null file name ends the upload with no change.
			if (fileName == null)
			{
				return;
			}
			// The upload drops the field maps of the former template, which needs a description.
			if (Presenter.DocumentDescription == null)
			{
				Presenter.New();
			}
			// A failed upload leaves Dirty as it was and tells the user with the file name; either
			// way the view is redrawn so the template label and field lists match the presenter.
			if (Presenter.UploadTemplate(fileName))
			{
				Presenter.Dirty = true;
			}
			else
			{
				UserInteraction.Notify("UploadTemplateFailed", fileName);
			}
			ShowConfiguration();
		}
	}
}
