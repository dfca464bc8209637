/*
 * Carries a client session's language as a settable string.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Tools
{
    public class ClientSession
    {
        public string Language { get; set; }
    }
}
