// Replaces the Empathy server's configuration service: tenants, servers, groups, modules, templates, texts and
// video-ident data kept in the shared in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.StandIn;

namespace Zennonix.Empathy.Services
{
    public class ConfigurationService : IConfigurationService
    {
        static ServerStore S { get { return ServerStore.Shared; } }

        static bool Same(string a, string b)
        {
            return !string.IsNullOrEmpty(a) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        static bool Contains(string text, string part)
        {
            return string.IsNullOrEmpty(part) || (text ?? "").IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        #region session / misc

        public string BaseAddress
        {
            get { return ServiceConfiguration.CurrentBaseAddress; }
        }

        public void SelectTenant(int tenantId)
        {
            S.SelectedTenantId = tenantId;
        }

        // The tenant's time zone is its tenant parameter "TimeZone" (a system time zone id); none = UTC.
        public DateTime AdjustToTenantTime(int tenantId, DateTime utcNow)
        {
            var zone = GetTenantParameters(tenantId).FirstOrDefault(p => p.Name == "TimeZone");
            if (zone == null || string.IsNullOrEmpty(zone.Value))
                return utcNow;
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utcNow, DateTimeKind.Utc), TimeZoneInfo.FindSystemTimeZoneById(zone.Value));
        }

        // Rows of a semicolon CSV chunk (header line first) are stored under the table name; returns the rows stored.
        public int InsertData(string tableName, string csvChunk)
        {
            return S.AddCsvRows(tableName, csvChunk);
        }

        public string GetEmpathyConfigSection(string sectionPath)
        {
            var section = (S.Data.ConfigSections ?? new ConfigSection[0]).FirstOrDefault(s => Same(s.Path, sectionPath));
            return section != null ? section.Xml.Trim() : null;
        }

        #endregion

        #region tenants and tenant parameters

        public IEnumerable<Tenant> GetTenants(TenantQuery query)
        {
            query = query ?? new TenantQuery();
            var mapped = query.ServerId != 0 ? S.Lefts("ServerMapping", query.ServerId) : null;
            return S.Query<Tenant>(t => (query.Id == 0 || t.Id == query.Id)
                && (query.NameEquals == null || string.Equals(t.Name, query.NameEquals, StringComparison.OrdinalIgnoreCase))
                && Contains(t.Name, query.NameContains)
                && (mapped == null || mapped.Contains(t.Id)));
        }

        public void SaveTenant(Tenant tenant)
        {
            // An inserted tenant is stored as an existing one.
            if (tenant.State == ObjectState.Insert)
                tenant.State = ObjectState.Existing;
            S.Save(tenant, t => Same(t.Name, tenant.Name) || (!string.IsNullOrEmpty(tenant.Hash) && t.Hash == tenant.Hash), "Tenant");
        }

        public void DeleteTenant(Tenant tenant)
        {
            S.DeleteWhere<TenantParameter>(p => p.TenantId == tenant.Id);
            S.RemoveLinks("ServerMapping", l => l.Left == tenant.Id);
            S.Delete<Tenant>(tenant.Id, "Tenant");
        }

        public IEnumerable<TenantParameter> GetTenantParameters(int tenantId)
        {
            tenantId = S.TenantOrSelected(tenantId);
            return S.Query<TenantParameter>(p => p.TenantId == tenantId);
        }

        public void SaveTenantParameter(TenantParameter parameter)
        {
            S.InSelectedTenant(parameter);
            S.Save(parameter, p => p.TenantId == parameter.TenantId && p.Name == parameter.Name);
        }

        public void DeleteTenantParameter(TenantParameter parameter)
        {
            S.Delete<TenantParameter>(parameter.Id);
        }

        #endregion

        #region servers

        public IEnumerable<Server> GetServers(ServerQuery query)
        {
            query = query ?? new ServerQuery();
            var mapped = query.TenantId != 0 ? S.Rights("ServerMapping", query.TenantId) : null;
            return S.Query<Server>(s => (query.ServerType == ServerType.All || s.Type == query.ServerType)
                && (mapped == null || mapped.Contains(s.Id)));
        }

        public void SaveServer(Server server)
        {
            S.Save(server);
        }

        public void DeleteServer(Server server)
        {
            S.RemoveLinks("ServerMapping", l => l.Right == server.Id);
            S.Delete<Server>(server.Id);
        }

