using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    /// <summary>
    /// The security settings of the selected tenant, kept as tenant parameters: password rules,
    /// failed logins and the addresses logins are allowed from.
    /// </summary>
    public class SecurityPresenter : PresenterBase<ISecurityView>, ISecurityPresenter
    {
        public const string MaxFailedLoginsParameter = "MaxFailedLogins";
        public const string AllowedIpListParameter = "AllowedIpList";

        private static readonly char[] ipListSeparators = { ',', ';', ' ', '\t', '\r', '\n' };

        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        [Inject]
        public IUserRepository UserRepository { get; set; }

        [Subscribe("Tenant.Changed", Thread = DeliveryThread.UserInterface)]
        public void OnTenantChanged(object sender, EventArgs e)
        {
            if (View != null)
            {
                View.UpdateSettings();
            }
        }

        private TenantParameter Find(string parameterName)
        {
            return ConfigurationService.GetTenantParameters(TenantRepository.SelectedTenantId).FirstOrDefault(p => p.Name == parameterName);
        }

        /// <summary>
        /// Null when the tenant has no such parameter.
        /// </summary>
        public string GetParameter(string parameterName)
        {
            var parameter = Find(parameterName);
            return parameter == null ? null : parameter.Value;
        }

        /// <summary>
        /// An empty value removes the parameter, so the setting falls back to its default.
        /// </summary>
        public void SetParameter(string parameterName, string value)
        {
            var parameter = Find(parameterName);
            if (string.IsNullOrEmpty(value))
            {
                if (parameter != null)
                {
                    ConfigurationService.DeleteTenantParameter(parameter);
                }
                return;
            }
            if (parameter == null)
            {
                parameter = new TenantParameter { Name = parameterName, TenantId = TenantRepository.SelectedTenantId };
            }
            else if (parameter.Value == value)
            {
                return;
            }
            parameter.Value = value;
            ConfigurationService.SaveTenantParameter(parameter);
        }

        /// <summary>
        /// The passwords of every user of the tenant expire the given number of days from today;
        /// zero or less means they never expire.
        /// </summary>
        public void UpdateUserPasswordExpirationDate(int durationDays)
        {
            var expires = durationDays > 0 ? DateTime.Today.AddDays(durationDays) : DateTime.MaxValue.Date;
            foreach (var user in UserRepository.AllUsers.Where(u => u.PasswordExpireDate != expires))
            {
                user.PasswordExpireDate = expires;
                UserRepository.Save(user);
            }
        }

        /// <summary>
        /// A list of IPv4 or IPv6 addresses, each optionally with a prefix length (10.0.0.0/8),
        /// separated by commas, semicolons, blanks or line breaks. An empty list allows every
        /// address.
        /// </summary>
        public bool ValidateIpList(string ipList)
        {
            return (ipList ?? string.Empty).Split(ipListSeparators, StringSplitOptions.RemoveEmptyEntries).All(ValidateIpEntry);
        }

        private static bool ValidateIpEntry(string entry)
        {
            var parts = entry.Split('/');
            IPAddress address;
            if (parts.Length > 2 || !IPAddress.TryParse(parts[0], out address))
            {
                return false;
            }
            var isV4 = address.AddressFamily == AddressFamily.InterNetwork;
            // TryParse also takes short forms such as "10" or "10.1"; an IPv4 entry needs all four
            // parts.
            if (isV4 && parts[0].Split('.').Length != 4)
            {
                return false;
            }
            int prefix;
            return parts.Length == 1
                || (int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out prefix) && prefix <= (isV4 ? 32 : 128));
        }
    }
}
