// Replaces the service contracts of the Empathy server's client library (the remote services of the Empathy server).
using System;
using System.Collections.Generic;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.EmailClient;
using Zennonix.Empathy.Services.MediaClient;
using Zennonix.Empathy.Services.ReportingClient;
using Zennonix.Empathy.Services.SecurityClient;

namespace Zennonix.Empathy.Services
{
    public interface IConfigurationService
    {
        string BaseAddress { get; }
        void SelectTenant(int tenantId);
        DateTime AdjustToTenantTime(int tenantId, DateTime utcNow);
        int InsertData(string tableName, string csvChunk);
        string GetEmpathyConfigSection(string sectionPath);

        IEnumerable<ConfigurationClient.Tenant> GetTenants(TenantQuery query);
        void SaveTenant(ConfigurationClient.Tenant tenant);
        void DeleteTenant(ConfigurationClient.Tenant tenant);
        IEnumerable<TenantParameter> GetTenantParameters(int tenantId);
        void SaveTenantParameter(TenantParameter parameter);
        void DeleteTenantParameter(TenantParameter parameter);

        IEnumerable<Server> GetServers(ServerQuery query);
        void SaveServer(Server server);
        void DeleteServer(Server server);
        void AddServerMapping(int tenantId, int serverId);
        void RemoveServerMapping(int tenantId, int serverId);
        StreamServerStatistics GetStreamServerStatistics(int serverId);

        IEnumerable<Group> GetGroups(GroupQuery query);
        void SaveGroup(Group group);
        void DeleteGroup(Group group);
        void AddGroupMapping(int userId, int groupId);
        void RemoveGroupMapping(int userId, int groupId);
        ClientUserGroupMapping GetUserGroupMapping(int tenantId);
        IEnumerable<Routing> GetRoutings(RoutingQuery query);
        void SaveRouting(Routing routing);
        void DeleteRouting(Routing routing);

        IEnumerable<Module> GetModules(ModuleQuery query);
        void SaveModule(Module module);
        void DeleteModule(Module module);
        IEnumerable<TenantModule> GetTenantModules(ModuleQuery query);
        void SaveTenantModule(TenantModule tenantModule);
        void DeleteTenantModule(TenantModule tenantModule);

        string GetTemplate(int tenantId, TemplateType type, int groupId);
        string SaveTemplate(int tenantId, TemplateType type, string template, int groupId);
        void ResetTemplate(int tenantId, TemplateType type, int groupId);
        IEnumerable<TenantTemplate> GetAllDbTemplates(int tenantId);
        IEnumerable<TenantGroupspecificTemplate> GetAllGroupspecificTemplates(int tenantId);
        void SaveEmailTemplate(TenantEmailTemplate template);

        IEnumerable<string> GetListLocales(int tenantId);
        IEnumerable<string> GetListModules();
        IEnumerable<LocaleItem> GetLocalizations(LocalizationQuery query);
        void SaveLocalization(LocaleItem item);
        IEnumerable<TenantLocaleItem> GetTenantLocalizations(int tenantId, LocalizationQuery query);
        void SaveTenantLocalization(TenantLocaleItem item);
        void DeleteTenantLocalization(TenantLocaleItem item);

        IEnumerable<Agenda> GetAgendas(int tenantId);
        IEnumerable<int> GetAgendaGroupIds(int agendaId);
        void SaveAgendaGroups(int agendaId, int[] addedGroupIds, int[] removedGroupIds);
        void SaveAgenda(Agenda agenda);
        void DeleteAgenda(Agenda agenda);

        IEnumerable<Invitation> GetInvitations(int tenantId);
        void SaveInvitation(Invitation invitation);
        void DeleteInvitation(Invitation invitation);
        bool HasInvitationConflict(Invitation invitation);

        IEnumerable<Abuse> GetReportedAbuse(int tenantId);
        void DeleteReportedAbuse(Abuse abuse);