        public void AddServerMapping(int tenantId, int serverId)
        {
            S.AddLink("ServerMapping", tenantId, serverId);
        }

        public void RemoveServerMapping(int tenantId, int serverId)
        {
            S.RemoveLink("ServerMapping", tenantId, serverId);
        }

        public StreamServerStatistics GetStreamServerStatistics(int serverId)
        {
            if (S.Get<Server>(serverId) == null)
                return null;
            return new StreamServerStatistics { ServerId = serverId, TenantCount = S.Lefts("ServerMapping", serverId).Length, Created = DateTime.UtcNow };
        }

        #endregion

        #region groups, user/group mapping, routings

        public IEnumerable<Group> GetGroups(GroupQuery query)
        {
            query = query ?? new GroupQuery();
            var ofUser = query.UserIdEquals != 0 ? S.Rights("GroupMapping", query.UserIdEquals) : null;
            var groups = S.Query<Group>(g => (query.Id == 0 || g.Id == query.Id)
                && (query.Id != 0 || g.TenantId == S.TenantOrSelected(query.TenantId))
                && (ofUser == null || ofUser.Contains(g.Id))
                && Contains(g.Name, query.NameContains));
            return Page(groups, g => query.SortBy == GroupSortedBy.Id ? (object)g.Id : g.Name, query.SortDesc, query.PageNum, query.PageSize);
        }

        internal static IEnumerable<T> Page<T>(IEnumerable<T> items, Func<T, object> key, bool desc, int pageNum, int pageSize)
        {
            items = desc ? items.OrderByDescending(key) : items.OrderBy(key);
            return (pageSize > 0 ? items.Skip(pageNum * pageSize).Take(pageSize) : items).ToList();
        }

        public void SaveGroup(Group group)
        {
            S.InSelectedTenant(group);
            S.Save(group, g => (!string.IsNullOrEmpty(group.Hash) && g.Hash == group.Hash) || (g.TenantId == group.TenantId && Same(g.Name, group.Name)), "Group");
        }

        public void DeleteGroup(Group group)
        {
            S.RemoveLinks("GroupMapping", l => l.Right == group.Id);
            S.Delete<Group>(group.Id, "Group");
        }

        public void AddGroupMapping(int userId, int groupId)
        {
            S.AddLink("GroupMapping", userId, groupId);
            ServerStore.Raise("Group", "Updated", groupId);
        }

        public void RemoveGroupMapping(int userId, int groupId)
        {
            S.RemoveLink("GroupMapping", userId, groupId);
            ServerStore.Raise("Group", "Updated", groupId);
        }

        public ClientUserGroupMapping GetUserGroupMapping(int tenantId)
        {
            tenantId = S.TenantOrSelected(tenantId);
            var groups = S.Query<Group>(g => g.TenantId == tenantId).Select(g => g.Id).ToList();
            var users = S.Query<SecurityClient.User>(u => u.TenantId == tenantId).Select(u => u.Id).ToList();
            return new ClientUserGroupMapping
            {
                GroupUserList = groups.ToDictionary(g => g, g => S.Lefts("GroupMapping", g).Where(users.Contains).ToArray()),
                UserGroupList = users.ToDictionary(u => u, u => S.Rights("GroupMapping", u).Where(groups.Contains).ToArray())
            };
        }

        public IEnumerable<Routing> GetRoutings(RoutingQuery query)
        {
            var tenantId = S.TenantOrSelected(query != null ? query.TenantId : 0);
            return S.Query<Routing>(r => r.TenantId == tenantId);
        }

        public void SaveRouting(Routing routing)
        {
            S.InSelectedTenant(routing);
            S.Save(routing);
        }

        // Groups routed by it are left without a routing.
        public void DeleteRouting(Routing routing)
        {
            foreach (var group in S.Query<Group>(g => g.RoutingId == routing.Id))
            {
                group.RoutingId = 0;
                S.Save(group, null, "Group");
            }
            S.Delete<Routing>(routing.Id);
        }

        #endregion

        #region modules

        public IEnumerable<Module> GetModules(ModuleQuery query)
        {
            var name = query != null ? query.Name : null;
            return S.Query<Module>(m => Contains(m.Name, name));
        }

