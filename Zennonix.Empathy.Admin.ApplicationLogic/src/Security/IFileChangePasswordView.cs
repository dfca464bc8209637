/*
 * A view whose only member shows it as a dialog.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    using System.Windows.Forms;

    public interface IFileChangePasswordView
    {
        DialogResult ShowDialog();
    }
}
