// Replaces the e-mail and system types of the Empathy server's client library.
namespace Zennonix.Empathy.Services.EmailClient
{
    // Recorded: the stand-in keeps the mail (no mail server); Failed: no valid recipient.
    public enum EmailResult { Unknown, Recorded, Failed }
}

namespace Zennonix.Empathy.Services.SystemClient
{
    public class EmpathyCapabilities
    {
    }
}

