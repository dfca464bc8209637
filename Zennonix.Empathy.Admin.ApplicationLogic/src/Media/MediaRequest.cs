using System;
using System.Drawing;
using System.IO;
using System.Net;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Media
{
    /// <summary>
    /// Fetches an image over HTTP; any failure gives the default image.
    /// </summary>
    public class MediaRequest : IMediaRequest
    {
        public Image DownloadImage(string url, Image defaultImage)
        {
            try
            {
                using (var client = new WebClient())
                {
                    var data = client.DownloadData(url);
                    // Image.FromStream needs the stream for the image's lifetime, so it is not
                    // disposed here.
                    return Image.FromStream(new MemoryStream(data));
                }
            }
            catch (Exception)
            {
                return defaultImage;
            }
        }
    }
}
