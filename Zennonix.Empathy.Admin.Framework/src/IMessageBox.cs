/*
 * A message box with title, header, information, icon and buttons. Content controls can be added,
 * and AddContent, EnableSkip and HideButtons return the box for chaining.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    using System.Windows.Forms;

    public interface IMessageBox
    {
        string Title { get; set; }

        string Header { get; set; }

        string Information { get; set; }

        DialogResult DialogResult { get; set; }

        bool TopMost { get; set; }

        MessageBoxButtons Buttons { get; set; }

        MessageBoxIcon Icon { get; set; }

        DialogResult ShowDialog();

        IMessageBox AddContent(Control control);

        IMessageBox EnableSkip();

        IMessageBox HideButtons();
    }
}