        public void SaveModule(Module module)
        {
            S.Save(module, m => Same(m.Name, module.Name), "Module");
        }

        public void DeleteModule(Module module)
        {
            S.DeleteWhere<TenantModule>(t => t.ModuleId == module.Id);
            S.Delete<Module>(module.Id, "Module");
        }

        public IEnumerable<TenantModule> GetTenantModules(ModuleQuery query)
        {
            query = query ?? new ModuleQuery();
            var tenantId = S.TenantOrSelected(query.TenantId);
            return S.Query<TenantModule>(t => t.TenantId == tenantId && t.ClientType == query.ClientType && Contains(t.Name, query.Name));
        }

        public void SaveTenantModule(TenantModule tenantModule)
        {
            S.InSelectedTenant(tenantModule);
            S.Save(tenantModule);
        }

        public void DeleteTenantModule(TenantModule tenantModule)
        {
            S.Delete<TenantModule>(tenantModule.Id);
        }

        #endregion

        #region templates

        // A stored template of the tenant (and group) wins; else the tenant-wide one; else the server default (tenant 0).
        public string GetTemplate(int tenantId, TemplateType type, int groupId)
        {
            tenantId = S.TenantOrSelected(tenantId);
            var found = S.Query<TenantTemplate>(t => t.TemplateType == type && ((t.TenantId == tenantId && (t.GroupId == groupId || t.GroupId == 0)) || t.TenantId == 0))
                .OrderByDescending(t => t.TenantId == tenantId).ThenByDescending(t => t.GroupId == groupId).FirstOrDefault();
            return found != null ? found.Template : null;
        }

        public string SaveTemplate(int tenantId, TemplateType type, string template, int groupId)
        {
            tenantId = S.TenantOrSelected(tenantId);
            var stored = S.Query<TenantTemplate>(t => t.TenantId == tenantId && t.TemplateType == type && t.GroupId == groupId).FirstOrDefault()
                ?? new TenantTemplate { TenantId = tenantId, TemplateType = type, GroupId = groupId };
            stored.Template = template;
            S.Save(stored);
            return stored.Template;
        }

        public void ResetTemplate(int tenantId, TemplateType type, int groupId)
        {
            tenantId = S.TenantOrSelected(tenantId);
            S.DeleteWhere<TenantTemplate>(t => t.TenantId == tenantId && t.TemplateType == type && t.GroupId == groupId);
        }

        public IEnumerable<TenantTemplate> GetAllDbTemplates(int tenantId)
        {
            tenantId = S.TenantOrSelected(tenantId);
            return S.Query<TenantTemplate>(t => t.TenantId == tenantId);
        }

        public IEnumerable<TenantGroupspecificTemplate> GetAllGroupspecificTemplates(int tenantId)
        {
            return GetAllDbTemplates(tenantId).Where(t => t.GroupId != 0)
                .Select(t => new TenantGroupspecificTemplate { GroupId = t.GroupId, TemplateType = t.TemplateType }).ToList();
        }

        public void SaveEmailTemplate(TenantEmailTemplate template)
        {
            S.InSelectedTenant(template);
            S.Save(template);
        }

        #endregion

        #region localisation

        public IEnumerable<string> GetListLocales(int tenantId)
        {
            tenantId = S.TenantOrSelected(tenantId);
            return (S.Data.LocaleItems ?? new LocaleItem[0]).Select(i => i.Locale)
                .Concat(S.Query<TenantLocaleItem>(i => i.TenantId == tenantId).Select(i => i.Locale))
                .Where(l => !string.IsNullOrEmpty(l)).Distinct().OrderBy(l => l).ToList();
        }

        public IEnumerable<string> GetListModules()
        {
            return (S.Data.LocaleItems ?? new LocaleItem[0]).Select(i => i.Module).Where(m => !string.IsNullOrEmpty(m)).Distinct().OrderBy(m => m).ToList();
        }

        public IEnumerable<LocaleItem> GetLocalizations(LocalizationQuery query)
        {
            query = query ?? new LocalizationQuery();
            return (S.Data.LocaleItems ?? new LocaleItem[0])
                .Where(i => (query.Locale == null || Same(i.Locale, query.Locale)) && (query.Module == null || Same(i.Module, query.Module)))
                .Select(ServerStore.Clone).ToList();
        }

