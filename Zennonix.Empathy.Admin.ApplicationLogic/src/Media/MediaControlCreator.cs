/*
 * Maps media item types to control types and builds a detail control for an item on demand.
 * Register and Create share the controlTypes dictionary under a lock, and Create releases the lock
 * before constructing the control. A control that implements IMediaDetails is given the injected
 * media service, is adapted when the current access is read-only super user, and has its
 * ContentUpdated event relayed through this class's own event. Release removes that relay and
 * disposes the control.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Media
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    using Ninject.Core;

    using Zennonix.Empathy.Admin.ApplicationLogic.Security;
    using Zennonix.Empathy.Admin.Data.Media;
    using Zennonix.Empathy.Services;
    using Zennonix.Empathy.Services.MediaClient;

    /// <summary>
    /// Creates the detail control registered for a media item's type and forwards its content
    /// updates.
    /// </summary>
    public class MediaControlCreator : IMediaControlCreator
    {
        private readonly Dictionary<MediaItemType, Type> controlTypes = new Dictionary<MediaItemType, Type>();

        [Inject]
        public IMediaService MediaService { get; set; }

        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        public event EventHandler ContentUpdated;

        public void Register(MediaItemType mediaType, Type controlType)
        {
            lock (controlTypes)
            {
                // Indexer assignment, so registering the same media type again replaces the
                // earlier control type instead of throwing.
                controlTypes[mediaType] = controlType;
            }
        }

        /// <summary>
        /// Returns null when no control type is registered for the item's type.
        /// </summary>
        public Control Create(IMediaItem mediaItem)
        {
            Type controlType;
            lock (controlTypes)
            {
                if (!controlTypes.TryGetValue(mediaItem.Type, out controlType))
                {
                    return null;
                }
            }

            // The registered type needs a public parameterless constructor. A control that does
            // not implement IMediaDetails is returned as is, with no service, read-only adaptation
            // or event relay.
            var control = (Control)Activator.CreateInstance(controlType);
            var details = control as IMediaDetails;
            if (details != null)
            {
                details.Assign(MediaService, mediaItem);
                if (CurrentAccess.IsReadOnlySuperUser)
                {
                    details.AdaptToReadOnlySuperUser();
                }
                details.ContentUpdated += OnContentUpdated;
            }
            return control;
        }

        public void Release(Control control)
        {
            var details = control as IMediaDetails;
            if (details != null)
            {
                details.ContentUpdated -= OnContentUpdated;
            }
            control.Dispose();
        }

        private void OnContentUpdated(object sender, EventArgs e)
        {
            // Copying the delegate first keeps a subscriber that removes itself between the check
            // and the call from causing a null invocation; the sender passed on is the detail
            // control.
            var handler = ContentUpdated;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }
}
