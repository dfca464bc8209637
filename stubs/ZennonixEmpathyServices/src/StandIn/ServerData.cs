// Replaces the Empathy server's database: the layout of the stand-in's starting data file (EmpathyServerData.xml).
using System.Xml.Serialization;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.ReportingClient;
using Zennonix.Empathy.Services.SecurityClient;
using MediaCategory = Zennonix.Empathy.Services.MediaClient.MediaCategory;
using MediaImage = Zennonix.Empathy.Services.MediaClient.MediaImage;
using MediaItem = Zennonix.Empathy.Services.MediaClient.MediaItem;

namespace Zennonix.Empathy.Services.StandIn
{
    [XmlRoot("EmpathyServerData")]
    public class ServerData
    {
        [XmlAttribute]
        public string Version { get; set; }
        public string BaseAddress { get; set; }
        public Tenant[] Tenants { get; set; }
        public TenantParameter[] TenantParameters { get; set; }
        public Server[] Servers { get; set; }
        public Link[] ServerMappings { get; set; }
        public Group[] Groups { get; set; }
        public Link[] GroupMappings { get; set; }
        public Routing[] Routings { get; set; }
        public PopupConnectFactor[] PopupConnectFactors { get; set; }
        public Module[] Modules { get; set; }
        public TenantModule[] TenantModules { get; set; }
        public TenantTemplate[] Templates { get; set; }
        public LocaleItem[] LocaleItems { get; set; }
        public User[] Users { get; set; }
        public Role[] Roles { get; set; }
        public Link[] UserRoles { get; set; }
        public RoleTarget[] RoleTargets { get; set; }
        public ConfigSection[] ConfigSections { get; set; }
        public ReportSession[] Sessions { get; set; }
        public Agenda[] Agendas { get; set; }
        public Link[] AgendaGroups { get; set; }
        public Invitation[] Invitations { get; set; }
        public TextBlockCategory[] TextBlockCategories { get; set; }
        public TextBlockItem[] TextBlockItems { get; set; }
        public WhatsAppNumber[] WhatsAppNumbers { get; set; }
        public FacebookPage[] FacebookPages { get; set; }
        // Rows as InsertData stores them (e.g. the filled surveys): semicolon CSV, header line first.
        public CsvRows[] CsvTables { get; set; }
        public IdCard[] IdCards { get; set; }
        public IdCardItem[] IdCardItems { get; set; }
        public IdCardData[] IdCardData { get; set; }
        public Reason[] Reasons { get; set; }
        public AbortReason[] AbortReasons { get; set; }
        public MediaCategory[] MediaCategories { get; set; }
        public MediaItem[] MediaItems { get; set; }
        public MediaImage[] MediaImages { get; set; }
        public FileContent[] FileContents { get; set; }
        public GlassServiceDevice[] GlassServiceDevices { get; set; }
        public Abuse[] ReportedAbuse { get; set; }
    }

    // A row of a mapping table: Left = first id of the pair (tenant, user or role), Right = second (server, group or role).
    public class Link
    {
        [XmlAttribute]
        public int Left { get; set; }
        [XmlAttribute]
        public int Right { get; set; }
    }

    public class RoleTarget
    {
        [XmlAttribute]
        public int RoleId { get; set; }
        [XmlAttribute]
        public SystemTarget Target { get; set; }
    }

    public class CsvRows
    {
        [XmlAttribute]
        public string Table { get; set; }
        [XmlText]
        public string Csv { get; set; }
    }

    public class ConfigSection
    {
        [XmlAttribute]
        public string Path { get; set; }
        [XmlText]
        public string Xml { get; set; }
    }

    // The bytes of a stored media file, base64.
    public class FileContent
    {
        [XmlAttribute]
        public int FileId { get; set; }
        [XmlText]
        public string Data { get; set; }
    }
}
