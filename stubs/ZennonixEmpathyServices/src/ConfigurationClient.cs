// Replaces the configuration data types of the Empathy server's client library (namespace ConfigurationClient).
using System;
using System.Collections.Generic;

namespace Zennonix.Empathy.Services.ConfigurationClient
{
    public class DbObject
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class Tenant : DbObject
    {
        public string Hash { get; set; }
        public string Title { get; set; }
        public string Address { get; set; }
        public string Contact { get; set; }
        public ObjectState State { get; set; }
    }

    public class TenantQuery
    {
        public int Id { get; set; }
        public string NameContains { get; set; }
        public string NameEquals { get; set; }
        public int ServerId { get; set; }
    }

    public class TenantParameter : DbObject
    {
        public int TenantId { get; set; }
        public string Value { get; set; }
    }

    public class Server : DbObject
    {
        public ServerType Type { get; set; }
        public ObjectState State { get; set; }
        public string Protocol { get; set; }
        public string Host { get; set; }
        public string Host2 { get; set; }
        public int Port { get; set; }
        public string Application { get; set; }
        public bool Recording { get; set; }
        public string SshUsername { get; set; }
        public string SshPassword { get; set; }
        public string SmtpUsername { get; set; }
        public string SmtpPassword { get; set; }
        public bool SmtpUseTls { get; set; }
        public string StreamServerApiUsername { get; set; }
        public string StreamServerApiPassword { get; set; }
        public string TurnServerUsername { get; set; }
        public string TurnServerPassword { get; set; }
    }

    public class ServerQuery
    {
        public int TenantId { get; set; }
        public ServerType ServerType { get; set; }
    }

    public class StreamServerStatistics
    {
        public int ServerId { get; set; }
        public int TenantCount { get; set; }
        public DateTime Created { get; set; }
    }

    public class Group : DbObject
    {
        public int TenantId { get; set; }
        public string Hash { get; set; }
        public string LdapGroupMatch { get; set; }
        public GroupType GroupType { get; set; }
        public int RoutingId { get; set; }
        public string InsightServiceGroup { get; set; }
        public string InsightLocation { get; set; }
        public string InsightDepartment { get; set; }
        public string ExtServiceUrl { get; set; }
        public string ExtServiceUsername { get; set; }
        public string ExtServicePassword { get; set; }
        public int OverflowGroupId { get; set; }
        public int OverflowCount { get; set; }
        public int OverflowQueueSize { get; set; }
        public bool OverflowShowReady { get; set; }
    }

    public class GroupQuery
    {
        public int Id { get; set; }
        public int TenantId { get; set; }
        public int UserIdEquals { get; set; }
        public string NameContains { get; set; }
        public GroupSortedBy SortBy { get; set; }
        public bool SortDesc { get; set; }
        // 0-based page; PageSize 0 = no paging
        public int PageNum { get; set; }
        public int PageSize { get; set; }
    }

    public class ClientUserGroupMapping
    {
        public Dictionary<int, int[]> GroupUserList { get; set; }
        public Dictionary<int, int[]> UserGroupList { get; set; }
    }

    public class Routing
    {
        public int Id { get; set; }
        public int TenantId { get; set; }
        public string Name { get; set; }
    }

    public class RoutingQuery
    {
        public int TenantId { get; set; }
    }

    public class Module : DbObject
    {
        public string ScriptPath { get; set; }
        public string ClassName { get; set; }
        public string InstanceName { get; set; }
    }

    public class ModuleQuery
    {
        public string Name { get; set; }
        public int TenantId { get; set; }
        public ClientType ClientType { get; set; }
    }

    public class TenantModule : DbObject
    {
        public int TenantId { get; set; }
        public int ModuleId { get; set; }
        public ClientType ClientType { get; set; }
        public int LogLevel { get; set; }
        public bool Load { get; set; }
        public string Parameters { get; set; }
    }

    public class TenantTemplate
    {
        public int Id { get; set; }
        public int TenantId { get; set; }
        public int GroupId { get; set; }
        public TemplateType TemplateType { get; set; }
        public string Template { get; set; }
    }

    public class TenantGroupspecificTemplate
    {
        public int GroupId { get; set; }
        public TemplateType TemplateType { get; set; }
    }