        IEnumerable<TextBlockCategory> GetTextBlockCategories(int tenantId);
        void SaveTextBlockCategory(TextBlockCategory category);
        void DeleteTextBlockCategory(TextBlockCategory category);
        IEnumerable<TextBlockItem> GetTextBlockItemsByCategoryId(int categoryId);
        void SaveTextBlockItem(TextBlockItem item);
        void DeleteTextBlockItem(TextBlockItem item);
        IEnumerable<TextBlockCategoryGroup> GetTextBlockCategoryGroupsByCategoryId(int categoryId);
        void SetTextBlockCategoryGroupsByCategoryId(int categoryId, IEnumerable<TextBlockCategoryGroup> groups);

        IEnumerable<WhatsAppNumber> GetWhatsAppNumbers(int tenantId);
        void SaveWhatsAppNumber(WhatsAppNumber number);
        void DeleteWhatsAppNumber(WhatsAppNumber number);
        IEnumerable<FacebookPage> GetFacebookPages(int tenantId);
        void SaveFacebookPage(FacebookPage page);
        void DeleteFacebookPage(FacebookPage page);

        ChatTranscriptConfiguration GetChatTranscriptConfiguration(int tenantId, string groupHash);
        void SaveChatTranscriptConfiguration(ChatTranscriptConfiguration configuration);

        void SavePopUpConnectFactor(PopupConnectFactor factor);
        IEnumerable<PopupConnectFactor> GetPopUpConnectFactors(int tenantId);
        IEnumerable<PopupConnectRule> GetPopUpConnectRules(int tenantId);
        void SavePopUpConnectRule(PopupConnectRule rule);
        void DeletePopUpConnectRule(PopupConnectRule rule);

        IEnumerable<Reason> GetReasons(int tenantId);
        void SaveReason(Reason reason);
        void SaveReasonGroups(int reasonId, int[] addedGroupIds, int[] removedGroupIds);
        IEnumerable<ReasonGroup> GetReasonGroups(int reasonId);
        void DeleteReason(Reason reason);
        IEnumerable<AbortReason> GetAbortReasons(int tenantId);
        void SaveAbortReason(AbortReason abortReason);
        void SaveAbortReasonGroups(int abortReasonId, int[] addedGroupIds, int[] removedGroupIds);
        IEnumerable<AbortReasonGroup> GetAbortReasonGroups(int abortReasonId);
        void DeleteAbortReason(AbortReason abortReason);
        IEnumerable<IdCard> GetIdCards(int tenantId);
        void SaveIdCard(IdCard card);
        void DeleteIdCard(IdCard card);
        void SaveCardGroups(int cardId, int[] addedGroupIds, int[] removedGroupIds);
        IEnumerable<IdCardGroup> GetCardGroups(int cardId);
        IEnumerable<IdCardCoveringImage> GetIdCardCoveringImages(int cardId);
        void SaveIdCardCoveringImage(IdCardCoveringImage image);
        void DeleteIdCardCoveringImage(IdCardCoveringImage image);
        IEnumerable<IdCardItem> GetIdCardItems(int cardId);
        void SaveIdCardItem(IdCardItem item);
        void DeleteIdCardItem(IdCardItem item);
        void SaveCardItemGroups(int cardItemId, int[] addedGroupIds, int[] removedGroupIds);
        IEnumerable<IdCardItemGroup> GetCardItemGroups(int cardItemId);
        IEnumerable<IdCardData> GetIdCardData(int cardItemId);
        void SaveIdCardData(IdCardData data);
        void DeleteIdCardData(IdCardData data);
        IEnumerable<VideoIdentProcess> GetVideoIdentProcesses(int tenantId);
        void SaveVideoIdentProcess(VideoIdentProcess process);
        void SaveVideoIdentProcessAbortReasons(VideoIdentProcess process, int[] added, int[] removed);
        void SaveVideoIdentProcessCards(VideoIdentProcess process, int[] added, int[] removed);
        void SaveVideoIdentProcessGroups(int processId, int[] added, int[] removed);
        void SaveVideoIdentProcessReasons(VideoIdentProcess process, int[] added, int[] removed);

