/*
 * Theme loader presenter with a read-only Name, screenshots as an IEnumerable rather than an
 * IList, templates returned by TemplateType, and a LoadFromXml that returns a bool.
 */
using System.Collections.Generic;
using System.Drawing;

using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IThemeLoaderPresenter : Ninject.Framework.WinForms.IPresenter
    {
        string Name { get; }

        IList<IThemeColor> ThemeColors { get; }

        IEnumerable<Bitmap> Screenshots { get; }

        string GetTemplate(TemplateType templateType);

        bool LoadFromXml(string fileName);
    }
}
