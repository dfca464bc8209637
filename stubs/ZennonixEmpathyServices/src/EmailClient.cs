// Replaces the e-mail, system and application types of the Empathy server's client library.
namespace Zennonix.Empathy.Services.EmailClient
{
    // Recorded: the stand-in keeps the mail (no mail server); Failed: no valid recipient.
    public enum EmailResult { Unknown, Recorded, Failed }
}

namespace Zennonix.Empathy.Services.SystemClient
{
    public class EmpathyCapabilities
    {
        public string ServerVersion { get; set; }
    }
}

namespace Zennonix.Empathy.Services.ApplicationClient
{
    public class ApplicationInfo
    {
        public string Name { get; set; }
        public string Version { get; set; }
    }
}
