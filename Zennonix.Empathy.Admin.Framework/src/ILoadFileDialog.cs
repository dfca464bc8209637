/*
 * Shows an open-file dialog and exposes the chosen file name.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    using System.Windows.Forms;

    public interface ILoadFileDialog
    {
        string FileName { get; }

        DialogResult ShowDialog(string title, string filter, string defaultExtension);
    }
}
