/*
 * Downloading a single media object, with a WinForms form as its parent.
 */
using System.Windows.Forms;
using Zennonix.Empathy.Services.MediaClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Media
{
    public interface IMediaDownloader
    {
        void DownloadObject(MediaBaseObject mediaObject, Form parent);
    }
}
