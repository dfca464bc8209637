using Zennonix.Empathy.Services.MediaClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
	public partial class ChatTranscriptConfigurationPresenter
	{
		/// <summary>
		/// Reserved category of the selected tenant that holds the transcript template.
		/// </summary>
		private const string chatTranscriptCategoryName = "!chattranscript!";

		private void GetOrCreateChatTranscriptCategory()
		{
			var tenant = new Tenant { Id = TenantRepository.SelectedTenantId };
			chatTranscriptCategory = MediaService.GetOrCreateCategory(tenant, chatTranscriptCategoryName);
		}

		public bool UploadTemplate(string fileName)
		{
			return UploadTemplateFileToMediaServer(fileName);
		}
	}
}
