/*
 * Theme creator presenter with a settable Name and theme colours and screenshots held as lists. It
 * adds templates by TemplateType and XML text, detects theme colours, and saves to or merges from
 * an XML file.
 */
using System.Collections.Generic;
using System.Drawing;

using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IThemeCreatorPresenter : Ninject.Framework.WinForms.IPresenter
    {
        string Name { get; set; }

        IList<IThemeColor> ThemeColors { get; }

        IList<Bitmap> Screenshots { get; }

        void AddTemplate(TemplateType templateType, string templateXml);
        void DetectThemeColors();
        void SaveToXml(string fileName);
        void MergeFromXml(string fileName);
    }
}
