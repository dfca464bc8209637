/*
 * Loads and saves a tenant's chat transcript settings. These are three tenant parameters (text
 * transcript switch, video transcript mode, HTML cover), an XML-serialized DocumentDescription,
 * and a PDF template file kept as a media form under a media category. Load resolves the category,
 * reads the template form and its fields, queues downloads of the category's files, reads the
 * parameters and then deserializes the description. Load must run before Save, because Save writes
 * back the parameter objects that Load fetched or created. Uploading a new template streams the
 * file in chunks, clears the field maps and reloads the template form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Ninject.Framework.WinForms;

using Zennonix.PdfDocDescription;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.MediaClient;
using Zennonix.Empathy.Services.SecurityClient;
using Zennonix.Empathy.WebService.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Data.Configuration;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
	public partial class ChatTranscriptConfigurationPresenter : PresenterBase<IChatTranscriptConfigurationView>, IChatTranscriptConfigurationPresenter
	{
      /// <summary>
      /// Names of the three tenant parameters. Load looks each one up by exact name and, when it is
      /// missing, builds an unsaved one with a default value.
      /// </summary>
      private const string chatTranscriptEnabledTextTenantParameterName = "ChatTranscriptEnabled";
		private const string chatTranscriptEnabledVideoTenantParameterName = "CreateTranscriptDocument";
		private const string chatTranscriptUseHtmlCoverParameterName = "ChatTranscriptUseHtmlCover";
		/// <summary>
		/// Fixed names under which the template media item and its form object are found. Lookups
		/// compare these names exactly.
		/// </summary>
		private const string templateMediaItemName = "TranscriptTemplateItem";
		private const string templateMediaObjectName = "TranscriptTemplateMainObject";

      /// <summary>
      /// Instances kept from Load so that Save can set their Value and save the same objects. They
      /// are null until Load has run.
      /// </summary>
      private TenantParameter tenantParameterEnabledText;
      private TenantParameter tenantParameterEnabledVideo;
		private TenantParameter tenantParameterUseHtmlCover;
      /// <summary>
      /// Category that holds the template media item and whose files Load queues for download.
      /// </summary>
      private MediaCategory chatTranscriptCategory;
      /// <summary>
      /// Stored configuration from Load, or null when the service has none for the tenant.
      /// </summary>
      private ChatTranscriptConfiguration transcriptConfiguration;

      [Inject]
      public IConfigurationService ConfigurationService { get; set; }

      [Inject]
      public IMediaService MediaService { get; set; }

		[Inject]
		public IExceptionHandler ExceptionHandler { get; set; }
		[Inject]
		public ICurrentAccess CurrentAccess { get; set; }

      [Inject]
      public ITenantRepository TenantRepository { get; set; }

      [Inject]
      public IUserInteraction UserInteraction { get; set; }

      /// <summary>
      /// Set only when a template form object is found. It is an empty array when the form has no
      /// fields.
      /// </summary>
      public IEnumerable<Field> TemplateFormFields { get; private set; }

      public MediaForm TemplateForm { get; private set; }

      public bool Dirty { get; set; }

      public bool TranscriptEnabledText { get; set; }

		/// <summary>
		/// Kept as the raw parameter text rather than a bool. A missing parameter gives "Disabled".
		/// </summary>
		public string TranscriptEnabledVideo { get; set; }

		public bool UseHtmlCover { get; set; }

		/// <summary>
		/// Save writes no XML while this is null. New replaces it with an empty description.
		/// </summary>
		public DocumentDescription DocumentDescription { get; set; }

      public void New()
      {
			DocumentDescription = new DocumentDescription();
      }

		public void Load()
		{
			GetOrCreateChatTranscriptCategory();

			LoadTemplateObject();

         // Each parameter is fetched with its own GetTenantParameters call. A missing one gets the
         // selected tenant id and a default value, and is stored only by Save.
         tenantParameterEnabledText = ConfigurationService
            .GetTenantParameters(this.TenantRepository.SelectedTenantId)
				.FirstOrDefault(p => p.Name == chatTranscriptEnabledTextTenantParameterName) 
				?? new TenantParameter
            {
               TenantId = this.TenantRepository.SelectedTenantId,
					Name = chatTranscriptEnabledTextTenantParameterName,
					Value = "False"
            };

			tenantParameterEnabledVideo = ConfigurationService
				.GetTenantParameters(this.TenantRepository.SelectedTenantId)
				.FirstOrDefault(p => p.Name == chatTranscriptEnabledVideoTenantParameterName)
				?? new TenantParameter
				{
					TenantId = this.TenantRepository.SelectedTenantId,
					Name = chatTranscriptEnabledVideoTenantParameterName,
					Value = "Disabled"
				};

			tenantParameterUseHtmlCover = ConfigurationService
				.GetTenantParameters(this.TenantRepository.SelectedTenantId)
				.FirstOrDefault(p => p.Name == chatTranscriptUseHtmlCoverParameterName)
				?? new TenantParameter
				{
					TenantId = this.TenantRepository.SelectedTenantId,
					Name = chatTranscriptUseHtmlCoverParameterName,
					Value = "False"
				};
			
			// The comparison ignores case, so "True" and "TRUE" both give true. Any other text,
			// such as "1" or "yes", gives false.
			TranscriptEnabledText = tenantParameterEnabledText.Value.ToLowerInvariant() == "true";
			TranscriptEnabledVideo = tenantParameterEnabledVideo.Value;
			UseHtmlCover = tenantParameterUseHtmlCover.Value.ToLowerInvariant() == "true";

			// Each file of the transcript category is passed to RequestDownload with the
			// connection server as source.
			var query = new MediaQuery { CategoryId = chatTranscriptCategory.Id };
         foreach (var mediaFile in MediaService.GetMediaItemFiles(query))
         {
            MediaService.RequestDownload(mediaFile, DownloadSource.ConnectionServer);
         }

         // Reset first, so a tenant without stored configuration ends Load with a null description
         // rather than the previous tenant's.
         DocumentDescription = null;

         transcriptConfiguration = ConfigurationService.GetChatTranscriptConfiguration(this.TenantRepository.SelectedTenantId, null);
         if (transcriptConfiguration == null)
            return;

			// The extra type lets the serializer handle ChatTranscriptContentConfiguration entries
			// in Contents. Save builds its serializer with the same type list, so the two must
			// stay in step.
			var serializer = new XmlSerializer(typeof(DocumentDescription), new Type[] { typeof(ChatTranscriptContentConfiguration) });
         try
         {
            // A null or empty ContentXml gives a new empty description instead of a parse error.
            this.DocumentDescription = !string.IsNullOrEmpty(transcriptConfiguration.ContentXml) ?
               (DocumentDescription)serializer.Deserialize(new XmlTextReader(new StringReader(transcriptConfiguration.ContentXml))) : 
					new DocumentDescription();
            // Entries that deserialized as another content type are replaced by a
            // ChatTranscriptContentConfiguration built from them, so later code can treat Contents
            // entries as that type.
            for (int i = 0; i < this.DocumentDescription.Contents.Count; i++)
            {
               var content = this.DocumentDescription.Contents[i] as ChatTranscriptContentConfiguration;
               if (content == null)
                  this.DocumentDescription.Contents[i] = new ChatTranscriptContentConfiguration(this.DocumentDescription.Contents[i]);
            }
         }
         catch (Exception e)
         {
            // Deserialization or conversion failures are delivered to the user instead of
            // propagating. DocumentDescription may then be null or only partly converted.
            this.UserInteraction.Deliver(e);
         }
		}

		/// <summary>
		/// Joins the tenant hash and the item Guid with a slash; hash "h1" and Guid "g1" give
		/// "h1/g1".
		/// </summary>
		private static string CreateVirtualPath(string tenantHash, MediaItem mediaItem)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}/{1}", tenantHash, mediaItem.Guid);
		}

		/// <summary>
		/// Returns false when no media item or no upload session is obtained. Otherwise it returns
		/// true after ending the session and reloading the template; a rejected chunk only ends the
		/// read loop early.
		/// </summary>
		protected bool UploadTemplateFileToMediaServer(string fileName)
		{
			// Retrieve the media item for the chat transcripts last (fixed) template
			var mediaItem = GetOrCreateTemplateMediaItem();
			if (mediaItem == null)
				return false;

			// Create a media object containing the template for the chat transcript
			var fileInfo = new FileInfo(fileName);
			int fileSize = (int)fileInfo.Length;

			// Create a media object for the transcript PDF template
			var form = TemplateForm ?? new MediaForm { Name = templateMediaObjectName, Guid = Guid.NewGuid().ToString("D") };
			form.FileSize = fileSize;
			form.FileName = Path.GetFileName(fileName);
			var session = MediaService.BeginUpload(mediaItem, form);
			if (session != null)
			{
				using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					// Reads in 64 KB blocks. A short last read, say 1000 bytes, is copied into an
					// exact 1000-byte array so that leftover bytes from the previous block are not
					// sent.
					var buffer = new byte[65536];
					int bytesRead;
					while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
					{
						var bytes = buffer;
						if (bytesRead < buffer.Length)
						{
							bytes = new byte[bytesRead];
							Array.Copy(buffer, 0, bytes, 0, bytesRead);
						}
						if (!MediaService.UploadDataChunk(session, bytes))
							break;
					}
					// Reached both when the file is exhausted and when a chunk is rejected, with
					// false as the second argument.
					MediaService.EndUpload(session, false);
				}
						
				// Make sure the media item has a virtual path assigned
				if (string.IsNullOrEmpty(mediaItem.VirtualPath))
				{
					// The virtual path is assigned only once, from the selected tenant's hash and
					// the item's Guid, and the item is then saved again.
					var tenant = TenantRepository.SelectedTenant; 
					mediaItem.VirtualPath = CreateVirtualPath(tenant.Hash, mediaItem);
					MediaService.SaveMediaItem(mediaItem);
				}
				// Field maps refer to the old template's fields, so they are cleared before the
				// new form is loaded. There is nothing to clear if DocumentDescription is null.
				if (DocumentDescription != null)
					DocumentDescription.FieldMaps.Clear();
				// Refreshes TemplateForm and TemplateFormFields from the media service after the
				// upload.
				LoadTemplateObject();
				return true;
			}
			return false;
		}

		/// <summary>
		/// The broker delivers this on a background thread, and the reload is left to the view.
		/// </summary>
		[Subscribe("Tenant.Changed", Thread = DeliveryThread.Background)]
		public void OnTenantChanged(object sender, EventArgs e)
		{
			View.ReloadConfiguration();
		}

		/// <summary>
		/// Finds the template item by name in the transcript category, or creates and saves it, so
		/// later calls return the same item. It needs chatTranscriptCategory to be set.
		/// </summary>
		private MediaItem GetOrCreateTemplateMediaItem()
		{
         MediaItem mediaItem = MediaService.GetMediaItemByName(chatTranscriptCategory, templateMediaItemName);
         if (mediaItem == null)
         {
            mediaItem = new MediaItem
            {
               CategoryId = chatTranscriptCategory.Id,
               Guid = Guid.NewGuid().ToString("D"),
               Name = templateMediaItemName,
               Description = templateMediaItemName,
               ItemType = MediaItemType.File
            };
            MediaService.SaveMediaItem(mediaItem);
			}
			return mediaItem;
		}
		
		public void Save()
		{
         // The XML is written only when a description exists; the tenant parameters below are
         // saved in either case.
         if (DocumentDescription != null)
         {
			   var serializer = new XmlSerializer(typeof(DocumentDescription), new Type[] { typeof(ChatTranscriptContentConfiguration) });
           	var writer = new StringWriter();
           	serializer.Serialize(writer, DocumentDescription);
				// This local hides the field. Without a stored configuration, a new one for the
				// selected tenant is built here, and the field itself is not updated.
				var transcriptConfiguration = this.transcriptConfiguration ?? new ChatTranscriptConfiguration() { TenantId = this.TenantRepository.SelectedTenantId };
				transcriptConfiguration.ContentXml = writer.ToString();
				ConfigurationService.SaveChatTranscriptConfiguration(transcriptConfiguration);
         }

         // bool.ToString gives "True" or "False", which Load reads back through its
         // case-insensitive compare.
         tenantParameterEnabledText.Value = this.TranscriptEnabledText.ToString();
         tenantParameterEnabledVideo.Value = this.TranscriptEnabledVideo;
         tenantParameterUseHtmlCover.Value = this.UseHtmlCover.ToString();
         ConfigurationService.SaveTenantParameter(tenantParameterEnabledText);
         ConfigurationService.SaveTenantParameter(tenantParameterEnabledVideo);
			ConfigurationService.SaveTenantParameter(tenantParameterUseHtmlCover);
	      // Reached only after every save call has returned, so an exception leaves Dirty
	      // unchanged.
	      Dirty = false;
		}
		
      private void LoadTemplateObject()
      {
         var templateItem = GetOrCreateTemplateMediaItem();
         // Keeps the object named templateMediaObjectName only if it is a MediaForm. Otherwise
         // TemplateForm and TemplateFormFields keep their previous values.
         var templateObjects = MediaService.GetMediaItemFiles(new MediaQuery { ItemId = templateItem.Id, Type = MediaItemType.File });
         var templateObject = templateObjects.FirstOrDefault(obj => obj.Name == templateMediaObjectName);
         if (templateObject != null)
         {
            var form = templateObject as MediaForm;
            if (form != null)
            {
               TemplateForm = form;
               TemplateFormFields = form.Fields ?? new Field[] { };
            }
         }
      }
	}
}