        // A global text replaces the stored one of the same locale, module and name, or is added.
        public void SaveLocalization(LocaleItem item)
        {
            lock (S)
            {
                var items = (S.Data.LocaleItems ?? new LocaleItem[0])
                    .Where(i => !(Same(i.Locale, item.Locale) && Same(i.Module, item.Module) && i.Name == item.Name)).ToList();
                items.Add(ServerStore.Clone(item));
                S.Data.LocaleItems = items.ToArray();
            }
        }

        public IEnumerable<TenantLocaleItem> GetTenantLocalizations(int tenantId, LocalizationQuery query)
        {
            query = query ?? new LocalizationQuery();
            tenantId = S.TenantOrSelected(tenantId);
            return S.Query<TenantLocaleItem>(i => i.TenantId == tenantId
                && (query.Locale == null || Same(i.Locale, query.Locale)) && (query.Module == null || Same(i.Module, query.Module)));
        }

        public void SaveTenantLocalization(TenantLocaleItem item)
        {
            S.InSelectedTenant(item);
            S.Save(item, i => i.TenantId == item.TenantId && i.Locale == item.Locale && i.Module == item.Module && i.Name == item.Name);
        }

        public void DeleteTenantLocalization(TenantLocaleItem item)
        {
            S.Delete<TenantLocaleItem>(item.Id);
        }

        #endregion

        #region agendas

        public IEnumerable<Agenda> GetAgendas(int tenantId)
        {
            tenantId = S.TenantOrSelected(tenantId);
            return S.Query<Agenda>(a => a.TenantId == tenantId);
        }

        public IEnumerable<int> GetAgendaGroupIds(int agendaId)
        {
            return S.Rights("AgendaGroup", agendaId);
        }

        public void SaveAgendaGroups(int agendaId, int[] addedGroupIds, int[] removedGroupIds)
        {
            S.ChangeLinks("AgendaGroup", agendaId, addedGroupIds, removedGroupIds);
        }

        public void SaveAgenda(Agenda agenda)
        {
            S.InSelectedTenant(agenda);
            S.Save(agenda);
        }

        public void DeleteAgenda(Agenda agenda)
        {
            S.RemoveLinks("AgendaGroup", l => l.Left == agenda.Id);
            S.Delete<Agenda>(agenda.Id);
        }

        #endregion

        #region invitations

        public IEnumerable<Invitation> GetInvitations(int tenantId)
        {
            tenantId = S.TenantOrSelected(tenantId);
            return S.Query<Invitation>(i => i.TenantId == tenantId);
        }

        public void SaveInvitation(Invitation invitation)
        {
            S.InSelectedTenant(invitation);
            if (string.IsNullOrEmpty(invitation.Hash))
                invitation.Hash = Guid.NewGuid().ToString("D");
            S.Save(invitation);
        }

        public void DeleteInvitation(Invitation invitation)
        {
            S.Delete<Invitation>(invitation.Id);
        }

        // Another enabled invitation of the same target whose start..end span overlaps this one. Stored times are
        // UTC; an unsaved invitation carries the local times of the editor.
        public bool HasInvitationConflict(Invitation invitation)
        {
            var tenantId = S.TenantOrSelected(invitation.TenantId);
            var start = invitation.TimeStart.ToUniversalTime();
            var end = invitation.TimeEnd.ToUniversalTime();
            return S.Query<Invitation>(i => i.TenantId == tenantId && i.Id != invitation.Id && i.Enabled
                && i.Target == invitation.Target && i.TargetType == invitation.TargetType
                && i.TimeStart.ToUniversalTime() < end && start < i.TimeEnd.ToUniversalTime()).Any();
        }

        #endregion

        #region reported abuse

        public IEnumerable<Abuse> GetReportedAbuse(int tenantId)
        {
            tenantId = S.TenantOrSelected(tenantId);
            return S.Query<Abuse>(a => a.TenantId == tenantId);
        }

        public void DeleteReportedAbuse(Abuse abuse)
        {
            if (abuse.Id != 0)
                S.Delete<Abuse>(abuse.Id);
            else
                S.DeleteWhere<Abuse>(a => a.Agent == abuse.Agent && a.DateTime == abuse.DateTime);
        }

        #endregion

        #region text blocks

