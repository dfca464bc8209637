/*
 * Read-only view of a media file: its identity, type, file name and size, its IsModified flag, and
 * BaseObject for the underlying MediaClient record.
 */
using System;

using Zennonix.Empathy.Services.MediaClient;

namespace Zennonix.Empathy.Admin.Data.Media
{
    public interface IMediaBaseObject
    {
        Int32 Id { get; }
        String Name { get; }
        String Description { get; }
        String Guid { get; }
        MediaItemType Type { get; }
        String FileName { get; }
        Int32 FileSize { get; }
        MediaBaseObject BaseObject { get; }

        Boolean IsModified { get; }
    }
}