    public class TenantEmailTemplate
    {
        public int Id { get; set; }
        public int TenantId { get; set; }
        public int GroupId { get; set; }
        public string Name { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    public class LocaleItem
    {
        public string Locale { get; set; }
        public string Module { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class TenantLocaleItem : DbObject
    {
        public int TenantId { get; set; }
        public string Locale { get; set; }
        public string Module { get; set; }
        public string Value { get; set; }
    }

    public class LocalizationQuery
    {
        public string Locale { get; set; }
        public string Module { get; set; }
    }

    public class Localization
    {
        public string Locale { get; set; }
        public string Module { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class Agenda
    {
        public int Id { get; set; }
        public int TenantId { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string[] Items { get; set; }
    }

    public class Invitation
    {
        public int Id { get; set; }
        public int TenantId { get; set; }
        public string Hash { get; set; }
        public string Description { get; set; }
        public DateTime DateStart { get; set; }
        public DateTime DateEnd { get; set; }
        public DateTime TimeStart { get; set; }
        public DateTime TimeEnd { get; set; }
        public string Target { get; set; }
        public TargetType TargetType { get; set; }
        public string Email { get; set; }
        public bool Enabled { get; set; }
        public string AgentGroup { get; set; }
    }

    public class Abuse
    {
        public int Id { get; set; }
        public int TenantId { get; set; }
        public string Agent { get; set; }
        public string Reporter { get; set; }
        public string Reason { get; set; }
        public DateTime DateTime { get; set; }
    }

    public class TextBlockCategory
    {
        public int Id { get; set; }
        public int TenantId { get; set; }
        public int ParentId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class TextBlockItem
    {
        public int Id { get; set; }
        public int CategoryId { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
    }

    public class TextBlockCategoryGroup
    {
        public int Id { get; set; }
        public int CategoryId { get; set; }
        public int GroupId { get; set; }
    }

    public class WhatsAppNumber
    {
        public int Id { get; set; }
        public int TenantId { get; set; }
        public string Name { get; set; }
        public string AssignedGroup { get; set; }
    }

    public class FacebookPage
    {
        public int Id { get; set; }
        public int TenantId { get; set; }
        public string Name { get; set; }
        public string AssignedGroup { get; set; }
    }

    public class ChatTranscriptConfiguration
    {
        public int Id { get; set; }
        public int TenantId { get; set; }
        public string GroupHash { get; set; }
        public string ContentXml { get; set; }
    }

    public class PopupConnectFactor
    {
        public int Id { get; set; }
        public int TenantId { get; set; }
        public string Name { get; set; }
        public double Value { get; set; }
    }

    public class PopupConnectRule
    {
        public int Id { get; set; }
        public int TenantId { get; set; }
        public int FactorId { get; set; }
        public string GroupHash { get; set; }
    }

    public class Reason
    {
        public int Id { get; set; }
        public int TenantId { get; set; }
        public string Name { get; set; }
    }

    public class AbortReason
    {
        public int Id { get; set; }
        public int TenantId { get; set; }
        public string Name { get; set; }
    }

    public class ReasonGroup
    {
        public int ReasonId { get; set; }
        public int GroupId { get; set; }
    }

    public class AbortReasonGroup
    {
        public int AbortReasonId { get; set; }
        public int GroupId { get; set; }
    }

    public class IdCardGroup
    {
        public int IdCardId { get; set; }
        public int GroupId { get; set; }
    }

    public class IdCardItemGroup
    {
        public int IdCardItemId { get; set; }
        public int GroupId { get; set; }
    }

    public class VideoIdentProcessGroup
    {
        public int VideoIdentProcessId { get; set; }
        public int GroupId { get; set; }
    }

    public class IdCard
    {
        public int Id { get; set; }
        public int TenantId { get; set; }
        public string Name { get; set; }
        public IdCardSecurityFeature SecurityFeatures { get; set; }
    }

    public class IdCardCoveringImage
    {
        public int Id { get; set; }
        public int IdCardId { get; set; }
        public string Title { get; set; }
        public string Image { get; set; }
        public string Overlay { get; set; }
    }

    public class IdCardItem
    {
        public int Id { get; set; }
        public int IdCardId { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public string Overlay { get; set; }
        // C# statements that check the read value `input` and return true when it is valid.
        public string Script { get; set; }
    }

    public class IdCardData
    {
        public int Id { get; set; }
        public int IdCardItemId { get; set; }
        public string Name { get; set; }
        public int SortIndex { get; set; }
        public IdCardDataType IdCardDataType { get; set; }
        public IdCardDataVisibility Visibility { get; set; }
    }

    public class VideoIdentProcess
    {
        public int Id { get; set; }
        public int TenantId { get; set; }
        public string Name { get; set; }
    }

    public class GlassServiceDevice
    {
        public int Id { get; set; }
        public int TenantId { get; set; }
        public string Name { get; set; }
        public string DeviceId { get; set; }
        public DateTime LastSeen { get; set; }
    }

    // A stored tenant is read as Active (copy of tenant parameters) and as Existing (licence
    // status): one state under two names.
    public enum ObjectState { Normal, New, Insert, Active, Enabled, Delete, Deleted, Existing = Active }

    public enum ServerType { All, Media, Streaming, LicenseServer, EmailServer, RecordingServer, TurnServer, AppViewServer }

    public enum TemplateType { Portal, IEWaitingTimeFormula }

    public enum ClientType { Agent, Patron, Customer, Vidiac }

    public enum GroupType { Deleted, Service, Organization }

    public enum GroupSortedBy { Name, Id }

    public enum TargetType { Agent, Group }

    public enum IdCardDataType { String, Date, Number }

    public enum IdCardDataVisibility { ReadWrite, ReadOnly, Hidden }

    [Flags]
    public enum IdCardSecurityFeature { Hologram = 1, Watermark = 2, Microprint = 4, Uv = 8 }
}