        public IEnumerable<TextBlockCategory> GetTextBlockCategories(int tenantId)
        {
            tenantId = S.TenantOrSelected(tenantId);
            return S.Query<TextBlockCategory>(c => c.TenantId == tenantId);
        }

        public void SaveTextBlockCategory(TextBlockCategory category)
        {
            S.InSelectedTenant(category);
            S.Save(category);
        }

        public void DeleteTextBlockCategory(TextBlockCategory category)
        {
            foreach (var child in S.Query<TextBlockCategory>(c => c.ParentId == category.Id && c.Id != category.Id))
                DeleteTextBlockCategory(child);
            S.DeleteWhere<TextBlockItem>(i => i.CategoryId == category.Id);
            S.DeleteWhere<TextBlockCategoryGroup>(g => g.CategoryId == category.Id);
            S.Delete<TextBlockCategory>(category.Id);
        }

        public IEnumerable<TextBlockItem> GetTextBlockItemsByCategoryId(int categoryId)
        {
            return S.Query<TextBlockItem>(i => i.CategoryId == categoryId);
        }

        public void SaveTextBlockItem(TextBlockItem item)
        {
            S.Save(item);
        }

        public void DeleteTextBlockItem(TextBlockItem item)
        {
            S.Delete<TextBlockItem>(item.Id);
        }

        public IEnumerable<TextBlockCategoryGroup> GetTextBlockCategoryGroupsByCategoryId(int categoryId)
        {
            return S.Query<TextBlockCategoryGroup>(g => g.CategoryId == categoryId);
        }

        // Replaces the category's group list with the given one.
        public void SetTextBlockCategoryGroupsByCategoryId(int categoryId, IEnumerable<TextBlockCategoryGroup> groups)
        {
            S.DeleteWhere<TextBlockCategoryGroup>(g => g.CategoryId == categoryId);
            foreach (var group in groups ?? new TextBlockCategoryGroup[0])
                S.Save(new TextBlockCategoryGroup { CategoryId = categoryId, GroupId = group.GroupId });
        }

        #endregion

        #region WhatsApp / Facebook

        public IEnumerable<WhatsAppNumber> GetWhatsAppNumbers(int tenantId)
        {
            tenantId = S.TenantOrSelected(tenantId);
            return S.Query<WhatsAppNumber>(n => n.TenantId == tenantId);
        }

        public void SaveWhatsAppNumber(WhatsAppNumber number)
        {
            S.InSelectedTenant(number);
            S.Save(number, n => n.Name == number.Name);
        }

        public void DeleteWhatsAppNumber(WhatsAppNumber number)
        {
            S.Delete<WhatsAppNumber>(number.Id);
        }

        public IEnumerable<FacebookPage> GetFacebookPages(int tenantId)
        {
            tenantId = S.TenantOrSelected(tenantId);
            return S.Query<FacebookPage>(p => p.TenantId == tenantId);
        }

        public void SaveFacebookPage(FacebookPage page)
        {
            S.InSelectedTenant(page);
            S.Save(page, p => p.Name == page.Name);
        }

        public void DeleteFacebookPage(FacebookPage page)
        {
            S.Delete<FacebookPage>(page.Id);
        }

        #endregion

        #region chat transcript

        public ChatTranscriptConfiguration GetChatTranscriptConfiguration(int tenantId, string groupHash)
        {
            tenantId = S.TenantOrSelected(tenantId);
            return S.Query<ChatTranscriptConfiguration>(c => c.TenantId == tenantId && c.GroupHash == groupHash).FirstOrDefault();
        }

        // One configuration per tenant and group: saving a new one replaces the stored one.
        public void SaveChatTranscriptConfiguration(ChatTranscriptConfiguration configuration)
        {
            S.InSelectedTenant(configuration);
            if (configuration.Id == 0)
                S.DeleteWhere<ChatTranscriptConfiguration>(c => c.TenantId == configuration.TenantId && c.GroupHash == configuration.GroupHash);
            S.Save(configuration);
        }

        #endregion

        #region pop-up connect rules

        public IEnumerable<PopupConnectFactor> GetPopUpConnectFactors(int tenantId)
        {
            tenantId = S.TenantOrSelected(tenantId);
            return S.Query<PopupConnectFactor>(f => f.TenantId == tenantId);
        }

