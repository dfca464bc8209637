using System.Drawing;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Media
{
    /// <summary>
    /// Defines the contract for a media request.
    /// </summary>
    public interface IMediaRequest
    {
        /// <summary>
        /// Downloads an image from the url. The default image is the one given to fall back on.
        /// </summary>
        Image DownloadImage(string url, Image defaultImage);
    }
}
