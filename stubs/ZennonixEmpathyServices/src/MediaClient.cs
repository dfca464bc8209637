// Replaces the media data types of the Empathy server's client library (namespace MediaClient).
using System;
using System.Xml.Serialization;

namespace Zennonix.Empathy.Services.MediaClient
{
    [XmlType("MediaTenant")]
    public class Tenant
    {
        public int Id { get; set; }
    }

    public class MediaQuery
    {
        public int TenantId { get; set; }
        public int CategoryId { get; set; }
        public int ItemId { get; set; }
        public MediaItemType Type { get; set; }
        public string Name { get; set; }
    }

    public class MediaCategory
    {
        public int Id { get; set; }
        public int TenantId { get; set; }
        public string Name { get; set; }
    }

    public class MediaCategoryGroup
    {
        public int Id { get; set; }
        public int CategoryId { get; set; }
        public int GroupId { get; set; }
    }

    public class MediaItem
    {
        public int Id { get; set; }
        public int CategoryId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Guid { get; set; }
        public MediaItemType ItemType { get; set; }
        public string VirtualPath { get; set; }
        public DateTime Created { get; set; }
        public string CreatedBy { get; set; }
    }

    public class MediaItemView
    {
        public int ItemId { get; set; }
        public string ItemName { get; set; }
        public string ItemDescription { get; set; }
        public int CategoryId { get; set; }
        public string ItemGuid { get; set; }
        public DateTime ItemCreated { get; set; }
        public string ItemCreatedBy { get; set; }
        public MediaItemType ItemType { get; set; }
        public int TenantId { get; set; }
        public string CategoryName { get; set; }
    }

    [XmlInclude(typeof(MediaImage)), XmlInclude(typeof(MediaVideo)), XmlInclude(typeof(MediaDocument)), XmlInclude(typeof(MediaForm)), XmlInclude(typeof(MediaLink))]
    public class MediaBaseObject
    {
        public int Id { get; set; }
        public int ItemId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Guid { get; set; }
        public string FileName { get; set; }
        public int FileSize { get; set; }
    }

    public class MediaImage : MediaBaseObject
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class MediaVideo : MediaBaseObject
    {
        public bool ConversionEnabled { get; set; }
    }

    public class MediaDocument : MediaBaseObject
    {
    }

    public class MediaForm : MediaBaseObject
    {
        public Field[] Fields { get; set; }
    }

    public class MediaLink : MediaBaseObject
    {
        public string Url { get; set; }
    }

    public class Field
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
    }

    public enum MediaItemType { Image, Video, Document, Form, Link, File, Screenshots }

    public enum DownloadSource { All, ConnectionServer, RemoteSource }
}