        IEnumerable<GlassServiceDevice> GetGlassServiceDevices(int tenantId);
        void DeleteGlassServiceDevice(GlassServiceDevice device);
    }

    public interface ISecurityService
    {
        // The signed-in user (ServiceConfiguration.Username/Password); null when the credentials match no user.
        User GetMyUser();
        // pageNum is 0-based; pageSize 0 = all; groupIds null or empty = any group.
        IEnumerable<User> GetUsers(int tenantId, string nameContains, UserSortBy sortBy, bool sortDesc, int pageNum, int pageSize, int[] groupIds);
        IEnumerable<User> GetUsersFromGroup(int groupId, int p2);
        void SaveUserToTenant(User user, int tenantId);
        void DeleteUser(User user);
        UserRights GetUserRights(int userId);
        string UpdateUserRights(int userId, UserRights addedRights, UserRights removedRights);
        IEnumerable<Role> GetRoles(RoleQuery query);
        void SaveRole(Role role);
        RoleRights GetRoleRights(int roleId);
        string UpdateRoleRights(int roleId, RoleRights addedRights, RoleRights removedRights);
        void DeleteRole(Role role);
    }

    public interface ISystemService
    {
        string ActivateClient(string clientId, string version);
        void VerifyLicense(string clientId, string licenseName);
        void ReleaseLicenses(string clientId);
        bool IsMinServerVersion(string version);
        string GetAgentMessage(int tenantId);
        void SetAgentMessage(string message, int tenantId);
        void SetAgentMessageAllTenants(string message);
        string CurrentLicenseStatus(int tenantId);
        string Lock(string clientId, string key);
        bool Unlock(string clientId, string key);
    }

    public interface IMediaService
    {
        string BaseUrl { get; }
        IEnumerable<MediaCategory> GetCategories();
        IEnumerable<MediaCategory> GetCategoriesByTenantId(int tenantId);
        MediaCategory GetOrCreateCategory(MediaClient.Tenant tenant, string categoryName);
        void SaveCategory(MediaCategory category);
        void DeleteCategory(MediaCategory category);
        IEnumerable<MediaCategoryGroup> GetGroupStateByCategoryId(int categoryId);
        void SetGroupStateByCategoryId(int categoryId, IEnumerable<MediaCategoryGroup> groups);
        IEnumerable<MediaItemView> LoadMediaItems(MediaQuery query);
        MediaItem GetMediaItemById(int itemId);
        MediaItem GetMediaItemByName(MediaCategory category, string itemName);
        void SaveMediaItem(MediaItem item);
        void UpdateNameDescription(MediaItem item);
        void DeleteMediaItem(MediaItem item);
        IEnumerable<MediaBaseObject> GetMediaItemFiles(MediaQuery query);
        void DeleteMediaItemFile(MediaBaseObject file);
        void SaveImage(MediaImage image);
        void SaveVideo(MediaVideo video);
        void SaveDocument(MediaDocument document);
        void SaveForm(MediaForm form);
        void SaveLink(MediaLink link);
        string RequestDownload(MediaBaseObject file, DownloadSource source);
        string BeginUpload(MediaItem item, MediaBaseObject file);
        bool UploadDataChunk(string uploadId, byte[] chunk);
        void EndUpload(string uploadId, bool cancel);
    }

    public interface IReportingService
    {
        PresurveyResult GetPresurvey(DateTime start, DateTime end);
        PostsurveyResult GetPostsurvey(DateTime start, DateTime end);
        PresurveyDataResult GetPreSurveyData(string guid);
        PostsurveyDataResult GetPostSurveyData(string guid);
        IEnumerable<SystemStatistics> GetSystemStatistics(StatisticsQuery query);
        ReportSessionsResult GetSessions(int tenantId, DateTime lastAccess);
    }

    public interface IEmailService
    {
        EmailResult GetEmailStatus(int mailCode);
        // Mails the user a password reset to the user's e-mail address; returns the mail code for GetEmailStatus.
        int SendPasswordResetEmail(int userId);
    }

    public interface IUserInteractionService
    {
        bool OfferRetry(string localizationKeyBase, params object[] args);
    }
}
