/*
 * A presenter that manages two parallel record sets, WhatsApp numbers and Facebook pages. Each set
 * has a current record, a list, a filtered reload, and create, save and delete.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    using System.Collections.Generic;

    using Zennonix.Empathy.Admin.Data.Configuration;
    using Zennonix.Empathy.Services;
    using Zennonix.Empathy.Services.ConfigurationClient;

    using Ninject.Framework.WinForms;

    /// <summary>
    /// Interface definition for the WhatsApp configuration presenter.
    /// </summary>
    public interface IWhatsAppConfigurationPresenter : IPresenter
    {
        IConfigurationService ConfigurationService { get; }

        WhatsAppNumber CurrentWhatsAppNumber { get; set; }
        string WhatsAppType { get; set; }

        IEnumerable<IGroup> Groups { get; }

        IEnumerable<WhatsAppNumber> WhatsAppNumbers { get; }
        void ReloadWhatsAppNumbers(string filter);
        void DeleteWhatsAppNumber();
        /// <summary>
        /// Delete and save take no argument, so neither receives the record to act on; the same
        /// holds for the Facebook page pair.
        /// </summary>
        void SaveWhatsAppNumber();

        WhatsAppNumber CreateWhatsAppNumber();

        // facebook
        FacebookPage CurrentFacebookPage { get; set; }
        IEnumerable<FacebookPage> FacebookPages { get; }
        void ReloadFacebookPages(string filter);
        void DeleteFacebookPage();
        void SaveFacebookPage();

        FacebookPage CreateFacebookPage();
    }
}
