/*
 * Loads, filters, creates, saves and deletes the selected tenant's WhatsApp numbers and Facebook
 * pages through the configuration service, and reads the tenant's WhatsApp type parameter. A
 * caller fills a list with a Reload method, sets CurrentWhatsAppNumber or CurrentFacebookPage,
 * then calls Save or Delete. Each call reads TenantRepository.SelectedTenantId when it runs, and a
 * Tenant.Changed message asks the view to refresh.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public class WhatsAppConfigurationPresenter : PresenterBase<IWhatsAppConfigurationView>, IWhatsAppConfigurationPresenter
    {
        /// <summary>
        /// Both lists stay null until their Reload method first runs, and each reload replaces the
        /// list with a new one.
        /// </summary>
        private List<WhatsAppNumber> whatsAppNumbers;
        private List<FacebookPage> facebookPages;

        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        [Inject]
        public IGroupRepository GroupRepository { get; set; }

        /// <summary>
        /// Queried again on every read, so it reflects the tenant selected at that moment.
        /// </summary>
        public IEnumerable<IGroup> Groups
        {
            get
            {
                return GroupRepository.FindByTenantId(TenantRepository.SelectedTenantId);
            }
        }

        public WhatsAppNumber CurrentWhatsAppNumber { get; set; }

        public string WhatsAppType { get; set; }

        public IEnumerable<WhatsAppNumber> WhatsAppNumbers
        {
            get
            {
                return whatsAppNumbers;
            }
        }

        public FacebookPage CurrentFacebookPage { get; set; }

        public IEnumerable<FacebookPage> FacebookPages
        {
            get
            {
                return facebookPages;
            }
        }

        /// <summary>
        /// Delivered on a background thread; the presenter reloads nothing itself and only asks the
        /// view to update.
        /// </summary>
        [Subscribe("Tenant.Changed", Thread = DeliveryThread.Background)]
        public void OnSelectedTenantChanged(object sender, EventArgs e)
        {
            View.UpdateAll();
        }

        #region IWhatsAppConfigurationPresenter Members

        public void ReloadWhatsAppNumbers(string filter)
        {
            LoadWhatsAppNumbers(filter);
            ReadTenantParameters();
        }

        private void ReadTenantParameters()
        {
            var parameters = ConfigurationService.GetTenantParameters(TenantRepository.SelectedTenantId);
            var parameter = parameters.FirstOrDefault(p => p.Name == "WhatsAppType");
            // A missing parameter yields an empty string; if several share the name, the first one
            // returned wins.
            WhatsAppType = parameter == null ? "" : parameter.Value;
        }

        private void LoadWhatsAppNumbers(string filter)
        {
            whatsAppNumbers = new List<WhatsAppNumber>();
            // Only the exact empty string skips filtering. A filter is a case-insensitive regular
            // expression matched anywhere in the name, e.g. "ab" matches "Cab line". Unfiltered
            // results are sorted by name; filtered ones keep the service's order.
            if (filter == "")
            {
                var whatsAppNumbersFromDatabase = ConfigurationService.GetWhatsAppNumbers(TenantRepository.SelectedTenantId);
                if (whatsAppNumbersFromDatabase != null)
                {
                    whatsAppNumbers.AddRange(whatsAppNumbersFromDatabase.OrderBy(x => x.Name));
                }
            }
            else
            {
                var whatsAppNumbersFromDatabase = ConfigurationService.GetWhatsAppNumbers(TenantRepository.SelectedTenantId);
                foreach (var whatsAppNumber in whatsAppNumbersFromDatabase)
                {
                    if (Regex.Match(whatsAppNumber.Name, filter, RegexOptions.IgnoreCase).Success)
                    {
                        whatsAppNumbers.Add(whatsAppNumber);
                    }
                }
            }
        }

        public void DeleteWhatsAppNumber()
        {
            ConfigurationService.DeleteWhatsAppNumber(CurrentWhatsAppNumber);
        }

        public void SaveWhatsAppNumber()
        {
            // Stamps the selected tenant before saving, so the caller need not set TenantId;
            // CurrentWhatsAppNumber must be assigned first.
            CurrentWhatsAppNumber.TenantId = TenantRepository.SelectedTenantId;
            ConfigurationService.SaveWhatsAppNumber(CurrentWhatsAppNumber);
        }

        public WhatsAppNumber CreateWhatsAppNumber()
        {
            // The new instance is not stored in CurrentWhatsAppNumber; the caller assigns it
            // before saving.
            return new WhatsAppNumber();
        }

        public void ReloadFacebookPages(string filter)
        {
            facebookPages = new List<FacebookPage>();
            var facebookPagesFromDatabase = ConfigurationService.GetFacebookPages(TenantRepository.SelectedTenantId);
            // Pages are sorted before filtering, so the result is ordered by name with or without
            // a filter.
            foreach (var facebookPage in facebookPagesFromDatabase.OrderBy(x => x.Name))
            {
                if (filter == "" || Regex.Match(facebookPage.Name, filter, RegexOptions.IgnoreCase).Success)
                {
                    facebookPages.Add(facebookPage);
                }
            }
        }

        public void DeleteFacebookPage()
        {
            ConfigurationService.DeleteFacebookPage(CurrentFacebookPage);
        }

        public void SaveFacebookPage()
        {
            CurrentFacebookPage.TenantId = TenantRepository.SelectedTenantId;
            ConfigurationService.SaveFacebookPage(CurrentFacebookPage);
        }

        public FacebookPage CreateFacebookPage()
        {
            return new FacebookPage();
        }

        #endregion
    }
}
