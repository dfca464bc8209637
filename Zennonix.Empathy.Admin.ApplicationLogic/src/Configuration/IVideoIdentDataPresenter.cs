/*
 * Presenter over id card data: a current record and a list, reload and create for an id card id,
 * and save and delete.
 */
using System.Collections.Generic;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IVideoIdentDataPresenter : IPresenter
    {
        IdCardData CurrentIdCardData { get; set; }
        IEnumerable<IdCardData> IdCardDataList { get; }

        void ReloadIdCardData(int idCardId);

        void SaveIdCardData();
        void DeleteIdCardData(IdCardData idCardData);

        IdCardData CreateIdCardData(int idCardId);

    }
}
