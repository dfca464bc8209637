/*
 * Presenter and view contracts for chat transcript settings. The presenter offers a settable Dirty
 * flag, a PDF DocumentDescription, a template MediaForm with its fields, New, Load and Save, and a
 * template upload by file name that returns a bool.
 */
using System.Collections.Generic;

using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services.MediaClient;
using Zennonix.PdfDocDescription;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IChatTranscriptConfigurationPresenter : Ninject.Framework.WinForms.IPresenter
    {
        bool Dirty { get; set; }
        bool TranscriptEnabledText { get; set; }
        /// <summary>
        /// Typed as string, unlike the bool TranscriptEnabledText above it.
        /// </summary>
        string TranscriptEnabledVideo { get; set; }
        bool UseHtmlCover { get; set; }
        ITenantRepository TenantRepository { get; }
        DocumentDescription DocumentDescription { get; }
        IEnumerable<Field> TemplateFormFields { get; }
        MediaForm TemplateForm { get; }

        void New();
        void Load();
        void Save();
        bool UploadTemplate(string fileName);
    }

    public interface IChatTranscriptConfigurationView : Ninject.Framework.WinForms.IView
    {
        void ReloadConfiguration();
    }
}
