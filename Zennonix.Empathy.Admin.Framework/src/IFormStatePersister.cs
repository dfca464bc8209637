/*
 * Holds the form whose state an implementation persists.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    using System.Windows.Forms;

    public interface IFormStatePersister
    {
        Form Form { get; set; }
    }
}
