// Replaces the Empathy server's media service: categories, items and files in the shared store, chunked upload,
// downloads served by a small HTTP server on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zennonix.Empathy.Services.MediaClient;
using Zennonix.Empathy.Services.StandIn;

namespace Zennonix.Empathy.Services
{
    public class MediaService : IMediaService
    {
        static readonly Dictionary<string, KeyValuePair<int, MemoryStream>> uploads = new Dictionary<string, KeyValuePair<int, MemoryStream>>();

        static ServerStore S { get { return ServerStore.Shared; } }

        public string BaseUrl
        {
            get { return MediaHttpServer.BaseUrl; }
        }

        public IEnumerable<MediaCategory> GetCategories()
        {
            return GetCategoriesByTenantId(S.SelectedTenantId);
        }

        public IEnumerable<MediaCategory> GetCategoriesByTenantId(int tenantId)
        {
            return S.Query<MediaCategory>(c => c.TenantId == tenantId);
        }

        public MediaCategory GetOrCreateCategory(MediaClient.Tenant tenant, string categoryName)
        {
            var tenantId = S.TenantOrSelected(tenant != null ? tenant.Id : 0);
            var category = S.Query<MediaCategory>(c => c.TenantId == tenantId && c.Name == categoryName).FirstOrDefault();
            if (category == null)
            {
                category = new MediaCategory { TenantId = tenantId, Name = categoryName };
                S.Save(category);
            }
            return category;
        }

        public void SaveCategory(MediaCategory category)
        {
            S.InSelectedTenant(category);
            S.Save(category, c => c.TenantId == category.TenantId && c.Name == category.Name);
        }

        public void DeleteCategory(MediaCategory category)
        {
            foreach (var item in S.Query<MediaItem>(i => i.CategoryId == category.Id))
                DeleteMediaItem(item);
            S.DeleteWhere<MediaCategoryGroup>(g => g.CategoryId == category.Id);
            S.Delete<MediaCategory>(category.Id);
        }

        public IEnumerable<MediaCategoryGroup> GetGroupStateByCategoryId(int categoryId)
        {
            return S.Query<MediaCategoryGroup>(g => g.CategoryId == categoryId);
        }

        // Replaces the category's group list with the given one.
        public void SetGroupStateByCategoryId(int categoryId, IEnumerable<MediaCategoryGroup> groups)
        {
            S.DeleteWhere<MediaCategoryGroup>(g => g.CategoryId == categoryId);
            foreach (var group in groups ?? new MediaCategoryGroup[0])
                S.Save(new MediaCategoryGroup { CategoryId = categoryId, GroupId = group.GroupId });
        }

        // {CategoryId} or {TenantId} (0 = selected tenant), Name = part of the item name ("" = all).
        public IEnumerable<MediaItemView> LoadMediaItems(MediaQuery query)
        {
            query = query ?? new MediaQuery();
            var categories = query.CategoryId != 0
                ? S.Query<MediaCategory>(c => c.Id == query.CategoryId)
                : GetCategoriesByTenantId(S.TenantOrSelected(query.TenantId)).ToList();
            return S.Query<MediaItem>(i => categories.Any(c => c.Id == i.CategoryId)
                    && (string.IsNullOrEmpty(query.Name) || (i.Name ?? "").IndexOf(query.Name, StringComparison.OrdinalIgnoreCase) >= 0))
                .Select(i =>
                {
                    var category = categories.First(c => c.Id == i.CategoryId);
                    return new MediaItemView
                    {
                        ItemId = i.Id, ItemName = i.Name, ItemDescription = i.Description, CategoryId = i.CategoryId,
                        ItemGuid = i.Guid, ItemCreated = i.Created, ItemCreatedBy = i.CreatedBy, ItemType = i.ItemType,
                        TenantId = category.TenantId, CategoryName = category.Name
                    };
                }).ToList();
        }

        public MediaItem GetMediaItemById(int itemId)
        {
            return S.Get<MediaItem>(itemId);
        }

        public MediaItem GetMediaItemByName(MediaCategory category, string itemName)
        {
            return S.Query<MediaItem>(i => i.CategoryId == category.Id && i.Name == itemName).FirstOrDefault();
        }

        public void SaveMediaItem(MediaItem item)
        {
            if (S.Get<MediaCategory>(item.CategoryId) == null)
                return;
            var stored = item.Id != 0 ? S.Get<MediaItem>(item.Id) : null;
            if (stored != null)
            {
                item.Created = stored.Created;
                item.CreatedBy = stored.CreatedBy;
            }
            else
            {
                var me = new SecurityService().GetMyUser();
                item.Created = DateTime.UtcNow;
                item.CreatedBy = me != null ? me.Name : ServiceConfiguration.Username;
            }
            if (string.IsNullOrEmpty(item.Guid))
                item.Guid = Guid.NewGuid().ToString("D");
            S.Save(item);
        }

        public void UpdateNameDescription(MediaItem item)
        {
            var stored = S.Get<MediaItem>(item.Id);
            if (stored == null)
                return;
            stored.Name = item.Name;
            stored.Description = item.Description;
            S.Save(stored);
        }

