/*
 * Media item contract that extends IEmpathyObject with type, files, category, tenant and creation
 * details. IsModified has a setter here as well as SetAsModified, and ReplaceFiles takes a new set
 * of files.
 */
using System;
using System.Collections.Generic;

using Zennonix.Empathy.Services.MediaClient;

namespace Zennonix.Empathy.Admin.Data.Media
{
    public interface IMediaItem : IEmpathyObject
    {
        MediaItemType Type { get; }
        IEnumerable<IMediaBaseObject> Files { get; }
        Int32 CategoryId { get; }
        Int32 TenantId { get; }
        Boolean IsModified { get; set; }
        String CategoryName { get; }
        String Guid { get; }
        DateTime Created { get; }
        String CreatedBy { get; }

        void SetAsModified();
        void ReplaceFiles(IEnumerable<IMediaBaseObject> mediaFiles);
    }
}
