/*
 * Modal dialog contract for popup connection factors: DisplayFactors takes a tenant id, and
 * ShowDialog returns a WinForms DialogResult.
 */
using System.Windows.Forms;

using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IManagePopupConnectionFactorsView
    {
        DialogResult ShowDialog();
        void DisplayFactors(int tenandId);
    }
}
