/*
 * Modal theme loader view that, like its presenter, returns template strings by TemplateType.
 */
using System.Windows.Forms;

using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IThemeLoaderView : Ninject.Framework.WinForms.IView
    {
        DialogResult ShowDialog(IWin32Window owner);

        string GetTemplate(TemplateType templateType);
    }
}
