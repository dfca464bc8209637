/*
 * Backs the video identification data editor. It loads the data entries of one id card through the
 * configuration service, keeps them in SortIndex order, and forwards save and delete requests for
 * single entries. The view sets CurrentIdCardData before calling SaveIdCardData. Neither saving
 * nor deleting refreshes IdCardDataList, so ReloadIdCardData must be called afterwards to see the
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ninject.Core;
using Ninject.Framework.WinForms;

using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Admin.Data.Configuration;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public class VideoIdentDataPresenter : PresenterBase<IVideoIdentDataView>, IVideoIdentDataPresenter
    {
        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        /// <summary>
        /// The entry being edited; SaveIdCardData sends exactly this object.
        /// </summary>
        public IdCardData CurrentIdCardData { get; set; }

        public IEnumerable<IdCardData> IdCardDataList
        {
            get { return idCardDataList; }
        }

        /// <summary>
        /// Null until ReloadIdCardData runs for the first time.
        /// </summary>
        private List<IdCardData> idCardDataList;

        public void ReloadIdCardData(int idCardId)
        {
            LoadIdCardData(idCardId);
        }

        private void LoadIdCardData(int idCardId)
        {
            // A fresh list is built on each load, so a null reply from the service leaves an empty
            // list rather than the previous card's entries.
            idCardDataList = new List<IdCardData>();

            var data = ConfigurationService.GetIdCardData(idCardId);
            if (data != null)
            {
                // Entries are shown in SortIndex order, whatever order the service returns them
                // in.
                data = data.OrderBy(x => x.SortIndex);
                idCardDataList.AddRange(data);
            }
        }

        public void SaveIdCardData()
        {
            ConfigurationService.SaveIdCardData(CurrentIdCardData);
        }

        public void DeleteIdCardData(IdCardData idCardData)
        {
            ConfigurationService.DeleteIdCardData(idCardData);
        }

        public IdCardData CreateIdCardData(int idCardId)
        {
            // Builds an unsaved entry with default values for the given card. It is not added to
            // IdCardDataList, so it has to be assigned to CurrentIdCardData and saved separately.
            return (new IdCardData
            {
                IdCardItemId = idCardId,
                IdCardDataType = IdCardDataType.String,
                Name = "Name",
                Visibility = IdCardDataVisibility.ReadWrite
            });
        }
    }
}
