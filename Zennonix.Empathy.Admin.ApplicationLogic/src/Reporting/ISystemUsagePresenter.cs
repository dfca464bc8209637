/*
 * Presenter behind usage reporting and tenant web integration. It fetches system statistics for a
 * date range and client type, and session items by filter. It also builds HTML fragments per
 * fragment type; reads tenant parameters, licence status and modules; manages an agent message and
 * glass service devices; and renders a page to a bitmap.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Reporting
{
    using Ninject.Framework.WinForms;
    using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
    using Zennonix.Empathy.Admin.ApplicationLogic.Security;
    using Zennonix.Empathy.Admin.Data.Configuration;
    using Zennonix.Empathy.Admin.Framework;
    using Zennonix.Empathy.Services;
    using Zennonix.Empathy.Services.ConfigurationClient;
    using Zennonix.Empathy.Services.ReportingClient;
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    /// <summary>
    /// Interface definition for the sessions presenter.
    /// </summary>
    public interface ISystemUsagePresenter : IPresenter
    {
        ICurrentAccess CurrentAccess { get; }
        IConfigurationService ConfigurationService { get; }
        ILocalizationService LocalizationService { get; set; }
        IExceptionHandler ExceptionHandler { get; }
        ITenantRepository TenantRepository { get; }

        IEnumerable<IGroup>  AllGroups { get; }

        IEnumerable<SystemStatistics> FetchSystemUsage(DateTime startDate, DateTime endDate, string clientType);

        IEnumerable<ReportSessionItem> FetchSessions(string filter);

        /// <summary>
        /// The items map carries a bool per int key; the WithOptions variant takes separate video
        /// and text groups instead of a single group.
        /// </summary>
        string GenerateHtmlFragment(HtmlFragmentType fragmentType, IGroup group, Dictionary<int, bool> items);
        string GenerateHtmlFragmentWithOptions(HtmlFragmentType fragmentType, Dictionary<int, bool> items, IGroup videoGroup, IGroup textGroup);
        string GetTenantParameterValue(string parameterName);

        bool ShowGlobalSessions { get; }
        bool ShowAgentSessions { get; }
        bool TenantHasWebRtcModules();
        bool TenantHasMultiChatModule();

        string GetAgentMessage();
        /// <summary>
        /// SetAgentMessage has an all-tenants counterpart beside it; GetAgentMessage takes no
        /// tenant.
        /// </summary>
        void SetAgentMessage(string message);
        void SetAgentMessageAllTenants(string message);

        /// <summary>
        /// Languages come back as a string-to-string map; SetSelectedLanguage takes one language
        /// string.
        /// </summary>
        Dictionary<string, string> GetLanguages();
        void SetSelectedLanguage(string language);

        string CurrentLicenseStatus();

        Bitmap GetBitmapFromBrowser(Uri uri, Size size);

        IEnumerable<GlassServiceDevice> GetGlassServiceDevices();
        void DeleteGlassServiceDevice(GlassServiceDevice device);

        string GetCachingServer(HtmlFragmentType fragmentType);
    }
}
