/*
 * A TV background editor presenter handles one image per group in an image category, plus a
 * setting for the image shown after a call.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    using System.Collections.Generic;
    using System.Drawing;

    using Zennonix.Empathy.Admin.Data.Configuration;
    using Zennonix.Empathy.Services.MediaClient;

    using Ninject.Framework.WinForms;

    /// <summary>
    /// None is the first member, so it is the default value of this enum.
    /// </summary>
    public enum TvBackgroundAfterCallImage
    {
        None,
        KeepImage,
        RemoveImage,
        ReadyImage,
    }

    public interface ITvBackgroundEditorPresenter : IPresenter
    {
        IEnumerable<IGroup> Groups { get; }
        MediaCategory ImageCategory { get; }
        /// <summary>
        /// Read-only here; it is changed through UpdateAfterCallImage.
        /// </summary>
        TvBackgroundAfterCallImage AfterCallImage { get; }

        IEnumerable<IGroup> CollectGroups(string tenantText, string readyText);
        Image LoadImage(IGroup group);
        MediaItem GetOrCreateMediaItem(IGroup group);
        void RemoveImage(IGroup group);
        void UpdateAfterCallImage(TvBackgroundAfterCallImage afterCallImage);
    }
}