        public IEnumerable<PopupConnectRule> GetPopUpConnectRules(int tenantId)
        {
            tenantId = S.TenantOrSelected(tenantId);
            return S.Query<PopupConnectRule>(r => r.TenantId == tenantId);
        }

        public void SavePopUpConnectFactor(PopupConnectFactor factor)
        {
            S.InSelectedTenant(factor);
            S.Save(factor);
        }

        public void SavePopUpConnectRule(PopupConnectRule rule)
        {
            S.InSelectedTenant(rule);
            S.Save(rule);
        }

        public void DeletePopUpConnectRule(PopupConnectRule rule)
        {
            S.Delete<PopupConnectRule>(rule.Id);
        }

        #endregion

        #region video ident

        public IEnumerable<Reason> GetReasons(int tenantId)
        {
            tenantId = S.TenantOrSelected(tenantId);
            return S.Query<Reason>(r => r.TenantId == tenantId);
        }

        public void SaveReason(Reason reason)
        {
            S.InSelectedTenant(reason);
            S.Save(reason);
        }

        public void SaveReasonGroups(int reasonId, int[] addedGroupIds, int[] removedGroupIds)
        {
            S.ChangeLinks("ReasonGroup", reasonId, addedGroupIds, removedGroupIds);
        }

        public IEnumerable<ReasonGroup> GetReasonGroups(int reasonId)
        {
            return S.Rights("ReasonGroup", reasonId).Select(g => new ReasonGroup { ReasonId = reasonId, GroupId = g }).ToList();
        }

        public void DeleteReason(Reason reason)
        {
            S.RemoveLinks("ReasonGroup", l => l.Left == reason.Id);
            S.Delete<Reason>(reason.Id);
        }

        public IEnumerable<AbortReason> GetAbortReasons(int tenantId)
        {
            tenantId = S.TenantOrSelected(tenantId);
            return S.Query<AbortReason>(r => r.TenantId == tenantId);
        }

        public void SaveAbortReason(AbortReason abortReason)
        {
            S.InSelectedTenant(abortReason);
            S.Save(abortReason);
        }

        public void SaveAbortReasonGroups(int abortReasonId, int[] addedGroupIds, int[] removedGroupIds)
        {
            S.ChangeLinks("AbortReasonGroup", abortReasonId, addedGroupIds, removedGroupIds);
        }

        public IEnumerable<AbortReasonGroup> GetAbortReasonGroups(int abortReasonId)
        {
            return S.Rights("AbortReasonGroup", abortReasonId).Select(g => new AbortReasonGroup { AbortReasonId = abortReasonId, GroupId = g }).ToList();
        }

        public void DeleteAbortReason(AbortReason abortReason)
        {
            S.RemoveLinks("AbortReasonGroup", l => l.Left == abortReason.Id);
            S.Delete<AbortReason>(abortReason.Id);
        }

        public IEnumerable<IdCard> GetIdCards(int tenantId)
        {
            tenantId = S.TenantOrSelected(tenantId);
            return S.Query<IdCard>(c => c.TenantId == tenantId);
        }

        public void SaveIdCard(IdCard card)
        {
            S.InSelectedTenant(card);
            S.Save(card);
        }

        // Removes the card with its items (and their data), covering images and group links.
        public void DeleteIdCard(IdCard card)
        {
            foreach (var item in GetIdCardItems(card.Id))
                DeleteIdCardItem(item);
            S.DeleteWhere<IdCardCoveringImage>(c => c.IdCardId == card.Id);
            S.RemoveLinks("IdCardGroup", l => l.Left == card.Id);
            S.Delete<IdCard>(card.Id);
        }

        public void SaveCardGroups(int cardId, int[] addedGroupIds, int[] removedGroupIds)
        {
            S.ChangeLinks("IdCardGroup", cardId, addedGroupIds, removedGroupIds);
        }

        public IEnumerable<IdCardGroup> GetCardGroups(int cardId)
        {
            return S.Rights("IdCardGroup", cardId).Select(g => new IdCardGroup { IdCardId = cardId, GroupId = g }).ToList();
        }

        public IEnumerable<IdCardCoveringImage> GetIdCardCoveringImages(int cardId)
        {
            return S.Query<IdCardCoveringImage>(c => c.IdCardId == cardId);
        }

        public void SaveIdCardCoveringImage(IdCardCoveringImage image)
        {
            S.Save(image);
        }

