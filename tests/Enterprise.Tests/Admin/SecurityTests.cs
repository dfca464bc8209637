/*
 * Tests of the security settings document drive its controls and read back tenant 1's parameters
 * from the configuration service. They also call the presenter's IP list check directly. The
 * Parameter helper returns null for a parameter that was never stored, which is how the refused
 * save is checked.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Xunit;
using Zennonix.Empathy.Admin;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.SecurityClient;

namespace Enterprise.Tests.Admin
{
    // The security settings (View.Security) of the stand-in's tenant 1, driven through their controls.
    public class SecurityTests : AdminTestBase
    {
        private SecurityView view;

        private string Parameter(string name)
        {
            var parameter = kernel.Get<IConfigurationService>().GetTenantParameters(1).SingleOrDefault(p => p.Name == name);
            return parameter == null ? null : parameter.Value;
        }

        [Fact]
        public void SettingsAreSavedAndTheExpiryIsSetForAllUsers()
        {
            view = Open<SecurityView>("View.Security");
            Named<NumericUpDown>(view, "passwordLengthBox").Value = 10;
            Named<NumericUpDown>(view, "expiryBox").Value = 30;
            Named<NumericUpDown>(view, "failedLoginsBox").Value = 5;
            // The list mixes a comma, a line break, a plain address, a CIDR range and an IPv6
            // address, and it is stored as typed.
            Named<TextBox>(view, "ipListBox").Text = "127.0.0.1, 10.0.0.0/8\r\n::1";
            Named<Button>(view, "saveButton").PerformClick();
            Assert.Equal("10", Parameter("PasswordMinLength"));
            Assert.Equal("30", Parameter("PasswordExpirationDays"));
            Assert.Equal("5", Parameter("MaxFailedLogins"));
            Assert.Equal("127.0.0.1, 10.0.0.0/8\r\n::1", Parameter("AllowedIpList"));

            // Applying the expiry asks for confirmation, which is answered with Yes.
            OnNextDialog(dialog => dialog.DialogResult = DialogResult.Yes);
            Named<Button>(view, "applyExpiryButton").PerformClick();
            var admin = kernel.Get<ISecurityService>().GetUsers(1, "admin", UserSortBy.Name, false, 0, 0, null).Single();
            // With 30 days set, the admin's password now expires 30 days after today.
            Assert.Equal(DateTime.Today.AddDays(30), admin.PasswordExpireDate);
        }

        [Fact]
        public void AnInvalidIpListIsNotSaved()
        {
            view = Open<SecurityView>("View.Security");
            // The octet 300 is out of range, so the whole save is refused.
            Named<TextBox>(view, "ipListBox").Text = "10.0.0.300";
            var texts = OnNextMessage();
            Named<Button>(view, "saveButton").PerformClick();
            Assert.Contains("The list of allowed IP addresses is not valid; nothing was saved.", texts());
            Assert.Null(Parameter("AllowedIpList"));
        }

        [Fact]
        public void IpListTakesAddressesAndRangesOnly()
        {
            Start();
            var presenter = kernel.Get<ISecurityPresenter>();
            // An empty list is valid.
            Assert.True(presenter.ValidateIpList(""));
            // Entries may be separated by semicolons or spaces, and IPv6 ranges are accepted.
            Assert.True(presenter.ValidateIpList("192.168.1.10; 172.16.0.0/12 fe80::/10"));
            // These are refused: an incomplete address, an IPv4 prefix over 32, an IPv6 prefix
            // over 128, two prefixes, and a host name.
            Assert.False(presenter.ValidateIpList("10.1"));
            Assert.False(presenter.ValidateIpList("10.0.0.0/33"));
            Assert.False(presenter.ValidateIpList("::1/129"));
            Assert.False(presenter.ValidateIpList("10.0.0.0/8/8"));
            Assert.False(presenter.ValidateIpList("localhost"));
        }
    }
}
