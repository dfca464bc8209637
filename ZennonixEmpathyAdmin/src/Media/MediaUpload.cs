using System.IO;
using System.Linq;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.MediaClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// Sends a file to the media server as a new file of an item.
	/// </summary>
	internal static class MediaUpload
	{
		private const int ChunkSize = 64 * 1024;

		/// <summary>
		/// False when the server refuses the file or stops the upload; nothing is kept then.
		/// </summary>
		public static bool Upload(IMediaService mediaService, int itemId, MediaItemType type, string path)
		{
			var file = CreateFile(type);
			file.Name = file.FileName = Path.GetFileName(path);
			var uploadId = mediaService.BeginUpload(new MediaItem { Id = itemId, ItemType = type }, file);
			if (uploadId == null)
			{
				return false;
			}
			var accepted = true;
			using (var stream = File.OpenRead(path))
			{
				var buffer = new byte[ChunkSize];
				int read;
				while (accepted && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					accepted = mediaService.UploadDataChunk(uploadId, buffer.Take(read).ToArray());
				}
			}
			mediaService.EndUpload(uploadId, !accepted);
			return accepted;
		}

		/// <summary>
		/// The file object of the item's type.
		/// </summary>
		private static MediaBaseObject CreateFile(MediaItemType type)
		{
			switch (type)
			{
				case MediaItemType.Video:
					return new MediaVideo();
				case MediaItemType.Document:
				case MediaItemType.File:
					return new MediaDocument();
				case MediaItemType.Form:
					return new MediaForm();
				case MediaItemType.Link:
					return new MediaLink();
				default:
					return new MediaImage();
			}
		}
	}
}
