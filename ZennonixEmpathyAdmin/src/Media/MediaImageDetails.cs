using System;
using System.Linq;
using System.Windows.Forms;
using Zennonix.Empathy.Admin.ApplicationLogic.Media;
using Zennonix.Empathy.Admin.Data.Media;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.MediaClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// Shows the first file of an image item, downloaded from the media server.
	/// </summary>
	public class MediaImageDetails : PictureBox, IMediaDetails
	{
		public event EventHandler ContentUpdated;

		public MediaImageDetails()
		{
			Name = "mediaImage";
			SizeMode = PictureBoxSizeMode.Zoom;
		}

		public void Assign(IMediaService mediaService, IMediaItem mediaItem)
		{
			var file = mediaItem.Files.FirstOrDefault();
			Image = file == null ? null : new MediaRequest().DownloadImage(mediaService.RequestDownload(file.BaseObject, DownloadSource.RemoteSource), null);
		}

		/// <summary>
		/// The picture is only shown, so there is nothing to lock.
		/// </summary>
		public void AdaptToReadOnlySuperUser()
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && Image != null)
			{
				Image.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
