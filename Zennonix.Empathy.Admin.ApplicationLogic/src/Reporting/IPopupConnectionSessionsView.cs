/*
 * A dialog that displays sessions and is given a localization service when asked to display them.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Reporting
{
    using Zennonix.Empathy.Admin.Framework;

    using System.Windows.Forms;

    public interface IPopupConnectionSessionsView
    {
        DialogResult ShowDialog();
        void DisplaySessions(ILocalizationService localizationService);
    }
}
