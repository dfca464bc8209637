/*
 * Theme creator view, shown modally over an owner window, whose DetectThemeColors takes a theme
 * name, unlike the presenter's.
 */
using System.Windows.Forms;

using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IThemeCreatorView : Ninject.Framework.WinForms.IView
    {
        void AddTemplate(TemplateType templateType, string templateXml);
        void DetectThemeColors(string themeName);

        DialogResult ShowDialog(IWin32Window owner);
    }
}
