/*
 * Handles the "Help.StartPage" broker message by toggling the start page's visibility through the
 * main presenter.
 */
using Ninject.Extensions.MessageBroker;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Commands
{
    public class HelpStartPageCommand : CommandBase
    {
        [Subscribe("Help.StartPage")]
        public void HelpStartPage(object sender, System.EventArgs e)
        {
            MainPresenter.ToggleVisibility(MainFormComponent.StartPage);
        }
    }
}
