using System;
using Zennonix.Empathy.Admin.ApplicationLogic.Media;
using Zennonix.Empathy.Services.MediaClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// Asks for the type of a new media item.
	/// </summary>
	public class SelectMediaTypeView : PickListDialog, ISelectMediaTypeView
	{
		public SelectMediaTypeView() : base("New media item")
		{
			ShowEntries(Enum.GetValues(typeof(MediaItemType)));
			list.SelectedIndex = 0;
		}

		public MediaItemType SelectedType
		{
			get { return (MediaItemType)list.SelectedItem; }
		}
	}
}