        public void DeleteMediaItem(MediaItem item)
        {
            foreach (var file in S.Query<MediaBaseObject>(f => f.ItemId == item.Id))
                DeleteMediaItemFile(file);
            S.Delete<MediaItem>(item.Id);
        }

        static Type FileType(MediaItemType type)
        {
            switch (type)
            {
                case MediaItemType.Video: return typeof(MediaVideo);
                case MediaItemType.Document:
                case MediaItemType.File: return typeof(MediaDocument);
                case MediaItemType.Form: return typeof(MediaForm);
                case MediaItemType.Link: return typeof(MediaLink);
                default: return typeof(MediaImage);
            }
        }

        // An item of type File holds a file of any kind (the chat transcript template is a form).
        static bool Holds(MediaItemType type, MediaBaseObject file)
        {
            return type == MediaItemType.File || FileType(type) == file.GetType();
        }

        // Files of {ItemId, Type}; with a TenantId or CategoryId the item must also lie there.
        public IEnumerable<MediaBaseObject> GetMediaItemFiles(MediaQuery query)
        {
            var item = S.Get<MediaItem>(query.ItemId);
            var category = item != null ? S.Get<MediaCategory>(item.CategoryId) : null;
            if (category == null || (query.CategoryId != 0 && query.CategoryId != category.Id) || (query.TenantId != 0 && query.TenantId != category.TenantId))
                return new MediaBaseObject[0];
            return S.Query<MediaBaseObject>(f => f.ItemId == item.Id && Holds(query.Type, f));
        }

        public void DeleteMediaItemFile(MediaBaseObject file)
        {
            lock (S)
                S.FileContents.Remove(file.Id);
            S.Delete<MediaBaseObject>(file.Id);
        }

        void SaveFile(MediaBaseObject file)
        {
            var item = S.Get<MediaItem>(file.ItemId);
            if (item == null || !Holds(item.ItemType, file))
                return;
            if (string.IsNullOrEmpty(file.Guid))
                file.Guid = Guid.NewGuid().ToString("D");
            S.Save(file);
        }

        public void SaveImage(MediaImage image) { SaveFile(image); }

        public void SaveVideo(MediaVideo video) { SaveFile(video); }

        public void SaveDocument(MediaDocument document) { SaveFile(document); }

        public void SaveForm(MediaForm form) { SaveFile(form); }

        public void SaveLink(MediaLink link) { SaveFile(link); }

        public string RequestDownload(MediaBaseObject file, DownloadSource source)
        {
            var stored = S.Get<MediaBaseObject>(file.Id);
            if (stored == null)
                return null;
            return string.Format("{0}files/{1}/{2}", BaseUrl, stored.Id, Uri.EscapeDataString(stored.FileName ?? stored.Guid ?? "file"));
        }

        // A new file (Id 0) is stored under the item first, its Id written back; a stored file takes
        // what the caller changed on it, such as its name. null = item unknown.
        public string BeginUpload(MediaItem item, MediaBaseObject file)
        {
            if (item == null || file == null || S.Get<MediaItem>(item.Id) == null)
                return null;
            if (file.Id == 0)
                file.ItemId = item.Id;
            else if (S.Get<MediaBaseObject>(file.Id) == null)
                return null;
            SaveFile(file);
            if (file.Id == 0)
                return null;
            var uploadId = Guid.NewGuid().ToString("N");
            lock (uploads)
                uploads[uploadId] = new KeyValuePair<int, MemoryStream>(file.Id, new MemoryStream());
            return uploadId;
        }

        public bool UploadDataChunk(string uploadId, byte[] chunk)
        {
            lock (uploads)
            {
                KeyValuePair<int, MemoryStream> upload;
                if (uploadId == null || !uploads.TryGetValue(uploadId, out upload))
                    return false;
                upload.Value.Write(chunk, 0, chunk.Length);
                return true;
            }
        }

        // cancel = false keeps the file: its bytes are stored and FileSize set.
        public void EndUpload(string uploadId, bool cancel)
        {
            KeyValuePair<int, MemoryStream> upload;
            lock (uploads)
            {
                if (uploadId == null || !uploads.TryGetValue(uploadId, out upload))
                    return;
                uploads.Remove(uploadId);
            }
            var stored = S.Get<MediaBaseObject>(upload.Key);
            if (cancel || stored == null)
                return;
            var bytes = upload.Value.ToArray();
            lock (S)
                S.FileContents[stored.Id] = bytes;
            stored.FileSize = bytes.Length;
            var form = stored as MediaForm;
            if (form != null)
                form.Fields = FormFields(bytes);
            S.Save(stored);
        }

        // The form fields of an uploaded PDF form, by name; none when the file is no readable PDF.
        static Field[] FormFields(byte[] pdf)
        {
            try
            {
                using (var stream = new MemoryStream(pdf))
                {
                    var form = PdfSharpCore.Pdf.IO.PdfReader.Open(stream, PdfSharpCore.Pdf.IO.PdfDocumentOpenMode.Import).AcroForm;
                    return form == null ? new Field[0] : form.Fields.Names.Select(name => new Field { Name = name }).ToArray();
                }
            }
            catch (Exception)
            {
                return new Field[0];
            }
        }
    }
}
