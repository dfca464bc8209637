using System.Windows.Forms;
using Ninject.Framework.WinForms;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    /// <summary>
    /// Interface definition for the VideoIdent setup view.
    /// </summary>
    public interface IVideoIdentSetupView : IView
    {
        /// <summary>
        /// Modal setup dialog; its two flags are read after the dialog closes.
        /// </summary>
        DialogResult ShowDialog(IWin32Window owner);
        /// <summary>
        /// Whether default cards of the older set should be created.
        /// </summary>
        bool CreateOld { get; }
        bool CreateNew { get; }
    }
}
