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
	/// Shows the files of an item that is no picture, each with its download address.
	/// </summary>
	public class MediaFileDetails : ListBox, IMediaDetails
	{
		public event EventHandler ContentUpdated;

		public MediaFileDetails()
		{
			Name = "mediaFiles";
			IntegralHeight = false;
		}

		public void Assign(IMediaService mediaService, IMediaItem mediaItem)
		{
			Items.AddRange(mediaItem.Files
				.Select(file => (object)(file.FileName + "  " + mediaService.RequestDownload(file.BaseObject, DownloadSource.RemoteSource)))
				.ToArray());
		}

		/// <summary>
		/// The list is only shown, so there is nothing to lock.
		/// </summary>
		public void AdaptToReadOnlySuperUser()
		{
		}
	}
}
