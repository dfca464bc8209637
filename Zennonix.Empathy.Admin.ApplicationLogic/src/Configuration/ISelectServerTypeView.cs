/*
 * Modal dialog that exposes a ServerType through SelectedType and returns a DialogResult from
 * ShowDialog.
 */
using System.Windows.Forms;

using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface ISelectServerTypeView
    {
        ServerType SelectedType { get; }

        DialogResult ShowDialog();
    }
}
