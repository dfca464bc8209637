/*
 * Exposes a media file record read-only. Each property except Type and IsModified reads the record
 * on every access, so it reflects later changes to that record. The caller supplies Type; it is
 * not read from the record.
 */
using System;

using Zennonix.Empathy.Services.MediaClient;

namespace Zennonix.Empathy.Admin.Data.Media
{
	/// <summary>
	/// Read-only view of a stored media file record, typed by the item it belongs to.
	/// </summary>
	public class EmpathyMediaBaseObject : IMediaBaseObject
	{
        public MediaBaseObject BaseObject { get; private set; }
        public MediaItemType Type { get; private set; }
        public int Id { get { return BaseObject.Id; } }
        public string Name { get { return BaseObject.Name; } }
        public string Description { get { return BaseObject.Description; } }
        public string Guid { get { return BaseObject.Guid; } }
        public string FileName { get { return BaseObject.FileName; } }
        public int FileSize { get { return BaseObject.FileSize; } }
        /// <summary>
        /// This flag is kept only here and never written to the record, and nothing in this class
        /// sets it.
        /// </summary>
        public bool IsModified { get; set; }

        public EmpathyMediaBaseObject(MediaBaseObject baseObject, MediaItemType type)
        {
            BaseObject = baseObject;
            Type = type;
        }

        public override string ToString()
        {
            return Name;
        }
	}
}
