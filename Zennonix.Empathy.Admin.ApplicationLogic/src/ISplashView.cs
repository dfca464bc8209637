using System.Windows.Forms;

namespace Zennonix.Empathy.Admin.ApplicationLogic
{
    /// <summary>
    /// The about box.
    /// </summary>
    public interface ISplashView
    {
        DialogResult ShowDialog();
    }
}
