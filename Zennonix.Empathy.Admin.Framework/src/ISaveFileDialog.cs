/*
 * Shows a save-file dialog; the file name can be preset beforehand and read back afterwards.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    using System.Windows.Forms;

    public interface ISaveFileDialog
    {
        string FileName { get; set; }

        DialogResult ShowDialog(string title, string filter, string defaultExtension);
    }
}
