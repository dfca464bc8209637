/*
 * A media detail control is given a media service and item through Assign; the trailer editor's
 * AssignWaitingImage receives one.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Media
{
    using System;

    using Zennonix.Empathy.Admin.Data.Media;
    using Zennonix.Empathy.Services;

    public interface IMediaDetails
    {
        event EventHandler ContentUpdated;

        void Assign(IMediaService mediaService, IMediaItem mediaItem);
        void AdaptToReadOnlySuperUser();
    }
}
