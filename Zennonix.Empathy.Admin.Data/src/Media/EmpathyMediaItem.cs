/*
 * Wraps a media item view record for editing. Name and Description write through, set IsModified
 * and raise PropertyChanged, while the other properties read the record without notification. The
 * file list is not part of the record; it lives in a private list that ReplaceFiles replaces.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Zennonix.Empathy.Services.MediaClient;

namespace Zennonix.Empathy.Admin.Data.Media
{
	/// <summary>
	/// Wraps a media item view record; Name and Description write through to it, mark the item
	/// modified and raise a change notification. The files are set from outside with ReplaceFiles.
	/// </summary>
	public class EmpathyMediaItem : IMediaItem, IHasDescription, INotifyPropertyChanged
	{
        /// <summary>
        /// The list starts empty, so Files is never null even before ReplaceFiles runs.
        /// </summary>
        private List<IMediaBaseObject> files = new List<IMediaBaseObject>();

        public event PropertyChangedEventHandler PropertyChanged;

        public MediaItemView ItemView { get; private set; }
        public int Id { get { return ItemView.ItemId; } }
        public string Name { get { return ItemView.ItemName; } set { ItemView.ItemName = value; IsModified = true; OnPropertyChanged("Name"); } }
        public string Description { get { return ItemView.ItemDescription; } set { ItemView.ItemDescription = value; IsModified = true; OnPropertyChanged("Description"); } }
        public MediaItemType Type { get { return ItemView.ItemType; } }
        /// <summary>
        /// Returns the list itself, typed as IEnumerable, so callers cannot add to it without a
        /// cast.
        /// </summary>
        public IEnumerable<IMediaBaseObject> Files { get { return files; } }
        public int CategoryId { get { return ItemView.CategoryId; } }
        public int TenantId { get { return ItemView.TenantId; } }
        public bool IsModified { get; set; }
        public string CategoryName { get { return ItemView.CategoryName; } }
        public string Guid { get { return ItemView.ItemGuid; } }
        public DateTime Created { get { return ItemView.ItemCreated; } }
        public string CreatedBy { get { return ItemView.ItemCreatedBy; } }

        public EmpathyMediaItem(MediaItemView itemView)
        {
            ItemView = itemView;
        }

        public void SetAsModified()
        {
            IsModified = true;
        }

        /// <summary>
        /// A null argument gives an empty list. ToList copies the input, so later changes to the
        /// caller's collection do not show in Files. IsModified is not touched; only a Files change
        /// notification is raised.
        /// </summary>
        public void ReplaceFiles(IEnumerable<IMediaBaseObject> mediaFiles)
        {
            files = (mediaFiles ?? new IMediaBaseObject[0]).ToList();
            OnPropertyChanged("Files");
        }

        public override string ToString()
        {
            return Name;
        }

        protected void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
	}
}