        public void DeleteIdCardCoveringImage(IdCardCoveringImage image)
        {
            S.Delete<IdCardCoveringImage>(image.Id);
        }

        public IEnumerable<IdCardItem> GetIdCardItems(int cardId)
        {
            return S.Query<IdCardItem>(i => i.IdCardId == cardId);
        }

        public void SaveIdCardItem(IdCardItem item)
        {
            S.Save(item);
        }

        public void DeleteIdCardItem(IdCardItem item)
        {
            S.DeleteWhere<IdCardData>(d => d.IdCardItemId == item.Id);
            S.RemoveLinks("IdCardItemGroup", l => l.Left == item.Id);
            S.Delete<IdCardItem>(item.Id);
        }

        public void SaveCardItemGroups(int cardItemId, int[] addedGroupIds, int[] removedGroupIds)
        {
            S.ChangeLinks("IdCardItemGroup", cardItemId, addedGroupIds, removedGroupIds);
        }

        public IEnumerable<IdCardItemGroup> GetCardItemGroups(int cardItemId)
        {
            return S.Rights("IdCardItemGroup", cardItemId).Select(g => new IdCardItemGroup { IdCardItemId = cardItemId, GroupId = g }).ToList();
        }

        public IEnumerable<IdCardData> GetIdCardData(int cardItemId)
        {
            return S.Query<IdCardData>(d => d.IdCardItemId == cardItemId);
        }

        public void SaveIdCardData(IdCardData data)
        {
            S.Save(data);
        }

        public void DeleteIdCardData(IdCardData data)
        {
            S.Delete<IdCardData>(data.Id);
        }

        public IEnumerable<VideoIdentProcess> GetVideoIdentProcesses(int tenantId)
        {
            tenantId = S.TenantOrSelected(tenantId);
            return S.Query<VideoIdentProcess>(p => p.TenantId == tenantId);
        }

        public void SaveVideoIdentProcess(VideoIdentProcess process)
        {
            S.InSelectedTenant(process);
            S.Save(process);
        }

        public void SaveVideoIdentProcessAbortReasons(VideoIdentProcess process, int[] added, int[] removed)
        {
            S.ChangeLinks("ProcessAbortReason", process.Id, added, removed);
        }

        public void SaveVideoIdentProcessCards(VideoIdentProcess process, int[] added, int[] removed)
        {
            S.ChangeLinks("ProcessCard", process.Id, added, removed);
        }

        public void SaveVideoIdentProcessGroups(int processId, int[] added, int[] removed)
        {
            S.ChangeLinks("ProcessGroup", processId, added, removed);
        }

        public void SaveVideoIdentProcessReasons(VideoIdentProcess process, int[] added, int[] removed)
        {
            S.ChangeLinks("ProcessReason", process.Id, added, removed);
        }

        #endregion

        #region Glass devices

        public IEnumerable<GlassServiceDevice> GetGlassServiceDevices(int tenantId)
        {
            tenantId = S.TenantOrSelected(tenantId);
            return S.Query<GlassServiceDevice>(d => d.TenantId == tenantId);
        }

        public void DeleteGlassServiceDevice(GlassServiceDevice device)
        {
            S.Delete<GlassServiceDevice>(device.Id);
        }

        #endregion
    }

    // Semicolon CSV as written by the program's DataTableConverter: quoted fields double their quotes.
    static class Csv
    {
        public static List<string[]> Parse(string text)
        {
            var rows = new List<string[]>();
            var fields = new List<string>();
            var field = new System.Text.StringBuilder();
            bool quoted = false, any = false;
            text = text ?? "";
            for (int i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else if (c == '"') quoted = false;
                    else field.Append(c);
                }
                else if (c == '"') { quoted = true; any = true; }
                else if (c == ';') { fields.Add(field.ToString()); field.Clear(); any = true; }
                else if (c == '\r') { }
                else if (c == '\n')
                {
                    if (any || field.Length > 0) { fields.Add(field.ToString()); rows.Add(fields.ToArray()); }
                    fields.Clear(); field.Clear(); any = false;
                }
                else { field.Append(c); any = true; }
            }
            if (any || field.Length > 0) { fields.Add(field.ToString()); rows.Add(fields.ToArray()); }
            return rows;
        }
    }
}
