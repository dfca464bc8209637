/*
 * A dialog that returns a DialogResult and exposes the media item type selected.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Media
{
    using Zennonix.Empathy.Services.MediaClient;

    using System.Windows.Forms;

    public interface ISelectMediaTypeView
    {
        MediaItemType SelectedType { get; }

        DialogResult ShowDialog();
    }
}
