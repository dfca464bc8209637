/*
 * The VideoIdent configuration presenter holds a current selection next to each list it exposes:
 * reasons, abort reasons, id cards, id card items and covering images. Each of these entity kinds
 * has create, save, delete and reload members. Cards, card items, reasons and abort reasons also
 * have group assignments. Media state is held as paired media items, media images and loaded
 * images for the card picture and its number picture, plus overlay and image variants.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.MediaClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IVideoIdentPresenter : IPresenter
    {
        IConfigurationService ConfigurationService { get; }
        ILocalizationService LocalizationService { get; }
        ITenantRepository TenantRepository { get; }
        IGroupRepository GroupRepository { get; }
        IUserInteraction UserInteraction { get; }

        /// <summary>
        /// Current members are settable so the view can move the selection; the parameterless Save
        /// methods take no argument naming what they store.
        /// </summary>
        Reason CurrentReason { get; set; }
        AbortReason CurrentAbortReason { get; set; }
        IdCard CurrentIdCard { get; set; }
        IdCardCoveringImage CurrentIdCardCoveringImage { get; set; }
        IdCardItem CurrentIdCardItem { get; set; }
        string CurrentLocale { get; }
        IEnumerable<Reason> Reasons { get; }
        IEnumerable<AbortReason> AbortReasons { get; }
        IEnumerable<IdCard> IdCards { get; }
        IEnumerable<IdCardItem> IdCardItems { get; }
        IEnumerable<IdCardCoveringImage> IdCardCoveringImages { get; }
        /// <summary>
        /// Card media is kept in pairs, one for the card picture and one suffixed Number, each as a
        /// media item, its media image and a loaded Image.
        /// </summary>
        MediaItem CurrentIdCardMediaItem { get; set; }
        MediaItem CurrentIdCardMediaItemNumber { get; set; }
        MediaImage CurrentIdCardMediaImage { get; set; }
        MediaImage CurrentIdCardMediaImageNumber { get; set; }
        Image CurrentIdCardImage { get; set; }
        Image CurrentIdCardImageNumber { get; set; }

        MediaItem CurrentOverlayMediaItem { get; set; }
        MediaItem CurrentImageMediaItem { get; set; }

        MediaImage CurrentOverlayMediaImage { get; set; }
        MediaImage CurrentImageMediaImage { get; set; }

        /// <summary>
        /// TestScript returns a bool for a single input, while TestScriptMultiple takes an array of
        /// inputs and returns nothing.
        /// </summary>
        bool TestScript(string scriptCode, string input);

        void TestScriptMultiple(string scriptCode, string[] input);

        /// <summary>
        /// Example pictures are addressed by either a security feature or a chosen covering index,
        /// together with the overlay flag and a locale; the same keys are used to get, save and
        /// delete.
        /// </summary>
        Image GetSecureFeatureExamplePicture(IdCardSecurityFeature feature, bool useOverlay, string locale);
        Image GetCoveringExamplePicture(int chosenItem, bool useOverlay, string locale);

        void SaveSecureFeatureExamplePicture(IdCardSecurityFeature feature, bool useOverlay, string locale, Image image, string imageFilename);
        void SaveCoveringExamplePicture(int chosenItem, bool useOverlay, string locale, Image image, string imageFilename);

        void DeleteSecureFeatureExamplePicture(IdCardSecurityFeature feature, bool useOverlay, string locale);
        void DeleteCoveringExamplePicture(int chosenItem, bool useOverlay, string locale);

        #region [ IdCard ]
        void ReloadIdCards();
        void SaveIdCard();
        void DeleteIdCard(IdCard idCard);
        void DeleteCardImage(string suffix);

        IdCard CreateIdCard();

        IEnumerable<IdCardGroup> GetCardGroups(int cardId);
        /// <summary>
        /// Group assignment is sent as two id arrays, the groups added and the groups removed, not
        /// as the full resulting set.
        /// </summary>
        void SaveCardGroups(int cardId, int[] addedGroupIds, int[] removedGroupIds);

        void SaveCardItemGroups(int cardItemId, int[] addedGroupIds, int[] removedGroupIds);

        void LoadIdCardImages();
        void LoadIdCardItems();
        /// <summary>
        /// The two flags match the CreateOld and CreateNew booleans of the VideoIdent setup view.
        /// </summary>
        void CreateDefaultCards(bool createOld, bool createNew);
        string GetResolution(string imageUrl, bool isOverlay);
        string GetImageUrl(string imageName, bool isOverlay);

        #endregion

        void SaveIdCardItem();
        void DeleteIdCardItem(IdCardItem idCardItem);
        IdCardItem CreateIdCardItem();

        /// <summary>
        /// The suffix string is the same kind of key that DeleteCardImage takes.
        /// </summary>
        void UploadIdCardImage(string fileName, string suffix);
        void Upload(string fileName, bool isOverlay);
        void ClearMediaItems();

        #region [ Reason ]
        Reason CreateReason();
        void DeleteReason(Reason reason);
        void SaveReason();
        void ReloadReasons();

        IEnumerable<ReasonGroup> GetReasonGroups(int cardId);
        void SaveReasonGroups(int reasonId, int[] addedGroupIds, int[] removedGroupIds);

        #endregion

        #region [ AbortReason ]
        AbortReason CreateAbortReason();
        void DeleteAbortReason(AbortReason reason);
        void SaveAbortReason();
        void ReloadAbortReasons();

        IEnumerable<AbortReasonGroup> GetAbortReasonGroups(int cardId);
        void SaveAbortReasonGroups(int reasonId, int[] addedGroupIds, int[] removedGroupIds);

        #endregion

        void LoadIdCardCoveringImages();
        void SaveIdCardCoveringImage();
        IdCardCoveringImage CreateIdCardCoveringImage();
        void DeleteIdCardCoveringImage(IdCardCoveringImage idCardCoveringImage);
        string GetCoveringImageUrl(string imageName, bool isOverlay);
        void UploadCovering(string fileName, bool isOverlay);
        string GetResolutionCovering(string imageUrl, bool isOverlay);

        void ChangeIdCardItemMediaItem(IdCardItem idCardItem, bool isOverlay, string newName);
    }
}
