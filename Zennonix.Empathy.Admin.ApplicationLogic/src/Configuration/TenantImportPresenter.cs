using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Ninject.Core;
using Zennonix.Empathy.Admin.ApplicationLogic.EnterpriseInsight;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.ApplicationLogic.Tools;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.MediaClient;
using Zennonix.Empathy.Services.SecurityClient;
using Tenant = Zennonix.Empathy.Services.ConfigurationClient.Tenant;
using Zennonix.Empathy.WebService.ImportExport;
using Ninject.Framework.WinForms;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    /// <summary>
    /// Presenter for the import view that keeps the whole import's state between calls: the loaded
    /// tenant and parameters, the target tenant id and the old-to-new id and hash maps. Its methods
    /// are meant to be called in sequence on one instance, since each later step reads maps filled
    /// by earlier ones.
    /// </summary>
    internal class TenantImportPresenter : PresenterBase<ITenantImportView>, ITenantImportPresenter
    {
        #region fields

        /// <summary>
        /// Names of tenant parameters exposed through LicenseTenantParameters. Matching uses
        /// List.Contains, which is exact and case-sensitive, so a parameter named maxusers would
        /// not be included.
        /// </summary>
        private readonly List<string> licenseParameterNames = new List<string>
                                                                  {
                                                                      "MaxUsers", 
                                                                      "MaxSessions", 
                                                                      "MaxSurfaceUsers", 
                                                                      "MaxSurfaceSessions", 
                                                                      "ValidUntil",
                                                                      "Signature"
                                                                  };

        /// <summary>
        /// Maps the names of special media categories to the TenantImportItem flag that governs
        /// them. Several names share a flag: !userimages! and !uservideos! are both switched by
        /// MediaUserProfile, and !trailers!, !trailervideo! and !system! all by MediaTrailer.
        /// CheckAvailableMedia uses it to build AvailableItems, and ImportMediathek uses it to skip
        /// categories whose flag is not in MediaToImport.
        /// </summary>
        private readonly Dictionary<string, TenantImportItem> mediaFlags = new Dictionary<string, TenantImportItem>
                                                                               {
                                                                                   { "!userimages!", TenantImportItem.MediaUserProfile },
                                                                                   { "!uservideos!", TenantImportItem.MediaUserProfile },
                                                                                   { "!videoident!", TenantImportItem.MediaVideoIdent },
                                                                                   { "!tvbackground!", TenantImportItem.MediaTvBackground },
                                                                                   { "!static!", TenantImportItem.MediaStaticContent },
                                                                                   { "!trailers!", TenantImportItem.MediaTrailer },
                                                                                   { "!trailervideo!", TenantImportItem.MediaTrailer },
                                                                                   { "!system!", TenantImportItem.MediaTrailer }, 
                                                                                   { "!chattranscript!", TenantImportItem.MediaChatTranscript }, 
                                                                               };

        /// <summary>
        /// Old group hash to new group hash. It is filled only when CreateNewHashes is true, so
        /// with it false every later hash rewrite (popup rules, social media, transcripts, surveys,
        /// statistics, media names) finds no entry and keeps the exported hashes.
        /// </summary>
        private readonly Dictionary<string, string> groupHashMapping = new Dictionary<string, string>();
        /// <summary>
        /// Exported group id to the id the server gave the saved group, filled by ImportGroups and
        /// read by users, templates, text blocks, media groups and video ident. Groups whose save
        /// leaves Id at 0 are not added, so references to them are either dropped or kept as
        /// exported by the later steps. Add throws on a repeated key, so running ImportGroups twice
        /// on one presenter ends in its WARN branch.
        /// </summary>
        private readonly Dictionary<int, int> groupIdMapping = new Dictionary<int, int>();
        /// <summary>
        /// Exported user id to new user id, filled by ImportUsers and used to attach users to
        /// groups and to rewrite agent and user id columns in surveys and statistics.
        /// </summary>
        private readonly Dictionary<int, int> userIdMapping = new Dictionary<int, int>();
        /// <summary>
        /// Exported user hash to saved user hash. Unlike groupHashMapping it is filled for each
        /// imported user whether or not CreateNewHashes is set; without new hashes each pair maps a
        /// hash to itself. ImportMediathek uses it to decide which user images and videos to keep,
        /// and pre-surveys use it for target hashes.
        /// </summary>
        private readonly Dictionary<string, string> userHashMapping = new Dictionary<string, string>();
        /// <summary>
        /// Exported role id to new role id, filled by ImportRoles; ImportUsers rewrites role ids
        /// inside user rights with it, so roles must be imported first.
        /// </summary>
        private readonly Dictionary<int, int> roleIdMapping = new Dictionary<int, int>();
        /// <summary>
        /// Exported routing id to new routing id; ImportGroups reads it to repoint each group's
        /// RoutingId, so ImportRoutings must run first.
        /// </summary>
        private readonly Dictionary<int, int> routingIdMapping = new Dictionary<int, int>();
        /// <summary>
        /// Exported popup rule id to new id, written with the indexer so a repeated id overwrites
        /// rather than throws; ImportStatistics uses it for the ruleid column of
        /// PopupConnectStatistics.
        /// </summary>
        private readonly Dictionary<int, int> ruleIdMapping = new Dictionary<int, int>();
        /// <summary>
        /// Exported popup factor id to new id; it is filled before any rule is saved because each
        /// rule's FactorId is translated through it.
        /// </summary>
        private readonly Dictionary<int, int> factorIdMapping = new Dictionary<int, int>();
        /// <summary>
        /// Parameters read from TenantParameters.xml by Initialize. ImportTenantParameters saves
        /// these same objects after adding LicenseCheck and Importing entries when absent, and
        /// ImportGroups and FinalizeImport later change and save some of them again, so this is
        /// shared state across the whole import.
        /// </summary>
        private IEnumerable<TenantParameter> tenantParameters;

        #endregion

        #region properties

        /// <summary>
        /// Properties marked Inject are filled by Ninject after construction; nothing in this class
        /// assigns them, so they stay null until the container has injected them.
        /// </summary>
        [Inject]
        public IMediaService MediaService { get; set; }

        [Inject]
        public ISecurityService SecurityService { get; set; }

        [Inject]
        public IConfigurationService ConfigurationService { get; set; }
        
        [Inject]
        public IMonitoringRepository MonitoringRepository { get; set; }

        [Inject]
        public IUserRepository UserRepository { get; set; }

        [Inject]
        public IGroupRepository GroupRepository { get; set; }

        [Inject]
        public ILocalizationService LocalizationService { get; set; }

        [Inject]
        public IUserInteraction UserInteraction { get; set; }

        /// <summary>
        /// Cancel request. It is only read by ThrowOnCancel, so setting it takes effect at the next
        /// ThrowOnCancel inside a loop, not immediately.
        /// </summary>
        public bool Abort { get; set; }

        /// <summary>
        /// When true, groups, users, survey rows, media items and media files get fresh GUID
        /// strings instead of their exported hashes, and the old-to-new pairs for groups are
        /// recorded for later rewrites.
        /// </summary>
        public bool CreateNewHashes { get; set; }

        /// <summary>
        /// Set by LoadTenant to the id stored in Tenant.xml.
        /// </summary>
        public int SourceTenantId { get; set; }

        /// <summary>
        /// Set by LoadTenant to the exported tenant hash; ImportMediathek replaces it in
        /// !videoident! item names.
        /// </summary>
        public string SourceTenantHash { get; set; }

        /// <summary>
        /// Id of the tenant being filled. SaveTenant sets it from the id the saved tenant carries,
        /// and the Import* methods write it into the objects they save, so it must be set before
        /// any of them runs.
        /// </summary>
        public int TargetTenantId { get; set; }

        /// <summary>
        /// Folder the export is read from; every Load* method combines its file name with it.
        /// </summary>
        public string ImportPath { get; private set; }

        /// <summary>
        /// Tenant read from Tenant.xml. SaveTenant saves this object after resetting its Id, and
        /// its Hash is used in media item names and virtual paths throughout the import.
        /// </summary>
        public Tenant ImportTenant { get; private set; }

        /// <summary>
        /// Flags for the parts of the export that are present, built by CheckAvailableData and
        /// CheckAvailableMedia from the files found; the code here only adds bits with |=.
        /// </summary>
        public TenantImportItem AvailableItems { get; private set; }

        /// <summary>
        /// Media flags chosen for import; ImportMediathek skips listed special categories whose
        /// flag is absent here, and all ordinary categories unless MediaOther is set.
        /// </summary>
        public TenantImportItem MediaToImport { get; set; }

        /// <summary>
        /// Returns a new list on each read holding the loaded parameters whose name is in
        /// licenseParameterNames, or an empty list while tenantParameters is still null before
        /// Initialize.
        /// </summary>
        public IEnumerable<TenantParameter> LicenseTenantParameters
        {
            get
            {
                var parameters = new List<TenantParameter>();
                if (tenantParameters != null)
                {
                    parameters.AddRange(
                        tenantParameters.Where(p => licenseParameterNames.Contains(p.Name)));
                }
                return parameters;
            }
        }

        public string SaveExceptionResourceKey { get; set; }

        /// <summary>
        /// Running log of the import; the steps append INFO, WARN or plain lines here instead of
        /// throwing, so partial failures show up only in this list.
        /// </summary>
        public List<string> InfoList { get; set; }

        #endregion

        #region c'tor

        /// <summary>
        /// Creates the log list; the other fields get their values from initializers or later from
        /// Initialize and SaveTenant.
        /// </summary>
        public TenantImportPresenter()
        {
            InfoList = new List<string>();
        }

        #endregion

        #region methods

        /// <summary>
        /// Must be called first: it sets ImportPath, reads the tenant and its parameters and fills
        /// AvailableItems. An absent Tenant.xml or TenantParameters.xml throws
        /// FileNotFoundException out of this method, as do XML errors, since nothing here catches
        /// them.
        /// </summary>
        public void Initialize(string importPath)
        {
            ImportPath = importPath;
            LoadTenant();
            LoadTenantParameters();
            CheckAvailableData();
        }

        /// <summary>
        /// Called inside the import loops. Because each Import* method catches Exception, the
        /// OperationCanceledException thrown here ends only the current section, which then logs a
        /// WARN carrying this message.
        /// </summary>
        public void ThrowOnCancel()
        {
            if (Abort)
            {
                throw new OperationCanceledException("Import canceled by user");
            }
        }

        /// <summary>
        /// Finds the media server whose address matches the configuration service, checks that
        /// neither the tenant name nor its hash is taken, saves the tenant and maps the server to
        /// it. Returns false only when no media server matched and the user declines to go on; a
        /// name or hash clash throws InvalidOperationException with a localized message.
        /// </summary>
        public bool SaveTenant()
        {
            Server currentServ = null;
            var query = new ServerQuery { ServerType = ServerType.Media };
            var servers = ConfigurationService.GetServers(query);
            // A server matches when BaseAddress starts with its Protocol and ends with
            // Host/Application/, both ignoring case. For Protocol https, Host h1 and Application
            // app1 the address must start with https and end with h1/app1/. The first matching
            // server wins.
            foreach (Server server in servers)
            {
                if (ConfigurationService.BaseAddress.StartsWith(server.Protocol, StringComparison.OrdinalIgnoreCase) &&
                    ConfigurationService.BaseAddress.EndsWith(string.Format("{0}/{1}/", server.Host, server.Application), StringComparison.OrdinalIgnoreCase))
                {
                    currentServ = server;
                    break;
                }
            }

            // Confirm is asked only when no server matched; declining logs the reason and returns
            // before anything has been saved.
            if (currentServ == null && !UserInteraction.Confirm("NoMediaServerForTenantImport"))
            {
                InfoList.Add("Import canceled by user (no Media Server found)");
                return false;
            }

            // Exact-name lookup on the server; any hit stops the import before the tenant is
            // created.
            IEnumerable<Tenant> existingNames = ConfigurationService.GetTenants(new TenantQuery { NameEquals = ImportTenant.Name });
            if (existingNames.Any())
            {
                throw new InvalidOperationException(string.Format(View.GetLocaleText("ErrorTenantNameExist"), ImportTenant.Name));
            }
            // The hash is compared on the client, with ordinal string equality, against each
            // tenant the query returns.
            IEnumerable<Tenant> existingHashes = ConfigurationService.GetTenants(new TenantQuery { NameContains = string.Empty })
                .Where(t => t.Hash == ImportTenant.Hash);
            if (existingHashes.Any())
            {
                throw new InvalidOperationException(string.Format(View.GetLocaleText("ErrorTenantHashExist"), ImportTenant.Hash));
            }
            // Id 0 marks the tenant as new for the save; the code then reads the id back from
            // ImportTenant and copies it to TargetTenantId for all later steps.
            ImportTenant.Id = 0;
            ConfigurationService.SaveTenant(ImportTenant);
            TargetTenantId = ImportTenant.Id;
            // With no matched server the tenant is created without a media server mapping.
            if (currentServ != null)
            {
                ConfigurationService.AddServerMapping(TargetTenantId, currentServ.Id);
                InfoList.Add(string.Format("Assigned MediaServer '{0}' to this Tenant", currentServ.Name));
            }
            return true;
        }

        /// <summary>
        /// Saves the exported parameters for the new tenant with LicenseCheck forced to False and
        /// an Importing entry set to True, so both hold while the rest of the import runs;
        /// FinalizeImport reverses them. Errors are logged, not thrown.
        /// </summary>
        public void ImportTenantParameters()
        {
            try
            {
                // When the entry is absent, tenantParameters is replaced by a new list with the
                // entry appended, so the field may change here from the loaded array to a List.
                var licCheck = tenantParameters.FirstOrDefault(p => p.Name == "LicenseCheck");
                if (licCheck != null)
                {
                    licCheck.Value = "False";
                }
                else
                {
                    tenantParameters = new List<TenantParameter>(tenantParameters) { new TenantParameter { Name = "LicenseCheck", Value = "False" } };
                }
                // Importing is set to True or appended the same way; FinalizeImport deletes it at
                // the end.
                var impTag = tenantParameters.FirstOrDefault(p => p.Name == "Importing");
                if (impTag != null)
                {
                    impTag.Value = "True";
                }
                else
                {
                    tenantParameters = new List<TenantParameter>(tenantParameters) { new TenantParameter { Name = "Importing", Value = "True" } };
                }
                // Each parameter gets Id 0 and the target tenant id before saving; the same
                // objects stay in tenantParameters and are saved again by ImportGroups and
                // FinalizeImport.
                foreach (TenantParameter parameter in tenantParameters)
                {
                    parameter.Id = 0;
                    parameter.TenantId = TargetTenantId;
                    ConfigurationService.SaveTenantParameter(parameter);
                }
                InfoList.Add("INFO - Import Tenant Parameters - OK");
            }
            catch (Exception ex)
            {
                InfoList.Add(string.Format("WARN - Import Tenant Parameters failed: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Sets LicenseCheck back to True and deletes the Importing parameter, relying on
        /// ImportTenantParameters having put both into tenantParameters. There is no try/catch
        /// here, so service errors reach the caller.
        /// </summary>
        public void FinalizeImport()
        {
            var licCheck = tenantParameters.FirstOrDefault(p => p.Name == "LicenseCheck");
            if (licCheck != null)
            {
                licCheck.Value = "True";
                ConfigurationService.SaveTenantParameter(licCheck);
            }
            var impTag = tenantParameters.FirstOrDefault(p => p.Name == "Importing");
            if (impTag != null)
            {
                ConfigurationService.DeleteTenantParameter(impTag);
            }
        }

        /// <summary>
        /// Saves each exported routing for the target tenant and records old id to new id. The id
        /// is read before it is zeroed because the save fills in the new one; a repeated exported
        /// id makes Add throw, which ends the section with a WARN.
        /// </summary>
        public void ImportRoutings()
        {
            try
            {
                IEnumerable<Routing> routings = LoadRoutings();
                foreach (Routing routing in routings)
                {
                    int rtId = routing.Id;
                    routing.Id = 0;
                    routing.TenantId = TargetTenantId;
                    ConfigurationService.SaveRouting(routing);
                    routingIdMapping.Add(rtId, routing.Id);
                    ThrowOnCancel();
                }
                InfoList.Add("INFO - Import Routings - OK");
            }
            catch (Exception ex)
            {
                InfoList.Add(string.Format("WARN - Import Routings failed: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Saves the groups, repointing routings and optionally replacing hashes, then renames the
        /// per-group queue size parameters to the new group ids.
        /// </summary>
        public void ImportGroups()
        {
            try
            {
                IEnumerable<Group> groups = LoadGroups();
                foreach (Group group in groups)
                {
                    int currentGrpId = group.Id;
                    string currentGroupHash = group.Hash;
                    group.Id = 0;
                    group.TenantId = TargetTenantId;
                    // Routing ids with no entry in routingIdMapping, for example when
                    // ImportRoutings was skipped or failed, are kept as exported.
                    if (routingIdMapping.ContainsKey(group.RoutingId))
                    {
                        group.RoutingId = routingIdMapping[group.RoutingId];
                    }
                    // The hash pair is recorded before the save, so a group whose save fails still
                    // has its new hash in groupHashMapping.
                    if (CreateNewHashes)
                    {
                        group.Hash = Guid.NewGuid().ToString("D");
                        groupHashMapping.Add(currentGroupHash, group.Hash);
                    }
                    ConfigurationService.SaveGroup(group);
                    // A group the server did not save keeps Id 0; it is logged and left out of
                    // groupIdMapping so later steps never map a reference to id 0.
                    if (group.Id == 0)
                    {
                        InfoList.Add(string.Format("WARN - Group '{0}' was not imported, check Server-Log", group.Name));
                    }
                    else
                    {
                        groupIdMapping.Add(currentGrpId, group.Id);
                    }
                    ThrowOnCancel();
                }

                // Parameter names embed the group id, so each QueueSize_{old} parameter is renamed
                // to QueueSize_{new} and saved again; for a group mapped from 12 to 40,
                // QueueSize_12 becomes QueueSize_40. Groups without such a parameter are passed
                // over.
                string[] queueSizes = new[] { "QueueSize_{0}" };
                foreach (string queueSize in queueSizes)
                {
                    foreach (KeyValuePair<int, int> pair in groupIdMapping)
                    {
                        string paramName = string.Format(queueSize, pair.Key);
                        TenantParameter queueSizeParameter = tenantParameters.FirstOrDefault(p => p.Name == paramName);
                        if (queueSizeParameter != null)
                        {
                            queueSizeParameter.Name = string.Format(queueSize, pair.Value);
                            ConfigurationService.SaveTenantParameter(queueSizeParameter);
                        }
                        ThrowOnCancel();
                    }
                }
                InfoList.Add("INFO - Import Groups - OK");
            }
            catch (Exception ex)
            {
                InfoList.Add(string.Format("WARN - Import Groups failed: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Imports users together with their rights and group memberships. Role ids inside the
        /// exported rights are rewritten first, so ImportRoles must have run; then each user is
        /// saved under a unique name and gets its rights, and finally users are attached to the
        /// imported groups.
        /// </summary>
        public void ImportUsers()
        {
            try
            {
                IEnumerable<User> users = LoadUsers();
                Dictionary<int, UserRights> userRights = LoadUserRights();
                Dictionary<int, List<int>> groupUsers = LoadGroupUsers();

                // Rewrites role ids in place inside each UserRights array; ids without a mapping
                // stay as exported, so roles [3, 9] with only 3 mapped to 21 become [21, 9].
                foreach (KeyValuePair<int, UserRights> pair in userRights)
                {
                    for (int i = 0; i < pair.Value.Roles.Length; i++)
                    {
                        if (roleIdMapping.ContainsKey(pair.Value.Roles[i]))
                        {
                            pair.Value.Roles[i] = roleIdMapping[pair.Value.Roles[i]];
                        }
                    }
                }

                // The original id and hash are kept before the user object is reset, because they
                // key the mappings and the rights lookup.
                foreach (User user in users)
                {
                    int currentUserId = user.Id;
                    string currentUserHash = user.Hash;
                    user.Id = 0;
                    user.TenantId = TargetTenantId;
                    if (CreateNewHashes)
                    {
                        user.Hash = Guid.NewGuid().ToString("D");
                    }
                    user.UserType = user.UserType;

                    // Appends an increasing number until the name is unused across all tenants: if
                    // agent and agent2 exist, the user is saved as agent3. Each pass reads
                    // UserRepository.AllUsersFromAllTenants again.
                    string origName = user.Name;
                    int suffix = 2;
                    while (UserRepository.AllUsersFromAllTenants.FirstOrDefault(u => u.Name == user.Name) != null)
                    {
                        user.Name = origName + suffix++;
                    }
                    if (origName != user.Name)
                    {
                        InfoList.Add(string.Format("WARN - User '{0}' was renamed to '{1}' because there is already a user with that name", origName, user.Name));
                    }

                    // Id stays 0 when the server did not save the user; such a user is logged and
                    // gets no mappings, rights or group memberships.
                    SecurityService.SaveUserToTenant(user, TargetTenantId);
                    if (user.Id == 0)
                    {
                        InfoList.Add(string.Format("WARN - User '{0}' was not imported, check Server-Log", user.Name));
                    }
                    else
                    {
                        UserRepository.Get(user.Id);
                        userIdMapping.Add(currentUserId, user.Id);
                        userHashMapping.Add(currentUserHash, user.Hash);
                        UserRights userRight;
                        // Rights are keyed by the exported user id, so the lookup uses
                        // currentUserId while the update uses the new id.
                        if (userRights.TryGetValue(currentUserId, out userRight))
                        {
                            SecurityService.UpdateUserRights(user.Id, userRight, null);
                        }
                    }
                    ThrowOnCancel();
                }
                // GroupUsers maps an exported group id to exported user ids; a membership is added
                // only when both the group and the user were imported, translating both ids
                // through their maps.
                foreach (var pair in groupUsers)
                {
                    if (groupIdMapping.ContainsKey(pair.Key))
                    {
                        foreach (int userId in pair.Value)
                        {
                            if (userIdMapping.ContainsKey(userId))
                            {
                                ConfigurationService.AddGroupMapping(userIdMapping[userId], groupIdMapping[pair.Key]);
                            }
                        }
                    }
                    ThrowOnCancel();
                }
                InfoList.Add("INFO - Import Users - OK");
            }
            catch (Exception ex)
            {
                InfoList.Add(string.Format("WARN - Import Users failed: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Saves popup factors first and then rules, because each rule's FactorId is translated
        /// through factorIdMapping. Rule group hashes change only when CreateNewHashes filled
        /// groupHashMapping.
        /// </summary>
        public void ImportPopUpRules()
        {
            try
            {
                IEnumerable<PopupConnectRule> popupConnectRules = LoadPopupRules();
                IEnumerable<PopupConnectFactor> popupConnectFactors = LoadPopupFactors();

                foreach (PopupConnectFactor popupConnectFactor in popupConnectFactors)
                {
                    // The exported id is kept before the reset because the save fills in the new
                    // id that goes into the map.
                    int currentId = popupConnectFactor.Id;
                    popupConnectFactor.Id = 0;
                    popupConnectFactor.TenantId = TargetTenantId;
                    ConfigurationService.SavePopUpConnectFactor(popupConnectFactor);
                    factorIdMapping[currentId] = popupConnectFactor.Id;
                    ThrowOnCancel();
                }
                foreach (PopupConnectRule popupConnectRule in popupConnectRules)
                {
                    int currentId = popupConnectRule.Id;
                    popupConnectRule.Id = 0;
                    popupConnectRule.TenantId = TargetTenantId;
                    // Both lookups leave a value as exported when no mapping exists, for example
                    // every group hash when CreateNewHashes is false.
                    if (groupHashMapping.ContainsKey(popupConnectRule.GroupHash))
                    {
                        popupConnectRule.GroupHash = groupHashMapping[popupConnectRule.GroupHash];
                    }
                    if (factorIdMapping.ContainsKey(popupConnectRule.FactorId))
                    {
                        popupConnectRule.FactorId = factorIdMapping[popupConnectRule.FactorId];
                    }
                    ConfigurationService.SavePopUpConnectRule(popupConnectRule);
                    ruleIdMapping[currentId] = popupConnectRule.Id;
                    ThrowOnCancel();
                }
                InfoList.Add("INFO - Import PopupConnect settings - OK");
            }
            catch (Exception ex)
            {
                InfoList.Add(string.Format("WARN - Import PopupConnect settings failed: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Saves each template through the per-field SaveTemplate overload with the remapped group
        /// id. LoadTemplates throws when Templates.xml is absent, which ends this section with a
        /// WARN even when only EmailTemplates.xml was exported.
        /// </summary>
        public void ImportTemplates()
        {
            try
            {
                IEnumerable<TenantTemplate> templates = LoadTemplates();
                foreach (TenantTemplate template in templates)
                {
                    template.Id = 0;
                    template.TenantId = TargetTenantId;
                    // Group ids without a mapping keep their exported value.
                    if (groupIdMapping.ContainsKey(template.GroupId))
                    {
                        template.GroupId = groupIdMapping[template.GroupId];
                    }
                    ConfigurationService.SaveTemplate(TargetTenantId, template.TemplateType, template.Template, template.GroupId);
                    ThrowOnCancel();
                }
                InfoList.Add("INFO - Import Templates - OK");
            }
            catch (Exception ex)
            {
                InfoList.Add(string.Format("WARN - Import Templates failed: {0}", ex.Message));
            }
        }
        /// <summary>
        /// Same flow as ImportTemplates for email templates, but saving the whole object; group ids
        /// without a mapping stay as exported.
        /// </summary>
        public void ImportEmailTemplates()
        {
            try
            {
                IEnumerable<TenantEmailTemplate> templates = LoadEmailTemplates();
                foreach (TenantEmailTemplate template in templates)
                {
                    template.Id = 0;
                    template.TenantId = TargetTenantId;
                    if (groupIdMapping.ContainsKey(template.GroupId))
                    {
                        template.GroupId = groupIdMapping[template.GroupId];
                    }
                    ConfigurationService.SaveEmailTemplate(template);
                    ThrowOnCancel();
                }
                InfoList.Add("INFO - Import Email Templates - OK");
            }
            catch (Exception ex)
            {
                InfoList.Add(string.Format("WARN - Import Email Templates failed: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Modules are matched by name to modules already on the server, and the tenant module
        /// takes that module's id; names without a match are logged and skipped. The server's
        /// module list is materialized once with ToList before the loop.
        /// </summary>
        public void ImportModules()
        {
            try
            {
                IEnumerable<TenantModule> modules = LoadModules();
                IEnumerable<Module> existingModules = ConfigurationService.GetModules(new ModuleQuery()).ToList();
                foreach (TenantModule module in modules)
                {
                    module.Id = 0;
                    module.TenantId = TargetTenantId;
                    // Name matching is exact and case-sensitive; the first existing module with
                    // that name is used.
                    Module mod = existingModules.FirstOrDefault(m => m.Name == module.Name);
                    if (mod != null)
                    {
                        module.ModuleId = mod.Id;
                        ConfigurationService.SaveTenantModule(module);
                    }
                    else
                    {
                        InfoList.Add(string.Format("WARN - Could not find Module '{0}', skipped this entry", module.Name));
                    }
                    ThrowOnCancel();
                }
                InfoList.Add("INFO - Import Modules - OK");
            }
            catch (Exception ex)
            {
                InfoList.Add(string.Format("WARN - Import Modules failed: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Servers are shared between tenants: an exported server that matches an existing one of
        /// the same type on name, application, host, host2, port and protocol is only mapped to the
        /// new tenant; otherwise it is created and then mapped.
        /// </summary>
        public void ImportServers()
        {
            try
            {
                IEnumerable<Server> servers = LoadServers();
                foreach (Server server in servers)
                {
                    server.Id = 0;
                    // Existing servers are fetched again for each exported server, filtered by
                    // that server's type.
                    IEnumerable<Server> existingServers = ConfigurationService.GetServers(new ServerQuery { ServerType = server.Type });
                    Server existing = existingServers.FirstOrDefault(s => s.Name == server.Name && s.Application == server.Application && s.Host == server.Host && s.Host2 == server.Host2 && s.Port == server.Port && s.Protocol == server.Protocol);
                    if (existing != null)
                    {
                        InfoList.Add(string.Format("WARN - Skipped importing Server '{0}', using existing one with ID {1}", server.Name, existing.Id));
                        ConfigurationService.AddServerMapping(TargetTenantId, existing.Id);
                    }
                    else
                    {
                        ConfigurationService.SaveServer(server);
                        ConfigurationService.AddServerMapping(TargetTenantId, server.Id);
                    }
                    ThrowOnCancel();
                }
                InfoList.Add("INFO - Import Servers - OK");
            }
            catch (Exception ex)
            {
                InfoList.Add(string.Format("WARN - Import Servers failed: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Saves roles and applies their exported rights. Rights are keyed by the exported role id,
        /// and roles the server did not save are logged and left out of roleIdMapping.
        /// </summary>
        public void ImportRoles()
        {
            try
            {
                IEnumerable<Role> roles = LoadRoles();
                Dictionary<int, RoleRights> roleRights = LoadRoleRights();

                foreach (Role role in roles)
                {
                    int currentRoleId = role.Id;
                    role.Id = 0;
                    role.TenantId = TargetTenantId;
                    SecurityService.SaveRole(role);
                    if (role.Id == 0)
                    {
                        InfoList.Add(string.Format("WARN - Role '{0}' was not imported, check Server-Log", role.Name));
                    }
                    else
                    {
                        roleIdMapping.Add(currentRoleId, role.Id);
                        // Rights are optional: a role with no entry in RoleRights.xml is saved
                        // without a rights update.
                        if (roleRights.ContainsKey(currentRoleId))
                        {
                            SecurityService.UpdateRoleRights(role.Id, roleRights[currentRoleId], null);
                        }
                    }
                    ThrowOnCancel();
                }
                InfoList.Add("INFO - Import Roles - OK");
            }
            catch (Exception ex)
            {
                InfoList.Add(string.Format("WARN - Import Roles failed: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Reads TenantLocalization.csv into a DataTable and saves one locale item per row for the
        /// target tenant. An absent file returns without any log line; a failing row is counted and
        /// logged without stopping the loop, and the final message reports the count.
        /// </summary>
        public void ImportTenantLocalization()
        {
            try
            {
                // The CSV is read as text with the system default encoding and parsed by
                // DataTableConverter.
                string text = LoadCsvData("TenantLocalization");
                if (text == null)
                {
                    return;
                }
                DataTable dt = DataTableConverter.ConvertToDataTable(text);
                int totalRows = dt.Rows.Count;
                int currentRow = 0;
                int errorCount = 0;
                foreach (DataRow row in dt.Rows)
                {
                    try
                    {
                        // Cells are read with as string, so a null or non-string value yields null
                        // instead of an exception; a column absent from the table throws, which
                        // the row catch records.
                        TenantLocaleItem item = new TenantLocaleItem
                            {
                                TenantId = TargetTenantId,
                                Name = row["name"] as string,
                                Locale = row["locale"] as string,
                                Module = row["module"] as string,
                                Value = row["localevalue"] as string
                            };
                        ConfigurationService.SaveTenantLocalization(item);
                    }
                    catch (Exception ex)
                    {
                        // Row failures raise errorCount so the summary reports a WARN count
                        // instead of OK.
                        errorCount++;
                        InfoList.Add(string.Format("WARN - Skipped Tenant locale item '{0}' for Module '{1}: {2}", row["name"], row["module"], ex.Message));
                    }
                    ++currentRow;
                    // Progress shows rows handled so far, for example 3 / 120 after the third row,
                    // whether or not that row failed.
                    View.ProgressLabel = string.Format("Insert TenantLocalization - {0} / {1}", currentRow, totalRows);
                }
                if (errorCount == 0)
                {
                    InfoList.Add("INFO - Import Localization - OK");
                }
                else
                {
                    InfoList.Add(string.Format("WARN - Import Localization completed with {0} warnings", errorCount));
                }
            }
            catch (Exception ex)
            {
                InfoList.Add(string.Format("WARN - Import Localization failed: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Imports video ident settings in dependency order: reasons, abort reasons, ID cards with
        /// their covering images, items and validation data, then processes that refer to all of
        /// these, and finally localization keys that embed old ids. Each level keeps its own
        /// old-to-new id map. Media items in the target !videoident! category are renamed so the
        /// ids in their names match the new card, covering and item ids.
        /// </summary>
        public void ImportVideoIdent()
        {
            try
            {
                // Looked up in the target tenant, so the !videoident! media must already be
                // imported by ImportMediathek; when the category is absent every media rename
                // below is skipped.
                MediaCategory videoIdentCategory = MediaService.GetCategoriesByTenantId(TargetTenantId).FirstOrDefault(c => c.Name.Equals("!videoident!"));
                List<MediaItemView> videoIdentMedia = videoIdentCategory != null
                                                          ? MediaService.LoadMediaItems(new MediaQuery { CategoryId = videoIdentCategory.Id, TenantId = TargetTenantId }).ToList()
                                                          : new List<MediaItemView>();
                Dictionary<int, int> reasonIdMap = new Dictionary<int, int>();
                List<Reason> existingReasons = ConfigurationService.GetReasons(TargetTenantId).ToList();
                IEnumerable<Reason> idReasons = LoadIdCardReasons();
                // Reasons whose name already exists in the target tenant are skipped and get no
                // entry in reasonIdMap, so processes that refer to them later log them as not
                // found.
                foreach (Reason reason in idReasons)
                {
                    bool sameNameExist = existingReasons.Any(r => r.Name.Equals(reason.Name));
                    if (sameNameExist)
                    {
                        InfoList.Add(string.Format("Skipped IdCard Reason '{0}' because a Reason with the same name already exist", reason.Name));
                        continue;
                    }
                    int origReasonId = reason.Id;
                    reason.Id = 0;
                    reason.TenantId = TargetTenantId;
                    ConfigurationService.SaveReason(reason);
                    // reasonIdMap uses the indexer, so a repeated exported id overwrites instead
                    // of throwing.
                    reasonIdMap[origReasonId] = reason.Id;

                    // Group files are keyed by the exported reason id, hence origReasonId.
                    List<int> reasonGroups = LoadIdCardReasonGroups(origReasonId).ToList();
                    if (reasonGroups.Any())
                    {
                        // Translates group ids in place and removes those without a mapping; the
                        // i-- keeps the index on the element that moved into the removed slot. For
                        // [3, 8, 5] with 8 unmapped, 8 is removed at i = 1, i drops to 0 and
                        // returns to 1, and 5 is checked next.
                        for (int i = 0; i < reasonGroups.Count; i++)
                        {
                            int gid;
                            if (groupIdMapping.TryGetValue(reasonGroups[i], out gid))
                            {
                                reasonGroups[i] = gid;
                            }
                            else
                            {
                                InfoList.Add(string.Format("Did not find imported Group '{0}' for IdCardReason '{1}'", reasonGroups[i], reason.Name));
                                reasonGroups.RemoveAt(i);
                                i--;
                            }
                        }
                        ConfigurationService.SaveReasonGroups(reason.Id, reasonGroups.ToArray(), new int[0]);
                    }
                }
                ThrowOnCancel();
                Dictionary<int, int> arIdMap = new Dictionary<int, int>();
                List<AbortReason> existingAbortReasons = ConfigurationService.GetAbortReasons(TargetTenantId).ToList();
                IEnumerable<AbortReason> idAbortReasons = LoadIdCardAbortReasons();
                // Handled like the reasons above: same-name abort reasons are skipped and left out
                // of arIdMap, the rest are saved and their group lists remapped the same way.
                foreach (AbortReason abortReason in idAbortReasons)
                {
                    bool sameNameExist = existingAbortReasons.Any(r => r.Name.Equals(abortReason.Name));
                    if (sameNameExist)
                    {
                        InfoList.Add(string.Format("Skipped IdCard AbortReason '{0}' because a Reason with the same name already exist", abortReason.Name));
                        continue;
                    }
                    int origArId = abortReason.Id;
                    abortReason.Id = 0;
                    abortReason.TenantId = TargetTenantId;
                    ConfigurationService.SaveAbortReason(abortReason);
                    arIdMap[origArId] = abortReason.Id;

                    List<int> abGroups = LoadIdCardAbortReasonGroups(origArId).ToList();
                    if (abGroups.Any())
                    {
                        for (int i = 0; i < abGroups.Count; i++)
                        {
                            int gid;
                            if (groupIdMapping.TryGetValue(abGroups[i], out gid))
                            {
                                abGroups[i] = gid;
                            }
                            else
                            {
                                InfoList.Add(string.Format("Did not find imported Group '{0}' for IdCardAbortReason '{1}'", abGroups[i], abortReason.Name));
                                abGroups.RemoveAt(i);
                                i--;
                            }
                        }
                        ConfigurationService.SaveAbortReasonGroups(abortReason.Id, abGroups.ToArray(), new int[0]);
                    }
                }
                ThrowOnCancel();
                Dictionary<int, int> cardIdMap = new Dictionary<int, int>();
                Dictionary<int, int> cardItemIdMap = new Dictionary<int, int>();
                Dictionary<int, int> coveringIdMap = new Dictionary<int, int>();
                Dictionary<int, int> cardDataIdMap = new Dictionary<int, int>();
                List<IdCard> existingCards = ConfigurationService.GetIdCards(TargetTenantId).ToList();
                IEnumerable<IdCard> idCards = LoadIdCards();
                // A card with the same name in the target tenant is reused instead of created:
                // card switches to the existing object, and cardIdMap then maps the exported id to
                // the existing card's id, so coverings, items and processes attach to it.
                foreach (IdCard importCard in idCards)
                {
                    IdCard card = importCard;
                    int oldCardId = card.Id;
                    card.Id = 0;
                    card.TenantId = TargetTenantId;

                    // Existing cards are matched by exact, case-sensitive name.
                    IdCard existing = existingCards.FirstOrDefault(c => c.Name.Equals(card.Name));
                    if (existing != null)
                    {
                        card = existing;
                        InfoList.Add(string.Format("Importing into existing IdCard '{0}'", card.Name));
                    }
                    else
                    {
                        ConfigurationService.SaveIdCard(card);
                    }
                    cardIdMap[oldCardId] = card.Id;

                    // Card groups come from the file named after the exported card id; unmapped
                    // groups are logged and dropped with the same index step as the reason groups.
                    List<int> idCardGroups = LoadIdCardGroups(oldCardId).ToList();
                    if (idCardGroups.Any())
                    {
                        for(int i = 0; i < idCardGroups.Count; i++)
                        {
                            int gid;
                            if (groupIdMapping.TryGetValue(idCardGroups[i], out gid))
                            {
                                idCardGroups[i] = gid;
                            }
                            else
                            {
                                InfoList.Add(string.Format("Did not find imported Group '{0}' for IdCard '{1}'", idCardGroups[i], card.Name));
                                idCardGroups.RemoveAt(i);
                                i--;
                            }
                        }
                        ConfigurationService.SaveCardGroups(card.Id, idCardGroups.ToArray(), new int[0]);
                    }

                    // Renames the card's media from the exported card id to the saved one: with
                    // hash H, exported id 12 and saved id 40, H_IdCardId12 becomes H_IdCardId40
                    // and H_IdCardIdnumber12 becomes H_IdCardIdnumber40. The search ignores case.
                    if (videoIdentCategory != null)
                    {
                        string[] pattern = new[] { "{0}_IdCardId{1}", "{0}_IdCardIdnumber{1}"};
                        foreach (string s in pattern)
                        {
                            string searchName = string.Format(s, ImportTenant.Hash, oldCardId);
                            // Names are searched with ImportTenant.Hash, matching the form
                            // ImportMediathek gives !videoident! items.
                            MediaItemView foundMedia = videoIdentMedia.FirstOrDefault(i => i.ItemName.Equals(searchName, StringComparison.OrdinalIgnoreCase));
                            if (foundMedia != null)
                            {
                                MediaItem overlayImage = MediaService.GetMediaItemById(foundMedia.ItemId);
                                if (overlayImage != null)
                                {
                                    string orgName = overlayImage.Name;
                                    // The new name uses the same pattern with card.Id, which for a
                                    // reused card is the existing card's id.
                                    overlayImage.Name = string.Format(s, ImportTenant.Hash, card.Id);
                                    MediaService.SaveMediaItem(overlayImage);
                                    InfoList.Add(string.Format("Renamed MediaItem '{0}' to '{1}'", orgName, overlayImage.Name));
                                }
                            }
                        }
                    }
                    ThrowOnCancel();

                    if (videoIdentCategory != null)
                    {
                        List<String> langCodes = ConfigurationService.GetListLocales(TargetTenantId).ToList();
                        string[] pattern = new[] { "{0}_IdCardId{1}_SECEX_{2}", "{0}_IdCardId{1}_SECOV_{2}" };
                        string[] pattern2 = new[] { "{0}_IdCardId{1}_SECEX_{2}_{3}", "{0}_IdCardId{1}_SECOV_{2}_{3}" };
                        // Walks the IdCardSecurityFeature values and, for those set on the card,
                        // renames the SECEX and SECOV media, first without a locale and then for
                        // each locale of the target tenant. The enum value formats as its name, so
                        // the names look like H_IdCardId12_SECEX_ followed by the feature name.
                        foreach (IdCardSecurityFeature feature in Enum.GetValues(typeof(IdCardSecurityFeature)))
                        {
                            // A feature is handled only when all of its bits are set in the card's
                            // SecurityFeatures.
                            if ((card.SecurityFeatures & feature) == feature)
                            {
                                foreach (string s in pattern)
                                {
                                    string searchName = string.Format(s, ImportTenant.Hash, oldCardId, feature);
                                    MediaItemView foundMedia = videoIdentMedia.FirstOrDefault(i => i.ItemName.Equals(searchName, StringComparison.OrdinalIgnoreCase));
                                    if (foundMedia != null)
                                    {
                                        MediaItem overlayImage = MediaService.GetMediaItemById(foundMedia.ItemId);
                                        if (overlayImage != null)
                                        {
                                            string orgName = overlayImage.Name;
                                            overlayImage.Name = string.Format(s, ImportTenant.Hash, card.Id, feature);
                                            MediaService.SaveMediaItem(overlayImage);
                                            InfoList.Add(string.Format("Renamed MediaItem '{0}' to '{1}'", orgName, overlayImage.Name));
                                        }
                                    }
                                }
                                // Locale variants put the locale before the feature, as in
                                // H_IdCardId12_SECEX_{locale}_{feature}, following the argument
                                // order hash, card id, locale, feature.
                                foreach (string locale in langCodes)
                                {
                                    foreach (string s in pattern2)
                                    {
                                        MediaItemView foundMedia = videoIdentMedia.FirstOrDefault(i => i.ItemName.Equals(string.Format(s, ImportTenant.Hash, oldCardId, locale, feature), StringComparison.OrdinalIgnoreCase));
                                        if (foundMedia != null)
                                        {
                                            MediaItem overlayImage = MediaService.GetMediaItemById(foundMedia.ItemId);
                                            if (overlayImage != null)
                                            {
                                                string orgName = overlayImage.Name;
                                                overlayImage.Name = string.Format(s, ImportTenant.Hash, card.Id, locale, feature);
                                                MediaService.SaveMediaItem(overlayImage);
                                                InfoList.Add(string.Format("Renamed MediaItem '{0}' to '{1}'", orgName, overlayImage.Name));
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Covering images use COVEX and COVOV names keyed by the covering id
                        // instead of a feature.
                        pattern = new[] { "{0}_IdCardId{1}_COVEX_{2}", "{0}_IdCardId{1}_COVOV_{2}" };
                        pattern2 = new[] { "{0}_IdCardId{1}_COVEX_{2}_{3}", "{0}_IdCardId{1}_COVOV_{2}_{3}" };
                        IEnumerable<IdCardCoveringImage> coveringImages = LoadIdCardCoveringImages(oldCardId);
                        // Each covering is first saved with Id 0 to obtain its new id, which the
                        // media renames below need; IdCardId is set to the card's id after that
                        // save, and the second save at the end of this loop writes it together
                        // with any Image or Overlay path found.
                        foreach (IdCardCoveringImage covering in coveringImages)
                        {
                            int oldCoveringId = covering.Id;
                            covering.Id = 0;
                            ConfigurationService.SaveIdCardCoveringImage(covering);
                            covering.IdCardId = card.Id;

                            // Tries the id-based name first; when no media item has it, falls back
                            // to a title-based name, using the Image form for the first pattern
                            // (COVEX) and the Overlay form for the second (COVOV).
                            foreach (string s in pattern)
                            {
                                string searchName = string.Format(s, ImportTenant.Hash, oldCardId, oldCoveringId);
                                MediaItemView foundMedia = videoIdentMedia.FirstOrDefault(i => i.ItemName.Equals(searchName, StringComparison.OrdinalIgnoreCase));
                                if (foundMedia != null)
                                {
                                    MediaItem overlayImage = MediaService.GetMediaItemById(foundMedia.ItemId);
                                    if (overlayImage != null)
                                    {
                                        string orgName = overlayImage.Name;
                                        overlayImage.Name = string.Format(s, ImportTenant.Hash, card.Id, covering.Id);
                                        MediaService.SaveMediaItem(overlayImage);
                                        InfoList.Add(string.Format("Renamed MediaItem '{0}' to '{1}'", orgName, overlayImage.Name));
                                    }
                                }
                                else
                                {
                                    string pattern3 = "";
                                    if (s == pattern[0])
                                    {
                                        pattern3 = "{0}_IdCardCoveringImage{1}_Image_{2}";
                                    }
                                    else
                                    {
                                        pattern3 = "{0}_IdCardCoveringImage{1}_Overlay_{2}";
                                    }
                                    searchName = string.Format(pattern3, ImportTenant.Hash, oldCardId, covering.Title);
                                    foundMedia = videoIdentMedia.FirstOrDefault(i => i.ItemName.Equals(searchName, StringComparison.OrdinalIgnoreCase));
                                    if (foundMedia != null)
                                    {
                                        MediaItem overlayImage = MediaService.GetMediaItemById(foundMedia.ItemId);
                                        if (overlayImage != null)
                                        {
                                            string orgName = overlayImage.Name;
                                            overlayImage.Name = string.Format(pattern3, ImportTenant.Hash, card.Id, covering.Title);
                                            MediaService.SaveMediaItem(overlayImage);
                                            InfoList.Add(string.Format("Renamed MediaItem '{0}' to '{1}'", orgName, overlayImage.Name));

                                            // After a title-based rename, the item's image file is
                                            // fetched and its download URL, with
                                            // MediaService.BaseUrl replaced by a slash, is stored
                                            // on the covering; if BaseUrl is B and the URL is B
                                            // followed by x/y, the stored path is /x/y.
                                            MediaBaseObject imageFile = MediaService.GetMediaItemFiles(new MediaQuery
                                            {
                                                TenantId = TargetTenantId,
                                                CategoryId = videoIdentCategory.Id,
                                                ItemId = overlayImage.Id,
                                                Type = MediaItemType.Image
                                            }).FirstOrDefault();
                                            if (imageFile != null)
                                            {
                                                string downloadUrl = MediaService.RequestDownload(imageFile, DownloadSource.All);
                                                // pattern3 decides the target field: the Overlay
                                                // form sets Overlay and the Image form sets Image.
                                                if (pattern3.Contains("_Overlay_"))
                                                {
                                                    covering.Overlay = downloadUrl.Replace(MediaService.BaseUrl, "/");
                                                }
                                                else
                                                {
                                                    covering.Image = downloadUrl.Replace(MediaService.BaseUrl, "/");
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Locale variants of covering media are renamed by exported covering
                            // id only; the title fallback applies just to the patterns without a
                            // locale.
                            foreach (string locale in langCodes)
                            {
                                foreach (string s in pattern2)
                                {
                                    MediaItemView foundMedia = videoIdentMedia.FirstOrDefault(i => i.ItemName.Equals(string.Format(s, ImportTenant.Hash, oldCardId, locale, oldCoveringId), StringComparison.OrdinalIgnoreCase));
                                    if (foundMedia != null)
                                    {
                                        MediaItem overlayImage = MediaService.GetMediaItemById(foundMedia.ItemId);
                                        if (overlayImage != null)
                                        {
                                            string orgName = overlayImage.Name;
                                            overlayImage.Name = string.Format(s, ImportTenant.Hash, card.Id, locale, covering.Id);
                                            MediaService.SaveMediaItem(overlayImage);
                                            InfoList.Add(string.Format("Renamed MediaItem '{0}' to '{1}'", orgName, overlayImage.Name));
                                        }
                                    }
                                }
                            }
                            // Second save of the covering, now carrying the card id and any Image
                            // or Overlay path.
                            ConfigurationService.SaveIdCardCoveringImage(covering);
                            // Indexer assignment, so a repeated exported covering id keeps the
                            // last saved id.
                            coveringIdMap[oldCoveringId] = covering.Id;
                        }
                    }
                    ThrowOnCancel();

                    // Items already under the target card are loaded so an item with the same name
                    // is filled instead of duplicated; the list is taken once before any imported
                    // item is saved.
                    List<IdCardItem> existingCardItems = ConfigurationService.GetIdCardItems(card.Id).ToList();
                    IEnumerable<IdCardItem> cardItems = LoadIdCardItems(oldCardId);
                    foreach (IdCardItem importItem in cardItems)
                    {
                        IdCardItem cardItem = importItem;
                        int oldCardItemId = cardItem.Id;
                        cardItem.Id = 0;
                        cardItem.IdCardId = card.Id;

                        // On a name match cardItem switches to the existing item, so the save
                        // below updates it and the map points at its id.
                        IdCardItem existingItem = existingCardItems.FirstOrDefault(ci => ci.Name.Equals(cardItem.Name));
                        if (existingItem != null)
                        {
                            cardItem = existingItem;
                            InfoList.Add(string.Format("Importing into existing CardItem '{0}' of IdCard '{1}'", cardItem.Name, card.Name));
                        }
                        List<int> idCardItemGroups = LoadIdCardItemGroups(oldCardItemId).ToList();
                        if (idCardItemGroups.Any())
                        {
                            for (int i = 0; i < idCardItemGroups.Count; i++)
                            {
                                int gid;
                                if (groupIdMapping.TryGetValue(idCardItemGroups[i], out gid))
                                {
                                    idCardItemGroups[i] = gid;
                                }
                                else
                                {
                                    InfoList.Add(string.Format("Did not find imported Group '{0}' for IdCardItem '{1}', IdCard '{2}'", idCardItemGroups[i], cardItem.Name, card.Name));
                                    idCardItemGroups.RemoveAt(i);
                                    i--;
                                }
                            }
                            ConfigurationService.SaveCardItemGroups(cardItem.Id, idCardItemGroups.ToArray(), new int[0]);
                        }

                        // Renames the item's Image and Overlay media, whose names embed the card
                        // id and item name, and stores the relative download path of the image
                        // file on the item the same way as for coverings.
                        if (videoIdentCategory != null)
                        {
                            string[] pattern = new[] { "{0}_IdCardId{1}_Image_{2}", "{0}_IdCardId{1}_Overlay_{2}" };
                            foreach (string s in pattern)
                            {
                                string searchName = string.Format(s, ImportTenant.Hash, oldCardId, cardItem.Name);
                                MediaItemView foundMedia = videoIdentMedia.FirstOrDefault(i => i.ItemName.Equals(searchName, StringComparison.OrdinalIgnoreCase));
                                if (foundMedia != null)
                                {
                                    MediaItem overlayImage = MediaService.GetMediaItemById(foundMedia.ItemId);
                                    if (overlayImage != null)
                                    {
                                        string orgName = overlayImage.Name;
                                        overlayImage.Name = string.Format(s, ImportTenant.Hash, card.Id, cardItem.Name);
                                        MediaService.SaveMediaItem(overlayImage);
                                        InfoList.Add(string.Format("Renamed MediaItem '{0}' to '{1}'", orgName, overlayImage.Name));

                                        MediaBaseObject imageFile = MediaService.GetMediaItemFiles(new MediaQuery
                                        {
                                            TenantId = TargetTenantId,
                                            CategoryId = videoIdentCategory.Id,
                                            ItemId = overlayImage.Id,
                                            Type = MediaItemType.Image
                                        }).FirstOrDefault();
                                        if (imageFile != null)
                                        {
                                            string downloadUrl = MediaService.RequestDownload(imageFile, DownloadSource.All);
                                            if (s.Contains("_Overlay_"))
                                            {
                                                cardItem.Overlay = downloadUrl.Replace(MediaService.BaseUrl, "/");
                                            }
                                            else
                                            {
                                                cardItem.Image = downloadUrl.Replace(MediaService.BaseUrl, "/");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Saves the item after its media paths are set; cardItemIdMap links the
                        // exported item id to the saved id for the localization pass.
                        ConfigurationService.SaveIdCardItem(cardItem);
                        cardItemIdMap[oldCardItemId] = cardItem.Id;
                        ThrowOnCancel();

                        // Validation data already present under the item with the same name is
                        // skipped; new data is saved under the saved item's id and mapped.
                        List<IdCardData> existingData = ConfigurationService.GetIdCardData(cardItem.Id).ToList();
                        IEnumerable<IdCardData> cardDatas = LoadIdCardDatas(oldCardItemId);
                        foreach (IdCardData data in cardDatas)
                        {
                            if (existingData.Any(d => d.Name == data.Name))
                            {
                                InfoList.Add(string.Format("ID Card '{0}', Item '{1}': Skipped validation item '{2}' because an item with the same name already exist", importCard.Name, cardItem.Name, data.Name));
                                continue;
                            }
                            int oldDataId = data.Id;
                            data.Id = 0;
                            data.IdCardItemId = cardItem.Id;
                            ConfigurationService.SaveIdCardData(data);
                            cardDataIdMap[oldDataId] = data.Id;
                            ThrowOnCancel();
                        }
                    }
                }
                ThrowOnCancel();

                // Processes come last among the video ident objects because their reasons, abort
                // reasons, cards and groups must already be in the id maps.
                Dictionary<int, int> processIdMap = new Dictionary<int, int>();
                List<VideoIdentProcess> processes = LoadVideoIdentProcesses().ToList();
                if (processes.Any())
                {
                    List<VideoIdentProcess> existingProcesses = ConfigurationService.GetVideoIdentProcesses(TargetTenantId).ToList();
                    foreach (VideoIdentProcess process in processes)
                    {
                        // Same-name processes in the target tenant are skipped entirely, with no
                        // relations saved and no entry in processIdMap.
                        if (existingProcesses.Any(p => p.Name.Equals(process.Name)))
                        {
                            InfoList.Add(string.Format("Skipped import of VideoIdent Process '{0}' because a process with the same name already exist", process.Name));
                            continue;
                        }

                        // The related id lists are loaded while process.Id still holds the
                        // exported id, since their files are named after it; the id is reset only
                        // afterwards.
                        IEnumerable<int> abortReasons = LoadVideoIdentProcessAbortReasons(process.Id);
                        IEnumerable<int> cards = LoadVideoIdentProcessCards(process.Id);
                        IEnumerable<VideoIdentProcessGroup> groups = LoadVideoIdentProcessGroups(process.Id);
                        IEnumerable<int> videoIdentProcessReasons = LoadVideoIdentProcessReasons(process.Id);
                        int oldProcessId = process.Id;
                        process.Id = 0;
                        process.TenantId = TargetTenantId;
                        ConfigurationService.SaveVideoIdentProcess(process);
                        // One list is reused for the four relations and cleared between them; each
                        // exported id is translated through its map, and ids without an entry,
                        // such as same-name reasons skipped above, are logged and left out.
                        List<int> ids = new List<int>();
                        foreach (int code in abortReasons)
                        {
                            int destId;
                            if (arIdMap.TryGetValue(code, out destId))
                            {
                                ids.Add(destId);
                            }
                            else
                            {
                                InfoList.Add(string.Format("AbortReason '{0}' for VideoIdent Process '{1}' not found", code, process.Name));
                            }
                        }
                        // processIdMap is filled only for saved processes, so localization keys of
                        // skipped processes keep their old ids.
                        ConfigurationService.SaveVideoIdentProcessAbortReasons(process, ids.ToArray(), new int[0]);
                        processIdMap[oldProcessId] = process.Id;
                        ids.Clear();
                        foreach (int code in cards)
                        {
                            int destId;
                            if (cardIdMap.TryGetValue(code, out destId))
                            {
                                ids.Add(destId);
                            }
                            else
                            {
                                InfoList.Add(string.Format("IdCard '{0}' for VideoIdent Process '{1} not found", code, process.Name));
                            }
                        }
                        ConfigurationService.SaveVideoIdentProcessCards(process, ids.ToArray(), new int[0]);
                        ids.Clear();
                        foreach (VideoIdentProcessGroup group in groups)
                        {
                            int destId;
                            if (groupIdMapping.TryGetValue(group.GroupId, out destId))
                            {
                                ids.Add(destId);
                            }
                            else
                            {
                                InfoList.Add(string.Format("Group '{0}' for VideoIdent Process '{1}' not found", group.GroupId, process.Name));
                            }
                        }
                        ConfigurationService.SaveVideoIdentProcessGroups(process.Id, ids.ToArray(), new int[0]);
                        ids.Clear();
                        foreach (int code in videoIdentProcessReasons)
                        {
                            int destId;
                            if (reasonIdMap.TryGetValue(code, out destId))
                            {
                                ids.Add(destId);
                            }
                            else
                            {
                                InfoList.Add(string.Format("Process Reason '{0}' for VideoIdent Process '{1}' not found", code, process.Name));
                            }
                        }
                        ConfigurationService.SaveVideoIdentProcessReasons(process, ids.ToArray(), new int[0]);
                    }
                    ThrowOnCancel();
                }

                // Localization keys of the video ident module embed object ids, such as
                // CardName_12; each such key is renamed to the new id, CardName_40, and saved.
                // Only localizations already stored for the target tenant are found, so
                // ImportTenantLocalization must have run earlier.
                LocalizationQuery query = new LocalizationQuery { Module = "pv_ModVideoIdent" };
                List<TenantLocaleItem> locales = ConfigurationService.GetTenantLocalizations(TargetTenantId, query).ToList();

                // The same rename is repeated below for item, covering, data, reason, abort reason
                // and process keys, each with its own prefix and map.
                foreach (KeyValuePair<int, int> pair in cardIdMap)
                {
                    int orgId = pair.Key;
                    Func<TenantLocaleItem, bool> cardNameQuery = item => item.Name.Equals("CardName_" + orgId);
                    foreach (TenantLocaleItem cardNameTranslation in locales.Where(cardNameQuery))
                    {
                        if (cardNameTranslation != null)
                        {
                            // The item objects in locales are renamed in place and saved, once for
                            // each locale that has the key.
                            cardNameTranslation.Name = "CardName_" + pair.Value;
                            ConfigurationService.SaveTenantLocalization(cardNameTranslation);
                        }
                    }
                }
                foreach (KeyValuePair<int, int> pair in cardItemIdMap)
                {
                    int orgId = pair.Key;
                    Func<TenantLocaleItem, bool> cardItemQuery = item => item.Name.Equals("CardItemName_" + orgId);
                    foreach (TenantLocaleItem translation in locales.Where(cardItemQuery))
                    {
                        if (translation != null)
                        {
                            translation.Name = "CardItemName_" + pair.Value;
                            ConfigurationService.SaveTenantLocalization(translation);
                        }
                    }
                }
                foreach (KeyValuePair<int, int> pair in coveringIdMap)
                {
                    int orgId = pair.Key;
                    Func<TenantLocaleItem, bool> coveringIdQuery = item => item.Name.Equals("CoveringImageName_" + orgId);
                    foreach (TenantLocaleItem translation in locales.Where(coveringIdQuery))
                    {
                        if (translation != null)
                        {
                            translation.Name = "CoveringImageName_" + pair.Value;
                            ConfigurationService.SaveTenantLocalization(translation);
                        }
                    }
                }
                foreach (KeyValuePair<int, int> pair in cardDataIdMap)
                {
                    int orgId = pair.Key;
                    Func<TenantLocaleItem, bool> cardDataIdQuery = item => item.Name.Equals("CardData_" + orgId);
                    foreach (TenantLocaleItem translation in locales.Where(cardDataIdQuery))
                    {
                        if (translation != null)
                        {
                            translation.Name = "CardData_" + pair.Value;
                            ConfigurationService.SaveTenantLocalization(translation);
                        }
                    }
                }
                foreach (KeyValuePair<int, int> pair in reasonIdMap)
                {
                    int orgId = pair.Key;
                    Func<TenantLocaleItem, bool> reasonQuery = item => item.Name.Equals("Reason_" + orgId);
                    foreach (TenantLocaleItem translation in locales.Where(reasonQuery))
                    {
                        if (translation != null)
                        {
                            translation.Name = "Reason_" + pair.Value;
                            ConfigurationService.SaveTenantLocalization(translation);
                        }
                    }
                }
                foreach (KeyValuePair<int, int> pair in arIdMap)
                {
                    int orgId = pair.Key;
                    Func<TenantLocaleItem, bool> abortReasonQuery = item => item.Name.Equals("AbortReason_" + orgId);
                    foreach (TenantLocaleItem translation in locales.Where(abortReasonQuery))
                    {
                        if (translation != null)
                        {
                            translation.Name = "AbortReason_" + pair.Value;
                            ConfigurationService.SaveTenantLocalization(translation);
                        }
                    }
                }
                foreach (KeyValuePair<int, int> pair in processIdMap)
                {
                    int orgId = pair.Key;
                    Func<TenantLocaleItem, bool> processNameQuery = item => item.Name.Equals("ProcessName_" + orgId);
                    foreach (TenantLocaleItem translation in locales.Where(processNameQuery))
                    {
                        if (translation != null)
                        {
                            translation.Name = "ProcessName_" + pair.Value;
                            ConfigurationService.SaveTenantLocalization(translation);
                        }
                    }
                }
                InfoList.Add("INFO - Import Video Ident settings - OK");
            }
            catch (Exception ex)
            {
                InfoList.Add(string.Format("WARN - Import Video Ident settings failed: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Imports text block categories level by level so each parent is saved, and has its new
        /// id, before its children. remaining starts with the root categories; after each category
        /// is saved its children get ParentId set to the new id and join the next level. A category
        /// whose ParentId matches no exported category is never reached.
        /// </summary>
        public void ImportTextBlocks()
        {
            try
            {
                List<TextBlockCategory> all = LoadTextBlockCategories().ToList();
                // Only categories with ParentId 0 start the walk.
                List<TextBlockCategory> remaining = all.Where(c => c.ParentId == 0).ToList();
                // Children are indexed by the exported parent id before any id is reset, because
                // saving changes Id on these same objects.
                Dictionary<int, IEnumerable<TextBlockCategory>> childrenByParentId = new Dictionary<int, IEnumerable<TextBlockCategory>>();
                foreach (TextBlockCategory category in all)
                {
                    List<TextBlockCategory> children = all.Where(c => c.ParentId == category.Id).ToList();
                    if (children.Any())
                    {
                        childrenByParentId.Add(category.Id, children);
                    }
                    ThrowOnCancel();
                }

                while (remaining.Any())
                {
                    List<TextBlockCategory> newRemaining = new List<TextBlockCategory>();
                    foreach (TextBlockCategory textBlockCategory in remaining)
                    {
                        int currentId = textBlockCategory.Id;
                        textBlockCategory.Id = 0;
                        textBlockCategory.TenantId = TargetTenantId;
                        // The save leaves the new id on textBlockCategory, which is then used for
                        // items, group states and children.
                        ConfigurationService.SaveTextBlockCategory(textBlockCategory);
                        ThrowOnCancel();

                        // Items and group states are read from files named after the exported
                        // category id, so currentId is kept from before the reset.
                        IEnumerable<TextBlockItem> items = LoadTextBlockItems(currentId);
                        foreach (TextBlockItem item in items)
                        {
                            item.Id = 0;
                            item.CategoryId = textBlockCategory.Id;
                            ConfigurationService.SaveTextBlockItem(item);
                            ThrowOnCancel();
                        }

                        // Group states are remapped and written as one set for the category; group
                        // ids without a mapping stay as exported.
                        List<TextBlockCategoryGroup> groupStates = LoadTextBlockCategoryGroups(currentId).ToList();
                        if (groupStates.Any())
                        {
                            foreach (TextBlockCategoryGroup state in groupStates)
                            {
                                state.Id = 0;
                                state.CategoryId = textBlockCategory.Id;
                                if (groupIdMapping.ContainsKey(state.GroupId))
                                {
                                    state.GroupId = groupIdMapping[state.GroupId];
                                }
                            }
                            ConfigurationService.SetTextBlockCategoryGroupsByCategoryId(textBlockCategory.Id, groupStates);
                        }

                        // Children are found by the exported id and given the new parent id before
                        // they are saved on the next pass.
                        if (childrenByParentId.ContainsKey(currentId))
                        {
                            List<TextBlockCategory> nextLevel = childrenByParentId[currentId].ToList();
                            foreach (TextBlockCategory category in nextLevel)
                            {
                                category.ParentId = textBlockCategory.Id;
                            }
                            newRemaining.AddRange(nextLevel);
                        }
                        ThrowOnCancel();
                    }
                    remaining = newRemaining;
                }
                InfoList.Add("INFO - Import Text Blocks - OK");
            }
            catch (Exception ex)
            {
                InfoList.Add(string.Format("WARN - Import Text Blocks failed: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Saves WhatsApp numbers and Facebook pages for the target tenant; AssignedGroup holds a
        /// group hash and is rewritten only when CreateNewHashes filled groupHashMapping. Absent
        /// files load as empty arrays, so this section can report OK with nothing imported.
        /// </summary>
        public void ImportSocialMedia()
        {
            try
            {
                IEnumerable<WhatsAppNumber> whatsAppNumbers = LoadWhatsAppNumbers();
                foreach (WhatsAppNumber whatsAppNumber in whatsAppNumbers)
                {
                    whatsAppNumber.Id = 0;
                    whatsAppNumber.TenantId = TargetTenantId;
                    if (groupHashMapping.ContainsKey(whatsAppNumber.AssignedGroup))
                    {
                        whatsAppNumber.AssignedGroup = groupHashMapping[whatsAppNumber.AssignedGroup];
                    }
                    ConfigurationService.SaveWhatsAppNumber(whatsAppNumber);
                    ThrowOnCancel();
                }
                IEnumerable<FacebookPage> facebookPages = LoadFacebookPages();
                foreach (FacebookPage facebookPage in facebookPages)
                {
                    facebookPage.Id = 0;
                    facebookPage.TenantId = TargetTenantId;
                    if (groupHashMapping.ContainsKey(facebookPage.AssignedGroup))
                    {
                        facebookPage.AssignedGroup = groupHashMapping[facebookPage.AssignedGroup];
                    }
                    ConfigurationService.SaveFacebookPage(facebookPage);
                    ThrowOnCancel();
                }
                InfoList.Add("INFO - Import Social Media settings - OK");
            }
            catch (Exception ex)
            {
                InfoList.Add(string.Format("WARN - Import Social Media settings failed: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Saves chat transcript settings; a null or empty GroupHash is left as is, and a known
        /// hash is replaced by the new group hash.
        /// </summary>
        public void ImportChatTranscripts()
        {
            try
            {
                IEnumerable<ChatTranscriptConfiguration> transcripts = LoadChatTranscripts();
                foreach (ChatTranscriptConfiguration transcript in transcripts)
                {
                    transcript.Id = 0;
                    transcript.TenantId = TargetTenantId;
                    if (!string.IsNullOrEmpty(transcript.GroupHash) && groupHashMapping.ContainsKey(transcript.GroupHash))
                    {
                        transcript.GroupHash = groupHashMapping[transcript.GroupHash];
                    }
                    ConfigurationService.SaveChatTranscriptConfiguration(transcript);
                    ThrowOnCancel();
                }
                InfoList.Add("INFO - Import Chat Transcript settings - OK");
            }
            catch (Exception ex)
            {
                InfoList.Add(string.Format("WARN - Import Chat Transcript settings failed: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Imports filled pre-surveys and post-surveys from CSV in two independent try blocks, so a
        /// failure in one still lets the other run. For each kind, the survey table gets the target
        /// tenant id and remapped references, survey GUIDs are optionally replaced in both tables,
        /// and both tables are sent to the server in chunks.
        /// </summary>
        public void ImportSurveys()
        {
            string surveyCsv, surveyFieldCsv;
            try
            {
                LoadSurveys("FilledPreSurvey", out surveyCsv, out surveyFieldCsv);
                // Both files must be present; if either is absent nothing is inserted, and the
                // section still logs its OK line.
                if (surveyCsv != null && surveyFieldCsv != null)
                {
                    DataTable csvTable = DataTableConverter.ConvertToDataTable(surveyCsv);
                    DataTable csvTableField = DataTableConverter.ConvertToDataTable(surveyFieldCsv);

                    // tenantid, when present, is overwritten in every survey row; the field table
                    // is not given a tenant id.
                    ChangeCsvFieldValue(csvTable, "tenantid", TargetTenantId.ToString(CultureInfo.InvariantCulture));
                    View.ProgressLabel = "PreSurvey: Replace Agent Hashes...";
                    // The targethash column may hold a user or a group hash, so both mappings are
                    // applied, without a done set.
                    foreach (var pair in userHashMapping)
                    {
                        ReplaceValues(csvTable, "targethash", pair.Key, pair.Value);
                    }
                    View.ProgressLabel = "PreSurvey: Replace Group Hashes...";
                    foreach (var pair in groupHashMapping)
                    {
                        ReplaceValues(csvTable, "targethash", pair.Key, pair.Value);
                    }
                    // Each distinct guid gets one new GUID applied to both the survey table and
                    // the field table, which keeps field rows linked to their survey. Progress is
                    // updated every tenth GUID, at 10, 20, 30 and so on.
                    if (CreateNewHashes)
                    {
                        var distinctFields = SelectDistinct(csvTable, "guid");
                        int counter = 0;
                        foreach (var field in distinctFields)
                        {
                            var newHash = Guid.NewGuid().ToString("D");
                            ReplaceValues(csvTable, "guid", field, newHash);
                            ReplaceValues(csvTableField, "guid", field, newHash);
                            counter++;
                            if (counter % 10 == 0)
                            {
                                View.ProgressLabel = string.Format("PreSurvey: Recreating Hashes... ({0} / {1})",
                                                                   counter, distinctFields.Count);
                            }
                            ThrowOnCancel();
                        }
                    }
                    // Tables are turned into CSV chunks with the invariant culture; InsertData
                    // returns a count per chunk, and the sum is compared with the table's row
                    // count to warn about rows the server did not insert.
                    var csvChunks = DataTableConverter.ConvertToCsvChunk(csvTable, CultureInfo.InvariantCulture);
                    var csvChunksF = DataTableConverter.ConvertToCsvChunk(csvTableField, CultureInfo.InvariantCulture);

                    int total = csvTable.Rows.Count;
                    int currentTotal = 0;
                    for (int i = 0; i < csvChunks.Count; i++)
                    {
                        View.ProgressLabel = string.Format("Insert PreSurveys - Chunk {0} / {1}", i + 1, csvChunks.Count);
                        currentTotal += ConfigurationService.InsertData("filledpresurvey", csvChunks[i]);
                        ThrowOnCancel();
                    }
                    if (currentTotal != total)
                    {
                        InfoList.Add(string.Format("WARN - Not all PreSurveys were imported ({0} of {1}), check Server-Log for details", currentTotal, total));
                    }
                    total = csvTableField.Rows.Count;
                    currentTotal = 0;
                    for (int i = 0; i < csvChunksF.Count; i++)
                    {
                        View.ProgressLabel = string.Format("Insert PreSurveyFields - Chunk {0} / {1}", i + 1, csvChunksF.Count);
                        currentTotal += ConfigurationService.InsertData("filledpresurveyfield", csvChunksF[i]);
                        ThrowOnCancel();
                    }
                    if (currentTotal != total)
                    {
                        InfoList.Add(string.Format("WARN - Not all PreSurvey Fields were imported ({0} of {1}), check Server-Log for details", currentTotal, total));
                    }
                }
                InfoList.Add("INFO - Import PreSurveys - OK");
            }
            catch (Exception ex)
            {
                InfoList.Add(string.Format("WARN - Import PreSurveys failed: {0}", ex.Message));
            }
            try
            {
                // Post-surveys are read and processed the same way as pre-surveys, except that
                // numeric agent ids are remapped instead of target hashes.
                LoadSurveys("FilledPostSurvey", out surveyCsv, out surveyFieldCsv);
                if (surveyCsv != null && surveyFieldCsv != null)
                {
                    DataTable csvTable = DataTableConverter.ConvertToDataTable(surveyCsv);
                    DataTable csvTableField = DataTableConverter.ConvertToDataTable(surveyFieldCsv);

                    ChangeCsvFieldValue(csvTable, "tenantid", TargetTenantId.ToString(CultureInfo.InvariantCulture));
                    View.ProgressLabel = "PostSurvey: Replace Agent Hashes...";
                    // The done set lets each agentid cell be replaced at most once across all user
                    // id pairs.
                    var remapped = new HashSet<DataRow>();
                    foreach (var pair in userIdMapping)
                    {
                        ReplaceValues(csvTable, "agentid", pair.Key.ToString(CultureInfo.InvariantCulture), pair.Value.ToString(CultureInfo.InvariantCulture), remapped);
                    }
                    if (CreateNewHashes)
                    {
                        var distinctFields = SelectDistinct(csvTable, "guid");
                        int counter = 0;
                        foreach (var field in distinctFields)
                        {
                            var newHash = Guid.NewGuid().ToString("D");
                            ReplaceValues(csvTable, "guid", field, newHash);
                            ReplaceValues(csvTableField, "guid", field, newHash);
                            counter++;
                            if (counter % 10 == 0)
                            {
                                View.ProgressLabel = string.Format("PostSurvey: Recreating Hashes... ({0} / {1})",
                                                                   counter, distinctFields.Count);
                            }
                            ThrowOnCancel();
                        }
                    }
                    var csvChunks = DataTableConverter.ConvertToCsvChunk(csvTable, CultureInfo.InvariantCulture);
                    var csvChunksF = DataTableConverter.ConvertToCsvChunk(csvTableField, CultureInfo.InvariantCulture);

                    int total = csvTable.Rows.Count;
                    int currentTotal = 0;
                    for (int i = 0; i < csvChunks.Count; i++)
                    {
                        View.ProgressLabel = string.Format("Insert PostSurveys - Chunk {0} / {1}", i + 1, csvChunks.Count);
                        currentTotal += ConfigurationService.InsertData("filledpostsurvey", csvChunks[i]);
                        ThrowOnCancel();
                    }
                    if (currentTotal != total)
                    {
                        InfoList.Add(string.Format("WARN - Not all PostSurveys were imported ({0} of {1}), check Server-Log for details", currentTotal, total));
                    }
                    total = csvTableField.Rows.Count;
                    currentTotal = 0;
                    for (int i = 0; i < csvChunksF.Count; i++)
                    {
                        View.ProgressLabel = string.Format("Insert PostSurveyFields - Chunk {0} / {1}", i + 1, csvChunksF.Count);
                        currentTotal += ConfigurationService.InsertData("filledpostsurveyfield", csvChunksF[i]);
                        ThrowOnCancel();
                    }
                    if (currentTotal != total)
                    {
                        InfoList.Add(string.Format("WARN - Not all PostSurvey Fields were imported ({0} of {1}), check Server-Log for details", currentTotal, total));
                    }
                }
                InfoList.Add("INFO - Import PostSurveys - OK");
            }
            catch (Exception ex)
            {
                InfoList.Add(string.Format("WARN - Import PostSurveys failed: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Imports five statistics tables, each from its own CSV file and in its own try block, so
        /// one failing table does not stop the rest. Each table gets the target tenant id and has
        /// its user ids, rule ids or group hashes rewritten according to its columns before being
        /// inserted in chunks.
        /// </summary>
        public void ImportStatistics()
        {
            string[] statTables = new[] { "AgentStatistics", "PopupConnectStatistics", "QueueStatistics", "StatsCall", "StatsTransfer" };
            for (int x = 0; x < statTables.Length; x++)
            {
                string statTableName = statTables[x];
                View.ProgressLabel = statTableName;
                try
                {
                    string csvText = LoadCsvData(statTableName);
                    if (csvText == null)
                    {
                        // An absent file skips the table without a log line; the loop goes on with
                        // the next table.
                        continue;
                    }
                    DataTable csvTable = DataTableConverter.ConvertToDataTable(csvText);

                    // The tenantid column, where present, is overwritten with the target tenant
                    // id.
                    ChangeCsvFieldValue(csvTable, "tenantid", TargetTenantId.ToString(CultureInfo.InvariantCulture));

                    switch (statTableName)
                    {
                        // Agent statistics reference users by numeric id; the done set stops a
                        // replaced id from being replaced again by a later pair.
                        case "AgentStatistics":
                            {
                                var mapCount = userIdMapping.Count;
                                var mapCounter = 0;
                                var remapped = new HashSet<DataRow>();
                                foreach (var pair in userIdMapping)
                                {
                                    // The counter is shown before it is incremented, so progress
                                    // reads 0 of N for the first pair and N-1 of N for the last.
                                    View.ProgressLabel = string.Format("{2} update UserIds ({0} of {1})", mapCounter++, mapCount, statTableName);
                                    ReplaceValues(csvTable, "userid", pair.Key.ToString(CultureInfo.InvariantCulture), pair.Value.ToString(CultureInfo.InvariantCulture), remapped);
                                    ThrowOnCancel();
                                }
                            }
                            break;
                        // Rule ids are translated with ruleIdMapping, so ImportPopUpRules must
                        // have run; group hash pairs are then applied to the rulehash column.
                        case "PopupConnectStatistics":
                            {
                                var mapCount = ruleIdMapping.Count;
                                var mapCounter = 0;
                                var remapped = new HashSet<DataRow>();
                                foreach (var pair in ruleIdMapping)
                                {
                                    View.ProgressLabel = string.Format("{2} update RuleIds ({0} of {1})", mapCounter++, mapCount, statTableName);
                                    ReplaceValues(csvTable, "ruleid", pair.Key.ToString(CultureInfo.InvariantCulture), pair.Value.ToString(CultureInfo.InvariantCulture), remapped);
                                    ThrowOnCancel();
                                }
                                {
                                    var mapCount2 = groupHashMapping.Count;
                                    var mapCounter2 = 0;
                                    foreach (var pair in groupHashMapping)
                                    {
                                        View.ProgressLabel = string.Format("{2} update GroupHashes ({0} of {1})", mapCounter2++, mapCount2, statTableName);
                                        ReplaceValues(csvTable, "rulehash", pair.Key, pair.Value);
                                        ThrowOnCancel();
                                    }
                                }
                            }
                            break;
                        case "QueueStatistics":
                            {
                                var mapCount = groupHashMapping.Count;
                                var mapCounter = 0;
                                foreach (var pair in groupHashMapping)
                                {
                                    View.ProgressLabel = string.Format("{2} update GroupHashes ({0} of {1})", mapCounter++, mapCount, statTableName);
                                    // Queue statistics rows reference groups by hash in the
                                    // grouphash column.
                                    ReplaceValues(csvTable, "grouphash", pair.Key, pair.Value);
                                    ThrowOnCancel();
                                }
                            }
                            break;
                        case "StatsCall":
                            {
                                var mapCount = userIdMapping.Count;
                                var mapCounter = 0;
                                var remapped = new HashSet<DataRow>();
                                foreach (var pair in userIdMapping)
                                {
                                    View.ProgressLabel = string.Format("{2} update UserId ({0} of {1})", mapCounter++, mapCount, statTableName);
                                    ReplaceValues(csvTable, "agentid", pair.Key.ToString(CultureInfo.InvariantCulture), pair.Value.ToString(CultureInfo.InvariantCulture), remapped);
                                    ThrowOnCancel();
                                }
                            }
                            break;
                        // Source and destination agent columns each have their own done set, so a
                        // row remapped in one column can still be remapped in the other.
                        case "StatsTransfer":
                            {
                                var mapCount = userIdMapping.Count;
                                var mapCounter = 0;
                                var remappedSources = new HashSet<DataRow>();
                                var remappedDestinations = new HashSet<DataRow>();
                                foreach (var pair in userIdMapping)
                                {
                                    View.ProgressLabel = string.Format("{2} update UserId ({0} of {1})", mapCounter++, mapCount, statTableName);
                                    ReplaceValues(csvTable, "sourceagentid", pair.Key.ToString(CultureInfo.InvariantCulture), pair.Value.ToString(CultureInfo.InvariantCulture), remappedSources);
                                    ReplaceValues(csvTable, "destagentid", pair.Key.ToString(CultureInfo.InvariantCulture), pair.Value.ToString(CultureInfo.InvariantCulture), remappedDestinations);
                                    ThrowOnCancel();
                                }
                            }
                            {
                                var mapCount = groupHashMapping.Count;
                                var mapCounter = 0;
                                foreach (var pair in groupHashMapping)
                                {
                                    View.ProgressLabel = string.Format("{2} update GroupHashes ({0} of {1})", mapCounter++, mapCount, statTableName);
                                    ReplaceValues(csvTable, "sourcegroup", pair.Key, pair.Value);
                                    // Source and destination group columns are both rewritten for
                                    // each pair, without a done set.
                                    ReplaceValues(csvTable, "destgroup", pair.Key, pair.Value);
                                    ThrowOnCancel();
                                }
                            }
                            break;
                    }

                    // The row count after remapping is compared with the sum InsertData returns
                    // over all chunks; a mismatch is logged, and the OK line follows anyway.
                    int total = csvTable.Rows.Count;
                    int currentTotal = 0;

                    IList<string> csvChunks = DataTableConverter.ConvertToCsvChunk(csvTable, CultureInfo.InvariantCulture);
                    for (int i = 0; i < csvChunks.Count; i++)
                    {
                        View.ProgressLabel = string.Format("Insert {0} - Chunk {1} / {2}", statTableName, i + 1, csvChunks.Count);
                        currentTotal += ConfigurationService.InsertData(statTableName.ToLowerInvariant(), csvChunks[i]);
                        ThrowOnCancel();
                    }
                    if (currentTotal != total)
                    {
                        InfoList.Add(string.Format("WARN - Not all rows of '{0}' were imported ({1} of {2}), check Server-Log for details", statTableName, currentTotal, total));
                    }
                    InfoList.Add(string.Format("INFO - Import Statistics '{0}' - OK", statTableName));
                }
                catch (Exception ex)
                {
                    InfoList.Add(string.Format("WARN - Import Statistics '{0}' failed: {1}", statTableName, ex.Message));
                }
            }
        }

        #region Static

        /// <summary>
        /// Sets one column to the same value in every row by copying ItemArray, changing that slot
        /// and assigning the array back; a table without the column is left untouched.
        /// </summary>
        private static void ChangeCsvFieldValue(DataTable csvTable, string fieldName, string fieldValue)
        {
            var col = csvTable.Columns[fieldName];
            if (col == null)
            {
                return;
            }
            foreach (DataRow row in csvTable.Rows)
            {
                var lst = new List<object>(row.ItemArray);
                lst[col.Ordinal] = fieldValue;
                row.ItemArray = lst.ToArray();
            }
        }

        /// <summary>
        /// Returns each value of the column once, in order of first appearance; an absent column
        /// gives an empty list. Values are cast to string.
        /// </summary>
        private static IList<string> SelectDistinct(DataTable csvTable, string fieldName)
        {
            var vals = new List<string>();
            var col = csvTable.Columns[fieldName];
            if (col != null)
            {
                foreach (DataRow row in csvTable.Rows)
                {
                    var val = (string)row.ItemArray[col.Ordinal];
                    if (!vals.Contains(val))
                    {
                        vals.Add(val);
                    }
                }
            }
            return vals;
        }

        /// <summary>
        /// Exact, case-sensitive replacement in one column. Mapping passes run one pair after
        /// another over the same table, so with done a row replaced once is skipped later, and a
        /// new value equal to a later pair's key is not replaced again.
        /// </summary>
        private static void ReplaceValues(DataTable csvTable, string fieldName, string searchValue, string replacement, HashSet<DataRow> done = null)
        {
            var col = csvTable.Columns[fieldName];
            if (col != null)
            {
                foreach (DataRow row in csvTable.Rows)
                {
                    var val = (string)row.ItemArray[col.Ordinal];
                    // done.Add runs only for a matching row and returns false for a row already
                    // replaced, so that row keeps its first replacement; with pairs 5 to 7 and 7
                    // to 9, in either order, a cell holding 5 ends as 7 and one holding 7 ends as
                    // 9.
                    if (val == searchValue && (done == null || done.Add(row)))
                    {
                        var lst = new List<object>(row.ItemArray);
                        lst[col.Ordinal] = replacement;
                        row.ItemArray = lst.ToArray();
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Imports media categories, their group visibility, items and files, and uploads the
        /// stored file contents. Categories are filtered by MediaToImport and reused when one of
        /// the same name exists, and item names that embed hashes or ids are rewritten to the new
        /// tenant's values.
        /// </summary>
        public void ImportMediathek()
        {
            try
            {
                List<MediaCategory> existingCategories = MediaService.GetCategoriesByTenantId(TargetTenantId).ToList();
                IEnumerable<MediaCategory> categories = LoadMediaCategories();
                foreach (MediaCategory category in categories)
                {
                    MediaCategory cat = category;
                    bool skip = false;
                    bool isSpecialFolder = category.Name.StartsWith("!") && category.Name.EndsWith("!");
                    // A category listed in mediaFlags is skipped when its flag is not in
                    // MediaToImport; other names starting and ending with ! are never skipped, and
                    // ordinary categories need MediaOther. With MediaToImport set to MediaTrailer
                    // alone, !trailers! is kept, !static! and !userimages! are skipped, and an
                    // ordinary category such as Brochures is skipped.
                    foreach (KeyValuePair<string, TenantImportItem> mediaFlag in mediaFlags)
                    {
                        if ((mediaFlag.Value & MediaToImport) == 0 && category.Name == mediaFlag.Key)
                        {
                            skip = true;
                            break;
                        }
                    }
                    if (!skip && (MediaToImport & TenantImportItem.MediaOther) == 0 && !isSpecialFolder)
                    {
                        skip = true;
                    }
                    if (skip)
                    {
                        InfoList.Add(string.Format("Skipped Media Category '{0}'", category.Name));
                        continue;
                    }
                    // Matched by exact name against categories already in the target tenant,
                    // loaded once before the loop.
                    MediaCategory existingCategory = existingCategories.FirstOrDefault(c => c.Name == cat.Name);
                    bool isExisting = existingCategory != null;
                    // The exported id is kept because the group, item and file paths are named
                    // after it.
                    int originalCatId = category.Id;
                    if (!isExisting)
                    {
                        // A new category is reset and saved under the target tenant; its new id is
                        // then on category, which cat still points to.
                        category.Id = 0;
                        category.TenantId = TargetTenantId;
                        MediaService.SaveCategory(category);
                    }
                    else
                    {
                        // An existing category becomes cat, so groups and items go to its id and
                        // the exported category object is not saved.
                        cat = existingCategory;
                        InfoList.Add(string.Format("Importing into existing Media-Category '{0}' (Id = {1})", cat.Name, cat.Id));
                    }
                    ThrowOnCancel();

                    // Group ids without a mapping stay as exported; each entry is pointed at cat's
                    // id.
                    List<MediaCategoryGroup> groups = LoadCategoryGroups(originalCatId).ToList();
                    foreach (MediaCategoryGroup group in groups)
                    {
                        group.Id = 0;
                        if (groupIdMapping.ContainsKey(group.GroupId))
                        {
                            group.GroupId = groupIdMapping[group.GroupId];
                        }
                        group.CategoryId = cat.Id;
                    }
                    // Called even when no group file exists, passing an empty list.
                    MediaService.SetGroupStateByCategoryId(cat.Id, groups);

                    IEnumerable<MediaItem> mediaItems = LoadMediaItems(originalCatId);
                    foreach (MediaItem mediaItem in mediaItems)
                    {
                        int originalItemId = mediaItem.Id;
                        mediaItem.Id = 0;
                        mediaItem.CategoryId = cat.Id;
                        // VirtualPath is rebuilt from the tenant hash and the item's GUID, whether
                        // new or exported.
                        if (CreateNewHashes)
                        {
                            mediaItem.Guid = Guid.NewGuid().ToString("D");
                        }
                        mediaItem.VirtualPath = ImportTenant.Hash + "/" + mediaItem.Guid;
                        // Name rewrites depend on category: !videoident! names swap
                        // SourceTenantHash for ImportTenant.Hash, which Initialize sets to the
                        // same value; trailer names pause_{hash} and trailerVideo_{hash} take the
                        // new group hash; !tvbackground! names Group{id} take the new group id, so
                        // Group12 becomes Group40.
                        if (category.Name == "!videoident!")
                        {
                            mediaItem.Name = mediaItem.Name.Replace(SourceTenantHash, ImportTenant.Hash);
                        }
                        else if (category.Name == "!system!" || category.Name == "!trailers!" || category.Name == "!trailervideo!")
                        {
                            foreach (var pair in groupHashMapping)
                            {
                                if (mediaItem.Name == "pause_" + pair.Key)
                                {
                                    mediaItem.Name = "pause_" + pair.Value;
                                }
                                else if (mediaItem.Name == "trailerVideo_" + pair.Key)
                                {
                                    mediaItem.Name = "trailerVideo_" + pair.Value;
                                }
                            }
                        }
                        else if (category.Name == "!tvbackground!")
                        {
                            foreach (var pair in groupIdMapping)
                            {
                                if (mediaItem.Name == "Group" + pair.Key)
                                {
                                    mediaItem.Name = "Group" + pair.Value;
                                }
                            }
                        }
                        else if (category.Name == "!userimages!" || category.Name == "!uservideos!")
                        {
                            // User media items are named by user hash; userHashMapping holds every
                            // saved user, with or without new hashes, so only media of users that
                            // were not saved are skipped.
                            if (userHashMapping.ContainsKey(mediaItem.Name))
                            {
                                mediaItem.Name = userHashMapping[mediaItem.Name];
                            }
                            else
                            {
                                InfoList.Add(string.Format("Skipping User-{0}, User '{1}' was not imported", mediaItem.ItemType, mediaItem.Name));
                                continue;
                            }
                        }

                        MediaService.SaveMediaItem(mediaItem);
                        InfoList.Add(string.Format("Saved MediaItem '{0}' (ID = {1})", mediaItem.Name, mediaItem.Id));
                        ThrowOnCancel();

                        View.ProgressLabel = "MediaItem" + mediaItem.Name;
                        // Files are listed from the exported category and item ids, then attached
                        // to the newly saved item.
                        IEnumerable<MediaBaseObject> mediaItemFiles = LoadMediaItemFiles(originalCatId, originalItemId);
                        foreach (MediaBaseObject mediaItemFile in mediaItemFiles)
                        {
                            int currentId = mediaItemFile.Id;
                            mediaItemFile.Id = 0;
                            mediaItemFile.ItemId = mediaItem.Id;
                            // New file GUIDs when CreateNewHashes is set; the upload path below
                            // still uses the exported file id.
                            if (CreateNewHashes)
                            {
                                mediaItemFile.Guid = Guid.NewGuid().ToString("D");
                            }
                            // Each file is saved through the service call for its item's type;
                            // videos are saved with ConversionEnabled false.
                            switch (mediaItem.ItemType)
                            {
                                case MediaItemType.Video:
                                    ((MediaVideo)mediaItemFile).ConversionEnabled = false;
                                    MediaService.SaveVideo(mediaItemFile as MediaVideo);
                                    break;
                                case MediaItemType.Image:
                                    MediaService.SaveImage(mediaItemFile as MediaImage);
                                    break;
                                case MediaItemType.Document:
                                    MediaService.SaveDocument(mediaItemFile as MediaDocument);
                                    break;
                                case MediaItemType.Form:
                                    MediaService.SaveForm(mediaItemFile as MediaForm);
                                    break;
                                case MediaItemType.Link:
                                    MediaService.SaveLink(mediaItemFile as MediaLink);
                                    break;
                            }
                            InfoList.Add(string.Format("Saved {0} '{1}' (ID = {2})", mediaItem.ItemType, mediaItemFile.Name, mediaItemFile.Id));
                            ThrowOnCancel();
                            // Only files with a FileName have content to upload; the others are
                            // saved as records only.
                            if (!string.IsNullOrEmpty(mediaItemFile.FileName))
                            {
                                // The stored file is named after the exported file id with the
                                // original extension: category 3, item 17, file 45 and FileName
                                // a.mp4 give Media\Category_3\Item_17\45.mp4 under ImportPath.
                                string filePath = Path.Combine(ImportPath, string.Format(@"Media\Category_{0}\Item_{1}\{2}.{3}", originalCatId, originalItemId, currentId, Path.GetExtension(mediaItemFile.FileName).TrimStart('.')));
                                // An absent content file is logged, and the saved record stays
                                // without content.
                                if (File.Exists(filePath))
                                {
                                    try
                                    {
                                        using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                                        {
                                            // Streams the file in 64000-byte chunks between
                                            // BeginUpload and EndUpload; a full read is sent as
                                            // the buffer itself, a shorter read is copied into an
                                            // array of exactly that length. A 150000-byte file
                                            // goes as 64000, 64000 and 22000 bytes, then a
                                            // zero-length read sends an empty array and ends the
                                            // loop.
                                            byte[] buffer = new byte[64000];
                                            int read;
                                            string uploadId = MediaService.BeginUpload(mediaItem, mediaItemFile);
                                            do
                                            {
                                                read = fs.Read(buffer, 0, buffer.Length);
                                                if (read == buffer.Length)
                                                {
                                                    MediaService.UploadDataChunk(uploadId, buffer);
                                                }
                                                else
                                                {
                                                    byte[] b = new byte[read];
                                                    Array.Copy(buffer, 0, b, 0, read);
                                                    MediaService.UploadDataChunk(uploadId, b);
                                                }
                                                ThrowOnCancel();
                                            } while (read > 0);
                                            // EndUpload runs only after every chunk was sent; an
                                            // exception before it skips EndUpload and is logged by
                                            // the catch below.
                                            MediaService.EndUpload(uploadId, false);
                                            InfoList.Add(string.Format("Successfully uploaded '{0}'", filePath));
                                        }
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        // Cancellation is rethrown so it reaches the outer catch
                                        // and ends the whole Mediathek section; other upload
                                        // errors only skip this file.
                                        throw;
                                    }
                                    catch (Exception ex)
                                    {
                                        InfoList.Add(string.Format("WARN - Failed to upload MediaFile '{0}': {1}", filePath, ex.Message));
                                    }
                                }
                                else
                                {
                                    InfoList.Add(string.Format("WARN - MediaFile '{0}' was not found", filePath));
                                }
                            }
                        }
                    }
                }

                InfoList.Add("INFO - Import Mediathek - OK");
            }
            catch (Exception ex)
            {
                InfoList.Add(string.Format("WARN - Import Mediathek failed: {0}", ex.Message));
            }
        }

        #region Load Data

        /// <summary>
        /// Deserializes the required Tenant.xml and records the exported id and hash.
        /// </summary>
        private void LoadTenant()
        {
            string filePath = Path.Combine(ImportPath, @"Tenant.xml");
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("The import folder seems to be invalid, Tenant.xml not found");
            }
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Tenant));
                ImportTenant = (Tenant)serializer.Deserialize(fs);
                SourceTenantId = ImportTenant.Id;
                SourceTenantHash = ImportTenant.Hash;
            }
        }

        /// <summary>
        /// Deserializes the required TenantParameters.xml as an array into tenantParameters.
        /// </summary>
        private void LoadTenantParameters()
        {
            string filePath = Path.Combine(ImportPath, @"TenantParameters.xml");
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("The import folder seems to be invalid, TenantParameters.xml not found");
            }
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(TenantParameter[]));
                tenantParameters = (TenantParameter[])serializer.Deserialize(fs);
            }
        }

        /// <summary>
        /// Sets AvailableItems flags by checking which export files exist. Statistics needs any one
        /// of its five CSV files, surveys either survey CSV, templates either template file, and
        /// popup settings and social media either of their two files; media flags are added by
        /// CheckAvailableMedia.
        /// </summary>
        private void CheckAvailableData()
        {
            string[] statItems = new[] { "AgentStatistics", "PopupConnectStatistics", "QueueStatistics", "StatsCall", "StatsTransfer" };
            foreach (string item in statItems)
            {
                string file = item + ".csv";
                string filePath = Path.Combine(ImportPath, file);
                if (File.Exists(filePath))
                {
                    AvailableItems |= TenantImportItem.Statistics;
                    // One statistics file is enough, so the loop stops at the first found.
                    break;
                }
            }
            {
                string[] surveyItems = new[] { "FilledPostSurvey", "FilledPreSurvey" };
                foreach (string item in surveyItems)
                {
                    string file = item + ".csv";
                    string filePath = Path.Combine(ImportPath, file);
                    if (File.Exists(filePath))
                    {
                        // The survey loop does not stop early; setting the flag twice has no
                        // further effect.
                        AvailableItems |= TenantImportItem.Surveys;
                    }
                }
                string path = Path.Combine(ImportPath, @"TenantLocalization.csv");
                if (File.Exists(path))
                {
                    AvailableItems |= TenantImportItem.Localization;
                }
                path = Path.Combine(ImportPath, @"Templates.xml");
                string emailTemplatesPath = Path.Combine(ImportPath, @"EmailTemplates.xml");
                if (File.Exists(path) || File.Exists(emailTemplatesPath))
                {
                    AvailableItems |= TenantImportItem.Templates;
                }
                if (File.Exists(Path.Combine(ImportPath, @"Servers.xml")))
                {
                    AvailableItems |= TenantImportItem.Servers;
                }
                if (File.Exists(Path.Combine(ImportPath, @"Routings.xml")))
                {
                    AvailableItems |= TenantImportItem.Routings;
                }
                if (File.Exists(Path.Combine(ImportPath, @"Roles.xml")))
                {
                    AvailableItems |= TenantImportItem.Roles;
                }
                if (File.Exists(Path.Combine(ImportPath, @"PopupRules.xml")) || File.Exists(Path.Combine(ImportPath, @"PopupFactors.xml")))
                {
                    AvailableItems |= TenantImportItem.PopupSettings;
                }
                if (File.Exists(Path.Combine(ImportPath, @"FacebookPages.xml")) || File.Exists(Path.Combine(ImportPath, @"WhatsAppNumbers.xml")))
                {
                    AvailableItems |= TenantImportItem.SocialMedia;
                }
                if (File.Exists(Path.Combine(ImportPath, @"Modules.xml")))
                {
                    AvailableItems |= TenantImportItem.Modules;
                }
                if (File.Exists(Path.Combine(ImportPath, @"Groups.xml")))
                {
                    AvailableItems |= TenantImportItem.Groups;
                }
                if (File.Exists(Path.Combine(ImportPath, @"Users.xml")))
                {
                    AvailableItems |= TenantImportItem.Users;
                }
                if (File.Exists(Path.Combine(ImportPath, @"IdCards.xml")))
                {
                    AvailableItems |= TenantImportItem.IdCards;
                }
                if (File.Exists(Path.Combine(ImportPath, @"ChatTranscripts.xml")))
                {
                    AvailableItems |= TenantImportItem.TranscriptSettings;
                }
                if (File.Exists(Path.Combine(ImportPath, @"TextBlockCategories.xml")))
                {
                    AvailableItems |= TenantImportItem.TextBlocks;
                }
                // Called last so the media flags are added to the file-based flags.
                CheckAvailableMedia();
            }
        }

        /// <summary>
        /// Sets Mediathek when the category list exists, then adds the mediaFlags flag of each
        /// special category that has items. Errors reading one category's items are ignored so the
        /// check goes on; errors reading the category list itself propagate out of Initialize.
        /// </summary>
        private void CheckAvailableMedia()
        {
            if (File.Exists(Path.Combine(ImportPath, @"Media\MediaCategories.xml")))
            {
                AvailableItems |= TenantImportItem.Mediathek;
                IEnumerable<MediaCategory> categories = LoadMediaCategories();
                foreach (MediaCategory category in categories)
                {
                    // Only special categories count toward media flags; ordinary ones are covered
                    // by the Mediathek flag alone.
                    if (category.Name.StartsWith("!") && category.Name.EndsWith("!"))
                    {
                        try
                        {
                            IEnumerable<MediaItem> items = LoadMediaItems(category.Id);
                            if (items.Any())
                            {
                                TenantImportItem flag;
                                // A special category not listed in mediaFlags adds no flag.
                                if (mediaFlags.TryGetValue(category.Name, out flag))
                                {
                                    AvailableItems |= flag;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Required file: an absent Users.xml throws, which ImportUsers turns into a WARN before
        /// any user is saved.
        /// </summary>
        private IEnumerable<User> LoadUsers()
        {
            string filePath = Path.Combine(ImportPath, @"Users.xml");
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("The import folder seems to be invalid, Users.xml not found");
            }
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(User[]));
                return (User[])serializer.Deserialize(fs);
            }
        }

        /// <summary>
        /// Optional file: without UserRights.xml users are imported without a rights update.
        /// </summary>
        private Dictionary<int, UserRights> LoadUserRights()
        {
            string filePath = Path.Combine(ImportPath, @"UserRights.xml");
            if (!File.Exists(filePath))
            {
                return new Dictionary<int, UserRights>();
            }
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return XmlDeserializeDictionary<int, UserRights>(fs);
            }
        }

        /// <summary>
        /// Required file; its absence ends ImportGroups with a WARN and leaves groupIdMapping empty
        /// for all later steps.
        /// </summary>
        private IEnumerable<Group> LoadGroups()
        {
            string filePath = Path.Combine(ImportPath, @"Groups.xml");
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("The import folder seems to be invalid, Groups.xml not found");
            }
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Group[]));
                return (Group[])serializer.Deserialize(fs);
            }
        }

        /// <summary>
        /// Optional file: without GroupUsers.xml no user is attached to a group.
        /// </summary>
        private Dictionary<int, List<int>> LoadGroupUsers()
        {
            string filePath = Path.Combine(ImportPath, @"GroupUsers.xml");
            if (!File.Exists(filePath))
            {
                return new Dictionary<int, List<int>>();
            }
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return XmlDeserializeDictionary<int, List<int>>(fs);
            }
        }

        private IEnumerable<TenantTemplate> LoadTemplates()
        {
            string filePath = Path.Combine(ImportPath, @"Templates.xml");
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("The import folder seems to be invalid, Templates.xml not found");
            }
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(TenantTemplate[]));
                return (TenantTemplate[])serializer.Deserialize(fs);
            }
        }

        private IEnumerable<Role> LoadRoles()
        {
            string filePath = Path.Combine(ImportPath, @"Roles.xml");
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("The import folder seems to be invalid, Roles.xml not found");
            }
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Role[]));
                return (Role[])serializer.Deserialize(fs);
            }
        }

        /// <summary>
        /// Optional file: without RoleRights.xml roles are saved without a rights update.
        /// </summary>
        private Dictionary<int, RoleRights> LoadRoleRights()
        {
            string filePath = Path.Combine(ImportPath, @"RoleRights.xml");
            if (!File.Exists(filePath))
            {
                return new Dictionary<int, RoleRights>();
            }
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return XmlDeserializeDictionary<int, RoleRights>(fs);
            }
        }

        private IEnumerable<Server> LoadServers()
        {
            string filePath = Path.Combine(ImportPath, @"Servers.xml");
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("The import folder seems to be invalid, Servers.xml not found");
            }
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Server[]));
                return (Server[])serializer.Deserialize(fs);
            }
        }

        private IEnumerable<Routing> LoadRoutings()
        {
            string filePath = Path.Combine(ImportPath, @"Routings.xml");
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("The import folder seems to be invalid, Routings.xml not found");
            }
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Routing[]));
                return (Routing[])serializer.Deserialize(fs);
            }
        }

        /// <summary>
        /// Required, as is PopupFactors.xml; ImportPopUpRules loads both, so an export with only
        /// one of them ends that section with a WARN although CheckAvailableData reports
        /// PopupSettings.
        /// </summary>
        private IEnumerable<PopupConnectRule> LoadPopupRules()
        {
            string filePath = Path.Combine(ImportPath, @"PopupRules.xml");
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("The import folder seems to be invalid, PopupRules.xml not found");
            }
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(PopupConnectRule[]));
                return (PopupConnectRule[])serializer.Deserialize(fs);
            }
        }

        private IEnumerable<PopupConnectFactor> LoadPopupFactors()
        {
            string filePath = Path.Combine(ImportPath, @"PopupFactors.xml");
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("The import folder seems to be invalid, PopupFactors.xml not found");
            }
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(PopupConnectFactor[]));
                return (PopupConnectFactor[])serializer.Deserialize(fs);
            }
        }

        private IEnumerable<TenantModule> LoadModules()
        {
            string filePath = Path.Combine(ImportPath, @"Modules.xml");
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("The import folder seems to be invalid, Modules.xml not found");
            }
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(TenantModule[]));
                return (TenantModule[])serializer.Deserialize(fs);
            }
        }

        /// <summary>
        /// Required: an absent EmailTemplates.xml ends ImportEmailTemplates with a WARN.
        /// </summary>
        private IEnumerable<TenantEmailTemplate> LoadEmailTemplates()
        {
            string filePath = Path.Combine(ImportPath, @"EmailTemplates.xml");
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("The import folder seems to be invalid, EmailTemplates.xml not found");
            }
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(TenantEmailTemplate[]));
                return (TenantEmailTemplate[])serializer.Deserialize(fs);
            }
        }

        /// <summary>
        /// The one required file of the video ident section; its absence ends the section with a
        /// WARN after reasons and abort reasons have already been imported.
        /// </summary>
        private IEnumerable<IdCard> LoadIdCards()
        {
            string filePath = Path.Combine(ImportPath, @"IdCards.xml");
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("The import folder seems to be invalid, IdCards.xml not found");
            }
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(IdCard[]));
                return (IdCard[])serializer.Deserialize(fs);
            }
        }

        /// <summary>
        /// Returns only the group ids from the card's group file, or an empty list when the file is
        /// absent; callers pass the exported card id. The reason, abort reason and card item group
        /// loaders below follow the same shape.
        /// </summary>
        private IEnumerable<int> LoadIdCardGroups(int cardId)
        {
            List<int> ints = new List<int>();
            string filePath = Path.Combine(ImportPath, string.Format(@"IdCardGroups_{0}.xml", cardId));
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(IdCardGroup[]));
                    IdCardGroup[] result = (IdCardGroup[])serializer.Deserialize(fs);
                    // Only GroupId is kept from each entry.
                    ints.AddRange(result.Select((cg) => cg.GroupId));
                }
            }
            return ints;
        }

        private IEnumerable<Reason> LoadIdCardReasons()
        {
            string filePath = Path.Combine(ImportPath, @"IdCardReasons.xml");
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(Reason[]));
                    return (Reason[])serializer.Deserialize(fs);
                }
            }
            return new Reason[0];
        }

        private IEnumerable<AbortReason> LoadIdCardAbortReasons()
        {
            string filePath = Path.Combine(ImportPath, @"IdCardAbortReasons.xml");
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(AbortReason[]));
                    return (AbortReason[])serializer.Deserialize(fs);
                }
            }
            return new AbortReason[0];
        }

        private IEnumerable<int> LoadIdCardReasonGroups(int reasonId)
        {
            List<int> ints = new List<int>();
            string filePath = Path.Combine(ImportPath, string.Format(@"IdCardReasonGroups_{0}.xml", reasonId));
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ReasonGroup[]));
                    ReasonGroup[] result = (ReasonGroup[])serializer.Deserialize(fs);
                    ints.AddRange(result.Select((rg) => rg.GroupId));
                }
            }
            return ints;
        }

        private IEnumerable<int> LoadIdCardAbortReasonGroups(int abortReasonId)
        {
            List<int> ints = new List<int>();
            string filePath = Path.Combine(ImportPath, string.Format(@"IdCardAbortReasonGroups_{0}.xml", abortReasonId));
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(AbortReasonGroup[]));
                    AbortReasonGroup[] result = (AbortReasonGroup[])serializer.Deserialize(fs);
                    ints.AddRange(result.Select((rg) => rg.GroupId));
                }
            }
            return ints;
        }

        /// <summary>
        /// Per-card item file named after the exported card id; an absent file gives an empty
        /// array.
        /// </summary>
        private IEnumerable<IdCardItem> LoadIdCardItems(int cardId)
        {
            string filePath = Path.Combine(ImportPath, @"CardItems_" + cardId + ".xml");
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(IdCardItem[]));
                    return (IdCardItem[])serializer.Deserialize(fs);
                }
            }
            return new IdCardItem[0];
        }

        private IEnumerable<int> LoadIdCardItemGroups(int cardItemId)
        {
            List<int> ints = new List<int>();
            string filePath = Path.Combine(ImportPath, string.Format(@"IdCardItemGroups_{0}.xml", cardItemId));
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(IdCardItemGroup[]));
                    IdCardItemGroup[] result = (IdCardItemGroup[])serializer.Deserialize(fs);
                    ints.AddRange(result.Select((ig) => ig.GroupId));
                }
            }
            return ints;
        }

        private IEnumerable<IdCardCoveringImage> LoadIdCardCoveringImages(int cardId)
        {
            string filePath = Path.Combine(ImportPath, @"CardCoveringImages_" + cardId + ".xml");
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(IdCardCoveringImage[]));
                    return (IdCardCoveringImage[])serializer.Deserialize(fs);
                }
            }
            return new IdCardCoveringImage[0];
        }

        private IEnumerable<IdCardData> LoadIdCardDatas(int cardItemId)
        {
            // Validation data files are named after the exported card item id.
            string filePath = Path.Combine(ImportPath, @"CardItemData_" + cardItemId + ".xml");
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(IdCardData[]));
                    return (IdCardData[])serializer.Deserialize(fs);
                }
            }
            return new IdCardData[0];
        }

        /// <summary>
        /// Optional: an absent file gives an empty array, so the process step imports nothing.
        /// </summary>
        private IEnumerable<VideoIdentProcess> LoadVideoIdentProcesses()
        {
            string filePath = Path.Combine(ImportPath, @"VideoIdentProcesses.xml");
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(VideoIdentProcess[]));
                    return (VideoIdentProcess[])serializer.Deserialize(fs);
                }
            }
            return new VideoIdentProcess[0];
        }

        /// <summary>
        /// Plain int arrays serialized as XML and named after the exported process id; the card and
        /// reason lists below use the same form.
        /// </summary>
        private IEnumerable<int> LoadVideoIdentProcessAbortReasons(int processId)
        {
            string filePath = Path.Combine(ImportPath, @"ProcessAbortReasons_" + processId + ".xml");
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(int[]));
                    return (int[])serializer.Deserialize(fs);
                }
            }
            return new int[0];
        }

        private IEnumerable<int> LoadVideoIdentProcessCards(int processId)
        {
            string filePath = Path.Combine(ImportPath, @"ProcessCards_" + processId + ".xml");
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(int[]));
                    return (int[])serializer.Deserialize(fs);
                }
            }
            return new int[0];
        }

        private IEnumerable<VideoIdentProcessGroup> LoadVideoIdentProcessGroups(int processId)
        {
            // Groups are stored as objects, and ImportVideoIdent reads only their GroupId.
            string filePath = Path.Combine(ImportPath, @"ProcessGroups_" + processId + ".xml");
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(VideoIdentProcessGroup[]));
                    return (VideoIdentProcessGroup[])serializer.Deserialize(fs);
                }
            }
            return new VideoIdentProcessGroup[0];
        }

        private IEnumerable<int> LoadVideoIdentProcessReasons(int processId)
        {
            string filePath = Path.Combine(ImportPath, @"ProcessReasons_" + processId + ".xml");
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(int[]));
                    return (int[])serializer.Deserialize(fs);
                }
            }
            return new int[0];
        }

        /// <summary>
        /// Text block categories sit in one file, while items and group states sit in one file per
        /// exported category id.
        /// </summary>
        private IEnumerable<TextBlockCategory> LoadTextBlockCategories()
        {
            string filePath = Path.Combine(ImportPath, @"TextBlockCategories.xml");
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(TextBlockCategory[]));
                    return (TextBlockCategory[])serializer.Deserialize(fs);
                }
            }
            return new TextBlockCategory[0];
        }

        private IEnumerable<TextBlockItem> LoadTextBlockItems(int textBlockId)
        {
            string filePath = Path.Combine(ImportPath, @"TextBlockItems_" + textBlockId + ".xml");
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(TextBlockItem[]));
                    return (TextBlockItem[])serializer.Deserialize(fs);
                }
            }
            return new TextBlockItem[0];
        }

        private IEnumerable<TextBlockCategoryGroup> LoadTextBlockCategoryGroups(int textBlockId)
        {
            string filePath = Path.Combine(ImportPath, @"TextBlockGroups_" + textBlockId + ".xml");
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(TextBlockCategoryGroup[]));
                    return (TextBlockCategoryGroup[])serializer.Deserialize(fs);
                }
            }
            return new TextBlockCategoryGroup[0];
        }

        private IEnumerable<WhatsAppNumber> LoadWhatsAppNumbers()
        {
            string filePath = Path.Combine(ImportPath, @"WhatsAppNumbers.xml");
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(WhatsAppNumber[]));
                    return (WhatsAppNumber[])serializer.Deserialize(fs);
                }
            }
            return new WhatsAppNumber[0];
        }

        private IEnumerable<FacebookPage> LoadFacebookPages()
        {
            string filePath = Path.Combine(ImportPath, @"FacebookPages.xml");
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(FacebookPage[]));
                    return (FacebookPage[])serializer.Deserialize(fs);
                }
            }
            return new FacebookPage[0];
        }

        private IEnumerable<ChatTranscriptConfiguration> LoadChatTranscripts()
        {
            string filePath = Path.Combine(ImportPath, @"ChatTranscripts.xml");
            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ChatTranscriptConfiguration[]));
                    return (ChatTranscriptConfiguration[])serializer.Deserialize(fs);
                }
            }
            return new ChatTranscriptConfiguration[0];
        }

        /// <summary>
        /// Required; CheckAvailableMedia calls it only after confirming the file exists, while
        /// ImportMediathek lets the exception end its section.
        /// </summary>
        private IEnumerable<MediaCategory> LoadMediaCategories()
        {
            string filePath = Path.Combine(ImportPath, @"Media\MediaCategories.xml");
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("The import folder seems to be invalid, Media\\MediaCategories.xml not found");
            }
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MediaCategory[]));
                return (MediaCategory[])serializer.Deserialize(fs);
            }
        }

        /// <summary>
        /// Folder and file both carry the exported category id: id 3 reads
        /// Media\Category_3\CategoryGroups_3.xml.
        /// </summary>
        private IEnumerable<MediaCategoryGroup> LoadCategoryGroups(int categoryId)
        {
            string filePath = Path.Combine(ImportPath, string.Format(@"Media\Category_{0}\CategoryGroups_{0}.xml", categoryId));
            if (!File.Exists(filePath))
            {
                return new MediaCategoryGroup[0];
            }
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MediaCategoryGroup[]));
                return (MediaCategoryGroup[])serializer.Deserialize(fs);
            }
        }

        private IEnumerable<MediaItem> LoadMediaItems(int categoryId)
        {
            // An absent item file gives an empty array, which CheckAvailableMedia treats as a
            // category without data.
            string filePath = Path.Combine(ImportPath, string.Format(@"Media\Category_{0}\MediaItems_{0}.xml", categoryId));
            if (!File.Exists(filePath))
            {
                return new MediaItem[0];
            }
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MediaItem[]));
                return (MediaItem[])serializer.Deserialize(fs);
            }
        }

        /// <summary>
        /// The path uses both exported ids: category 3 and item 17 read
        /// Media\Category_3\Item_17\MediaFiles_17.xml.
        /// </summary>
        private IEnumerable<MediaBaseObject> LoadMediaItemFiles(int categoryId, int itemId)
        {
            string filePath = Path.Combine(ImportPath, string.Format(@"Media\Category_{0}\Item_{1}\MediaFiles_{1}.xml", categoryId, itemId));
            if (!File.Exists(filePath))
            {
                return new MediaBaseObject[0];
            }
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // The serializer is given the five concrete file types so their elements
                // deserialize as those subclasses, which the type switch in ImportMediathek then
                // casts.
                XmlSerializer serializer = new XmlSerializer(typeof(MediaBaseObject[]), new Type[] { typeof(MediaVideo), typeof(MediaDocument), typeof(MediaForm), typeof(MediaImage), typeof(MediaLink) });
                return (MediaBaseObject[])serializer.Deserialize(fs);
            }
        }

        /// <summary>
        /// Reads name.csv and nameField.csv as text with the system default encoding; each out
        /// value stays null when its file is absent.
        /// </summary>
        private void LoadSurveys(string name, out string surveyData, out string surveyFieldData)
        {
            surveyData = null;
            surveyFieldData = null;
            string filePath = Path.Combine(ImportPath, name + ".csv");
            if (File.Exists(filePath))
            {
                surveyData = File.ReadAllText(filePath, Encoding.Default);
            }
            filePath = Path.Combine(ImportPath, name + "Field.csv");
            if (File.Exists(filePath))
            {
                surveyFieldData = File.ReadAllText(filePath, Encoding.Default);
            }
        }

        /// <summary>
        /// Returns the whole CSV text with the system default encoding, or null when the file is
        /// absent, which callers treat as nothing to import.
        /// </summary>
        private string LoadCsvData(string tableName)
        {
            string filePath = Path.Combine(ImportPath, tableName + ".csv");
            if (!File.Exists(filePath))
            {
                return null;
            }
            return File.ReadAllText(filePath, Encoding.Default);
        }

        /// <summary>
        /// Reads a dictionary stored as child elements of the root, each with Key and Value
        /// children whose text is itself serialized XML; a Key whose InnerText is
        /// &lt;int&gt;5&lt;/int&gt; deserializes to 5. Elements without Key or Value are skipped,
        /// and a repeated key makes Add throw.
        /// </summary>
        private static Dictionary<TKey, TValue> XmlDeserializeDictionary<TKey, TValue>(Stream stream)
        {
            Dictionary<TKey, TValue> dict = new Dictionary<TKey, TValue>();
            XmlDocument document = new XmlDocument();
            // Turns off resolution of external resources while the document loads.
            document.XmlResolver = null;
            document.Load(stream);
            XmlSerializer serializerKey = new XmlSerializer(typeof(TKey));
            XmlSerializer serializerValue = new XmlSerializer(typeof(TValue));
            XmlElement root = document.DocumentElement;
            if (root != null)
            {
                foreach (XmlNode node in root.ChildNodes)
                {
                    // Key and Value are looked up as direct child elements by name.
                    XmlNode childNodeKey = node.SelectSingleNode("Key");
                    if (childNodeKey != null)
                    {
                        TKey key;
                        using (StringReader reader = new StringReader(childNodeKey.InnerText))
                        {
                            key = (TKey)serializerKey.Deserialize(reader);
                        }
                        XmlNode childNodeValue = node.SelectSingleNode("Value");
                        if (childNodeValue != null)
                        {
                            using (StringReader reader = new StringReader(childNodeValue.InnerText))
                            {
                                TValue value = (TValue)serializerValue.Deserialize(reader);
                                dict.Add(key, value);
                            }
                        }
                    }
                }
            }
            return dict;
        }

        #endregion

        #endregion
    }
}
