/*
 * Keeps the video identification setup of the tenant selected in the repository as lists and
 * current selections, dropping and reloading all of it on injection and on every "Tenant.Changed"
 * message. Cards, items, covering images and reasons are stored through the configuration service
 * as soon as they are created and appended to the in-memory lists, which only the reload methods
 * sort again. Every image lives in a media item of one lazily fetched category, found by a name
 * built from the tenant hash and the card id, and every lookup, upload, rename and delete goes
 * through the private media helpers at the end. Most operations act on the current card, item or
 * covering image, so the view sets those before calling them. Scripts are compiled once per test
 * and run against one or many inputs, with their errors shown to the user instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.ApplicationLogic.Media;
using Zennonix.Empathy.Admin.ApplicationLogic.Tools;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.MediaClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    /// <summary>
    /// Presenter for the video identification of the selected tenant: ID cards with their items,
    /// groups and images, covering images, reasons, abort reasons and example pictures. Images are
    /// kept as media items of the tenant's "!videoident!" category, named after the tenant hash and
    /// the card as the tenant import expects them.
    /// </summary>
    public class VideoIdentPresenter : PresenterBase<IVideoIdentView>, IVideoIdentPresenter
    {
        /// <summary>
        /// Marks the number image of a card: CardImageName puts it between "_IdCardId" and the card
        /// id, and SetCardImage picks the number slot by it, while any other suffix, usually "",
        /// means the card image itself.
        /// </summary>
        private const string NumberSuffix = "number";

        /// <summary>
        /// The default cards: name, old (true) or new set, and security features.
        /// </summary>
        private static readonly DefaultCard[] defaultCards =
        {
            new DefaultCard("Identity card (old)", true, IdCardSecurityFeature.Hologram | IdCardSecurityFeature.Watermark),
            new DefaultCard("Identity card (new)", false, IdCardSecurityFeature.Hologram | IdCardSecurityFeature.Microprint | IdCardSecurityFeature.Uv),
            new DefaultCard("Passport (new)", false, IdCardSecurityFeature.Hologram | IdCardSecurityFeature.Watermark | IdCardSecurityFeature.Uv),
        };

        /// <summary>
        /// Items every default card gets; each name, plus ".png", is also the file name of its
        /// blank image under the card's folder in the view's resources.
        /// </summary>
        private static readonly string[] defaultItems = { "Front side", "Back side" };

        /// <summary>
        /// Cached lists for the selected tenant (reasons, abort reasons, cards) or the current card
        /// (items, covering images); create and delete methods keep them in step with the server,
        /// the reload methods replace them.
        /// </summary>
        private List<Reason> reasons = new List<Reason>();
        private List<AbortReason> abortReasons = new List<AbortReason>();
        private List<IdCard> idCards = new List<IdCard>();
        private List<IdCardItem> idCardItems = new List<IdCardItem>();
        private List<IdCardCoveringImage> idCardCoveringImages = new List<IdCardCoveringImage>();
        /// <summary>
        /// Cache behind Category; ReloadAll sets it to null so that the next media call fetches the
        /// new tenant's category.
        /// </summary>
        private MediaCategory category;

        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        [Inject]
        public ILocalizationService LocalizationService { get; set; }

        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        [Inject]
        public IGroupRepository GroupRepository { get; set; }

        [Inject]
        public IUserInteraction UserInteraction { get; set; }

        [Inject]
        public IMediaService MediaService { get; set; }

        /// <summary>
        /// Turns a download address from the media service into an Image in DownloadImage.
        /// </summary>
        [Inject]
        public IMediaRequest MediaRequest { get; set; }

        /// <summary>
        /// Selections the view sets before calling the save, upload and name methods; ReloadAll
        /// clears every one of them.
        /// </summary>
        public Reason CurrentReason { get; set; }
        public AbortReason CurrentAbortReason { get; set; }
        public IdCard CurrentIdCard { get; set; }
        public IdCardCoveringImage CurrentIdCardCoveringImage { get; set; }
        public IdCardItem CurrentIdCardItem { get; set; }

        /// <summary>
        /// The first locale of the tenant, "en" when it has none.
        /// </summary>
        public string CurrentLocale { get; private set; }

        public IEnumerable<Reason> Reasons { get { return reasons; } }
        public IEnumerable<AbortReason> AbortReasons { get { return abortReasons; } }
        public IEnumerable<IdCard> IdCards { get { return idCards; } }
        public IEnumerable<IdCardItem> IdCardItems { get { return idCardItems; } }
        public IEnumerable<IdCardCoveringImage> IdCardCoveringImages { get { return idCardCoveringImages; } }

        /// <summary>
        /// Display state of the current card and item: the media item, its first image record and,
        /// for the card, the downloaded picture. LoadIdCardImages and the uploads fill it,
        /// ClearMediaItems empties it.
        /// </summary>
        public MediaItem CurrentIdCardMediaItem { get; set; }
        public MediaItem CurrentIdCardMediaItemNumber { get; set; }
        public MediaImage CurrentIdCardMediaImage { get; set; }
        public MediaImage CurrentIdCardMediaImageNumber { get; set; }
        public Image CurrentIdCardImage { get; set; }
        public Image CurrentIdCardImageNumber { get; set; }
        public MediaItem CurrentOverlayMediaItem { get; set; }
        public MediaItem CurrentImageMediaItem { get; set; }
        public MediaImage CurrentOverlayMediaImage { get; set; }
        public MediaImage CurrentImageMediaImage { get; set; }

        /// <summary>
        /// Read from the repository on each use, never cached.
        /// </summary>
        private int TenantId
        {
            get { return TenantRepository.SelectedTenantId; }
        }

        /// <summary>
        /// Looked up or created on first use, so that only editing creates the category.
        /// </summary>
        private MediaCategory Category
        {
            // GetOrCreateCategory gets a tenant carrying only its id and the fixed category name;
            // the result is kept until ReloadAll.
            get { return category ?? (category = MediaService.GetOrCreateCategory(new Services.MediaClient.Tenant { Id = TenantId }, "!videoident!")); }
        }

        /// <summary>
        /// Loads the whole setup for the tenant selected when the presenter is built.
        /// </summary>
        [Inject]
        public void Initialize()
        {
            ReloadAll();
        }

        [Subscribe("Tenant.Changed", Thread = DeliveryThread.UserInterface)]
        public void OnTenantChanged(object sender, EventArgs e)
        {
            ReloadAll();
            // The view may not be attached yet when the message arrives, hence the null check.
            if (View != null)
            {
                View.UpdateAll();
            }
        }

        private void ReloadAll()
        {
            // Clearing comes before loading: CurrentIdCard must be null before LoadIdCardItems and
            // LoadIdCardCoveringImages so that they yield empty lists, and category must be null
            // so that media calls use the new tenant.
            category = null;
            CurrentIdCard = null;
            CurrentIdCardItem = null;
            CurrentIdCardCoveringImage = null;
            CurrentReason = null;
            CurrentAbortReason = null;
            ClearMediaItems();
            // Takes the first locale the service lists for the tenant, without sorting.
            CurrentLocale = ConfigurationService.GetListLocales(TenantId).FirstOrDefault() ?? "en";
            ReloadIdCards();
            LoadIdCardItems();
            LoadIdCardCoveringImages();
            ReloadReasons();
            ReloadAbortReasons();
        }

        #region [ Check script ]

        /// <summary>
        /// True only when the script compiles and returns true for the input; compile errors and
        /// exceptions thrown while it runs are delivered to the user and give false.
        /// </summary>
        public bool TestScript(string scriptCode, string input)
        {
            var check = CompileScript(scriptCode);
            if (check == null)
            {
                return false;
            }
            try
            {
                return check(input);
            }
            catch (Exception ex)
            {
                UserInteraction.Deliver("VideoIdentScriptError", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Shows the progress per input and then one line per input with its result.
        /// </summary>
        public void TestScriptMultiple(string scriptCode, string[] input)
        {
            // A script that does not compile is reported by CompileScript and nothing runs, not
            // even the progress.
            var check = CompileScript(scriptCode);
            if (check == null)
            {
                return;
            }
            var results = new StringBuilder();
            // Progress goes from 0 to the number of inputs, one step per input; input must not be
            // null.
            View.ShowProgress(LocalizationService.GetText("VideoIdentTestScriptTitle"), LocalizationService.GetText("VideoIdentTestScriptHeader"), 0, input.Length);
            foreach (var value in input)
            {
                string result;
                // An exception stops only this input: it is written as "error: " plus its message
                // and the loop goes on. For inputs "a" and "b" where only "a" passes, the log
                // shows "a: passed" and "b: failed".
                try
                {
                    result = check(value) ? "passed" : "failed";
                }
                catch (Exception ex)
                {
                    result = "error: " + ex.Message;
                }
                results.AppendFormat("{0}: {1}\r\n", value, result);
                View.UpdateProgress();
            }
            // The progress is closed before the results are shown as one log text.
            View.DestroyProgress();
            UserInteraction.ShowLogInfo("VideoIdentScriptResults", results.ToString());
        }

        /// <summary>
        /// Null means a syntax error that has already been delivered to the user; other exceptions
        /// from the compiler pass through.
        /// </summary>
        private Func<string, bool> CompileScript(string scriptCode)
        {
            try
            {
                return IdCardScriptCompiler.Compile(scriptCode);
            }
            catch (SyntaxErrorException ex)
            {
                UserInteraction.Deliver("VideoIdentScriptError", ex.Message);
                return null;
            }
        }

        #endregion

        #region [ Example pictures ]

        /// <summary>
        /// Downloads the example picture of a security feature for the current card, null when
        /// there is no such media item or it has no image; the overlay variant uses kind "SECOV",
        /// the plain one "SECEX".
        /// </summary>
        public Image GetSecureFeatureExamplePicture(IdCardSecurityFeature feature, bool useOverlay, string locale)
        {
            return DownloadImage(FindMediaItem(ExampleName(useOverlay ? "SECOV" : "SECEX", feature.ToString(), locale)));
        }

        /// <summary>
        /// Same for a covering example, with kinds "COVOV" and "COVEX" and keyed by the chosen
        /// item's number.
        /// </summary>
        public Image GetCoveringExamplePicture(int chosenItem, bool useOverlay, string locale)
        {
            return DownloadImage(FindMediaItem(ExampleName(useOverlay ? "COVOV" : "COVEX", chosenItem.ToString(), locale)));
        }

        /// <summary>
        /// Stores the picture as PNG, replacing any earlier image under the same media name.
        /// </summary>
        public void SaveSecureFeatureExamplePicture(IdCardSecurityFeature feature, bool useOverlay, string locale, Image image, string imageFilename)
        {
            SaveExamplePicture(ExampleName(useOverlay ? "SECOV" : "SECEX", feature.ToString(), locale), image, imageFilename);
        }

        public void SaveCoveringExamplePicture(int chosenItem, bool useOverlay, string locale, Image image, string imageFilename)
        {
            SaveExamplePicture(ExampleName(useOverlay ? "COVOV" : "COVEX", chosenItem.ToString(), locale), image, imageFilename);
        }

        /// <summary>
        /// Removes the example's media item, if there is one.
        /// </summary>
        public void DeleteSecureFeatureExamplePicture(IdCardSecurityFeature feature, bool useOverlay, string locale)
        {
            DeleteMediaItem(ExampleName(useOverlay ? "SECOV" : "SECEX", feature.ToString(), locale));
        }

        public void DeleteCoveringExamplePicture(int chosenItem, bool useOverlay, string locale)
        {
            DeleteMediaItem(ExampleName(useOverlay ? "COVOV" : "COVEX", chosenItem.ToString(), locale));
        }

        /// <summary>
        /// "hash_IdCardId12_SECEX_Hologram", with a locale "hash_IdCardId12_SECEX_de_Hologram".
        /// </summary>
        private string ExampleName(string kind, string key, string locale)
        {
            // Needs a current card and a selected tenant; the id comes from CurrentIdCard, so
            // example pictures follow the card selection.
            var prefix = string.Format("{0}_IdCardId{1}_{2}_", TenantRepository.SelectedTenant.Hash, CurrentIdCard.Id, kind);
            // A null or empty locale leaves the locale part out.
            return string.IsNullOrEmpty(locale) ? prefix + key : prefix + locale + "_" + key;
        }

        private void SaveExamplePicture(string itemName, Image image, string imageFilename)
        {
            using (var stream = new MemoryStream())
            {
                // Whatever its source format, the picture is stored as PNG, while the media image
                // name still comes from imageFilename.
                image.Save(stream, ImageFormat.Png);
                // Save leaves the position at the end and UploadImage copies from the current
                // position, so the stream must go back to the start.
                stream.Position = 0;
                MediaItem item;
                // Only the upload matters here; the media item it returns is not used.
                UploadImage(itemName, stream, imageFilename, out item);
            }
        }

        #endregion

        #region [ IdCard ]

        public void ReloadIdCards()
        {
            // Replaces the list, sorted by name; CurrentIdCard is left as it is.
            idCards = ConfigurationService.GetIdCards(TenantId).OrderBy(c => c.Name).ToList();
        }

        public void SaveIdCard()
        {
            // The card's media names are built from its id and the tenant hash, not from its name,
            // so renaming a card keeps its images.
            ConfigurationService.SaveIdCard(CurrentIdCard);
        }

        /// <summary>
        /// Asks first; the card goes with its items, covering images and every image of it.
        /// </summary>
        public void DeleteIdCard(IdCard idCard)
        {
            if (!UserInteraction.Confirm("VideoIdentDeleteCard", idCard.Name))
            {
                return;
            }
            // Three prefixes with the card id: "hash_IdCardId12" covers the card image, item
            // images and example pictures, "hash_IdCardIdnumber12" the number image,
            // "hash_IdCardCoveringImage12" the covering images.
            var hash = TenantRepository.SelectedTenant.Hash;
            var prefixes = new[] { "_IdCardId", "_IdCardIdnumber", "_IdCardCoveringImage" }.Select(p => hash + p + idCard.Id).ToArray();
            foreach (var view in MediaService.LoadMediaItems(new MediaQuery { CategoryId = Category.Id }))
            {
                // Matches the prefix itself or the prefix followed by "_", so card 12 does not
                // take media of card 123, whose names start with "hash_IdCardId123".
                if (prefixes.Any(p => view.ItemName == p || view.ItemName.StartsWith(p + "_", StringComparison.Ordinal)))
                {
                    // The listing gives only names and ids, so each item is fetched by id before
                    // it is deleted.
                    MediaService.DeleteMediaItem(MediaService.GetMediaItemById(view.ItemId));
                }
            }
            // Media first, then the card record, then the cached list.
            ConfigurationService.DeleteIdCard(idCard);
            idCards.Remove(idCard);
            // CurrentIdCard is cleared before the reloads so that the item and covering lists come
            // back empty.
            if (CurrentIdCard == idCard)
            {
                CurrentIdCard = null;
                LoadIdCardItems();
                LoadIdCardCoveringImages();
                ClearMediaItems();
            }
        }

        public void DeleteCardImage(string suffix)
        {
            // Deletes the card image (suffix "") or the number image (NumberSuffix) of the current
            // card and empties that display slot.
            DeleteMediaItem(CardImageName(suffix));
            SetCardImage(suffix, null, null, null);
        }

        /// <summary>
        /// Asks the view for the name; null when the user gives none.
        /// </summary>
        public IdCard CreateIdCard()
        {
            // The card is saved at once and appended to the list unsorted; ReloadIdCards sorts it
            // in later.
            var name = View.GetNewCardName();
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            CurrentIdCard = new IdCard { TenantId = TenantId, Name = name };
            ConfigurationService.SaveIdCard(CurrentIdCard);
            idCards.Add(CurrentIdCard);
            return CurrentIdCard;
        }

        public IEnumerable<IdCardGroup> GetCardGroups(int cardId)
        {
            return ConfigurationService.GetCardGroups(cardId);
        }

        /// <summary>
        /// Hands the group ids to add and to remove to the service in one call.
        /// </summary>
        public void SaveCardGroups(int cardId, int[] addedGroupIds, int[] removedGroupIds)
        {
            ConfigurationService.SaveCardGroups(cardId, addedGroupIds, removedGroupIds);
        }

        public void SaveCardItemGroups(int cardItemId, int[] addedGroupIds, int[] removedGroupIds)
        {
            ConfigurationService.SaveCardItemGroups(cardItemId, addedGroupIds, removedGroupIds);
        }

        /// <summary>
        /// The card image and number image of the current card, and the plain and overlay media of
        /// the current card item.
        /// </summary>
        public void LoadIdCardImages()
        {
            // Starts from empty slots, so a card or item without media leaves them null.
            ClearMediaItems();
            if (CurrentIdCard != null)
            {
                // Two passes: "" loads the card image from "hash_IdCardId12", NumberSuffix the
                // number image from "hash_IdCardIdnumber12".
                foreach (var suffix in new[] { "", NumberSuffix })
                {
                    var item = FindMediaItem(CardImageName(suffix));
                    var file = FirstImage(item);
                    SetCardImage(suffix, item, file, DownloadImage(item));
                }
            }
            // Item media are found by the item's card id and current name, so the view must set
            // CurrentIdCardItem first.
            if (CurrentIdCardItem != null)
            {
                CurrentImageMediaItem = FindMediaItem(ItemMediaName(CurrentIdCardItem, false, CurrentIdCardItem.Name));
                CurrentImageMediaImage = FirstImage(CurrentImageMediaItem);
                CurrentOverlayMediaItem = FindMediaItem(ItemMediaName(CurrentIdCardItem, true, CurrentIdCardItem.Name));
                CurrentOverlayMediaImage = FirstImage(CurrentOverlayMediaItem);
            }
        }

        public void LoadIdCardItems()
        {
            // Empty when no card is selected, otherwise sorted by name.
            idCardItems = CurrentIdCard != null
                ? ConfigurationService.GetIdCardItems(CurrentIdCard.Id).OrderBy(i => i.Name).ToList()
                : new List<IdCardItem>();
        }

        /// <summary>
        /// Creates the default cards of the chosen sets, each with its items and a blank image per
        /// item taken from the view's resources.
        /// </summary>
        public void CreateDefaultCards(bool createOld, bool createNew)
        {
            // A card is taken when its set is asked for: createOld alone gives the old identity
            // card, createNew alone the two new cards, both give all three.
            var cards = defaultCards.Where(d => d.Old ? createOld : createNew).ToList();
            // One progress step per item: with both sets, 3 cards times 2 items makes 6 steps.
            View.ShowProgress(LocalizationService.GetText("VideoIdentDefaultCardsTitle"), LocalizationService.GetText("VideoIdentDefaultCardsHeader"), 0, cards.Count * defaultItems.Length);
            foreach (var definition in cards)
            {
                // CurrentIdCard and CurrentIdCardItem are set because UploadItemImage and the
                // media names work on them.
                CurrentIdCard = new IdCard { TenantId = TenantId, Name = definition.Name, SecurityFeatures = definition.Features };
                ConfigurationService.SaveIdCard(CurrentIdCard);
                idCards.Add(CurrentIdCard);
                foreach (var itemName in defaultItems)
                {
                    // The item is not saved here; UploadItemImage saves it after storing its image
                    // address.
                    CurrentIdCardItem = new IdCardItem { IdCardId = CurrentIdCard.Id, Name = itemName };
                    // For the old identity card the first resource is "IdCards/Identity card
                    // (old)/Front side.png".
                    using (var stream = View.GetResourceStream("IdCards/" + definition.Name + "/" + itemName + ".png"))
                    {
                        UploadItemImage(stream, itemName + ".png", false);
                    }
                    View.UpdateProgress();
                }
            }
            View.DestroyProgress();
            // The reload sorts the new cards in; then both selections are cleared and the item
            // list comes back empty.
            ReloadIdCards();
            CurrentIdCard = null;
            CurrentIdCardItem = null;
            LoadIdCardItems();
        }

        /// <summary>
        /// Uses the media item loaded for the current item's plain or overlay slot; "" when that
        /// slot has no item or no image at the address.
        /// </summary>
        public string GetResolution(string imageUrl, bool isOverlay)
        {
            return Resolution(isOverlay ? CurrentOverlayMediaItem : CurrentImageMediaItem, imageUrl);
        }

        /// <summary>
        /// Null when the loaded media item of that slot has no image of that name.
        /// </summary>
        public string GetImageUrl(string imageName, bool isOverlay)
        {
            return ImageUrl(isOverlay ? CurrentOverlayMediaItem : CurrentImageMediaItem, imageName);
        }

        /// <summary>
        /// "hash_IdCardId12" for the card image, "hash_IdCardIdnumber12" for the number image.
        /// </summary>
        private string CardImageName(string suffix)
        {
            // The suffix sits between "_IdCardId" and the id, not after the id.
            return string.Format("{0}_IdCardId{1}{2}", TenantRepository.SelectedTenant.Hash, suffix, CurrentIdCard.Id);
        }

        private void SetCardImage(string suffix, MediaItem item, MediaImage file, Image image)
        {
            // Any suffix other than NumberSuffix fills the card image slot.
            if (suffix == NumberSuffix)
            {
                CurrentIdCardMediaItemNumber = item;
                CurrentIdCardMediaImageNumber = file;
                CurrentIdCardImageNumber = image;
            }
            else
            {
                CurrentIdCardMediaItem = item;
                CurrentIdCardMediaImage = file;
                CurrentIdCardImage = image;
            }
        }

        #endregion

        #region [ IdCardItem ]

        public void SaveIdCardItem()
        {
            // Saves CurrentIdCardItem only; a renamed item's media must be moved with
            // ChangeIdCardItemMediaItem while the item still has its old name.
            ConfigurationService.SaveIdCardItem(CurrentIdCardItem);
        }

        public void DeleteIdCardItem(IdCardItem idCardItem)
        {
            // Both media names use the item's name, so they are removed before the item is.
            DeleteMediaItem(ItemMediaName(idCardItem, false, idCardItem.Name));
            DeleteMediaItem(ItemMediaName(idCardItem, true, idCardItem.Name));
            ConfigurationService.DeleteIdCardItem(idCardItem);
            idCardItems.Remove(idCardItem);
            if (CurrentIdCardItem == idCardItem)
            {
                CurrentIdCardItem = null;
            }
        }

        public IdCardItem CreateIdCardItem()
        {
            // The default name counts the loaded items: with two items the new one is "Item 3". It
            // needs a current card and is saved at once.
            CurrentIdCardItem = new IdCardItem { IdCardId = CurrentIdCard.Id, Name = "Item " + (idCardItems.Count + 1) };
            ConfigurationService.SaveIdCardItem(CurrentIdCardItem);
            idCardItems.Add(CurrentIdCardItem);
            return CurrentIdCardItem;
        }

        public void UploadIdCardImage(string fileName, string suffix)
        {
            using (var stream = File.OpenRead(fileName))
            {
                MediaItem item;
                // The file's name becomes the media image name; the picture is then downloaded
                // again for display.
                var file = UploadImage(CardImageName(suffix), stream, fileName, out item);
                SetCardImage(suffix, item, file, DownloadImage(item));
            }
        }

        /// <summary>
        /// Uploads the image of the current card item into its plain or overlay slot and stores
        /// the image's address in the item.
        /// </summary>
        public void Upload(string fileName, bool isOverlay)
        {
            using (var stream = File.OpenRead(fileName))
            {
                // fileName gives both the path that is read and the name of the media image.
                UploadItemImage(stream, fileName, isOverlay);
            }
        }

        /// <summary>
        /// Empties all ten display slots of card and item media.
        /// </summary>
        public void ClearMediaItems()
        {
            SetCardImage("", null, null, null);
            SetCardImage(NumberSuffix, null, null, null);
            CurrentImageMediaItem = null;
            CurrentImageMediaImage = null;
            CurrentOverlayMediaItem = null;
            CurrentOverlayMediaImage = null;
        }

        public void ChangeIdCardItemMediaItem(IdCardItem idCardItem, bool isOverlay, string newName)
        {
            // Call it before the item's name changes, since the old media name is built from
            // idCardItem.Name. Only the one slot is renamed, and nothing happens when it has no
            // media item.
            RenameMediaItem(ItemMediaName(idCardItem, isOverlay, idCardItem.Name), ItemMediaName(idCardItem, isOverlay, newName));
        }

        /// <summary>
        /// "hash_IdCardId12_Image_Front side", the overlay "hash_IdCardId12_Overlay_Front side".
        /// </summary>
        private string ItemMediaName(IdCardItem idCardItem, bool isOverlay, string name)
        {
            // Uses the item's card id, not CurrentIdCard, and the given name, so the same method
            // builds both the old and the new name when renaming.
            return string.Format("{0}_IdCardId{1}_{2}_{3}", TenantRepository.SelectedTenant.Hash, idCardItem.IdCardId, isOverlay ? "Overlay" : "Image", name);
        }

        private void UploadItemImage(Stream stream, string fileName, bool isOverlay)
        {
            MediaItem item;
            // Needs CurrentIdCardItem; the media item name comes from its card id and current
            // name.
            var file = UploadImage(ItemMediaName(CurrentIdCardItem, isOverlay, CurrentIdCardItem.Name), stream, fileName, out item);
            if (isOverlay)
            {
                // The slot is filled before GetImageUrl, which looks the image up in that slot's
                // media item by file name.
                CurrentOverlayMediaItem = item;
                CurrentOverlayMediaImage = file;
                CurrentIdCardItem.Overlay = GetImageUrl(file.Name, true);
            }
            else
            {
                CurrentImageMediaItem = item;
                CurrentImageMediaImage = file;
                CurrentIdCardItem.Image = GetImageUrl(file.Name, false);
            }
            // This save also stores a new item, as in CreateDefaultCards.
            ConfigurationService.SaveIdCardItem(CurrentIdCardItem);
        }

        #endregion

        #region [ Reason ]

        public Reason CreateReason()
        {
            // Same pattern as CreateIdCard: null without a name, otherwise saved at once and
            // appended unsorted.
            var name = View.GetNewReasonName();
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            CurrentReason = new Reason { TenantId = TenantId, Name = name };
            ConfigurationService.SaveReason(CurrentReason);
            reasons.Add(CurrentReason);
            return CurrentReason;
        }

        public void DeleteReason(Reason reason)
        {
            // No confirmation and no media to remove; CurrentReason is left as it is.
            ConfigurationService.DeleteReason(reason);
            reasons.Remove(reason);
        }

        public void SaveReason()
        {
            ConfigurationService.SaveReason(CurrentReason);
        }

        public void ReloadReasons()
        {
            // Replaces the list, sorted by name.
            reasons = ConfigurationService.GetReasons(TenantId).OrderBy(r => r.Name).ToList();
        }

        public IEnumerable<ReasonGroup> GetReasonGroups(int cardId)
        {
            return ConfigurationService.GetReasonGroups(cardId);
        }

        public void SaveReasonGroups(int reasonId, int[] addedGroupIds, int[] removedGroupIds)
        {
            ConfigurationService.SaveReasonGroups(reasonId, addedGroupIds, removedGroupIds);
        }

        #endregion

        #region [ AbortReason ]

        public AbortReason CreateAbortReason()
        {
            // Same pattern as CreateReason, for abort reasons.
            var name = View.GetNewAbortReasonName();
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            CurrentAbortReason = new AbortReason { TenantId = TenantId, Name = name };
            ConfigurationService.SaveAbortReason(CurrentAbortReason);
            abortReasons.Add(CurrentAbortReason);
            return CurrentAbortReason;
        }

        public void DeleteAbortReason(AbortReason reason)
        {
            ConfigurationService.DeleteAbortReason(reason);
            abortReasons.Remove(reason);
        }

        public void SaveAbortReason()
        {
            ConfigurationService.SaveAbortReason(CurrentAbortReason);
        }

        public void ReloadAbortReasons()
        {
            // Replaces the list, sorted by name.
            abortReasons = ConfigurationService.GetAbortReasons(TenantId).OrderBy(r => r.Name).ToList();
        }

        public IEnumerable<AbortReasonGroup> GetAbortReasonGroups(int cardId)
        {
            return ConfigurationService.GetAbortReasonGroups(cardId);
        }

        public void SaveAbortReasonGroups(int reasonId, int[] addedGroupIds, int[] removedGroupIds)
        {
            ConfigurationService.SaveAbortReasonGroups(reasonId, addedGroupIds, removedGroupIds);
        }

        #endregion

        #region [ Covering images ]

        public void LoadIdCardCoveringImages()
        {
            // Empty without a current card, otherwise sorted by title.
            idCardCoveringImages = CurrentIdCard != null
                ? ConfigurationService.GetIdCardCoveringImages(CurrentIdCard.Id).OrderBy(c => c.Title).ToList()
                : new List<IdCardCoveringImage>();
        }

        public void SaveIdCardCoveringImage()
        {
            // The media are named by the title, so a new title renames them, as for card items.
            var stored = ConfigurationService.GetIdCardCoveringImages(CurrentIdCardCoveringImage.IdCardId).FirstOrDefault(c => c.Id == CurrentIdCardCoveringImage.Id);
            // Skipped for a covering the server does not return and when the title is unchanged;
            // the stored record must be read before the save below overwrites its title.
            if (stored != null && stored.Title != CurrentIdCardCoveringImage.Title)
            {
                // Both slots move from the stored title to the new one; a slot without media stays
                // as it is.
                RenameMediaItem(CoveringMediaName(stored, false), CoveringMediaName(CurrentIdCardCoveringImage, false));
                RenameMediaItem(CoveringMediaName(stored, true), CoveringMediaName(CurrentIdCardCoveringImage, true));
            }
            ConfigurationService.SaveIdCardCoveringImage(CurrentIdCardCoveringImage);
        }

        public IdCardCoveringImage CreateIdCardCoveringImage()
        {
            // Same pattern as CreateIdCard, with the title asked from the view; it needs a current
            // card.
            var title = View.GetNewCoveringName();
            if (string.IsNullOrEmpty(title))
            {
                return null;
            }
            CurrentIdCardCoveringImage = new IdCardCoveringImage { IdCardId = CurrentIdCard.Id, Title = title };
            ConfigurationService.SaveIdCardCoveringImage(CurrentIdCardCoveringImage);
            idCardCoveringImages.Add(CurrentIdCardCoveringImage);
            return CurrentIdCardCoveringImage;
        }

        public void DeleteIdCardCoveringImage(IdCardCoveringImage idCardCoveringImage)
        {
            // Media names use the title, so both are removed before the record.
            DeleteMediaItem(CoveringMediaName(idCardCoveringImage, false));
            DeleteMediaItem(CoveringMediaName(idCardCoveringImage, true));
            ConfigurationService.DeleteIdCardCoveringImage(idCardCoveringImage);
            idCardCoveringImages.Remove(idCardCoveringImage);
            if (CurrentIdCardCoveringImage == idCardCoveringImage)
            {
                CurrentIdCardCoveringImage = null;
            }
        }

        public string GetCoveringImageUrl(string imageName, bool isOverlay)
        {
            // Looks the media item up anew on each call, unlike the item slots that
            // LoadIdCardImages caches.
            return ImageUrl(FindMediaItem(CoveringMediaName(CurrentIdCardCoveringImage, isOverlay)), imageName);
        }

        /// <summary>
        /// Uploads the image of the current covering image into its plain or overlay slot and
        /// stores the image's address in it.
        /// </summary>
        public void UploadCovering(string fileName, bool isOverlay)
        {
            using (var stream = File.OpenRead(fileName))
            {
                MediaItem item;
                // The media item is named from the card id and the current title.
                var file = UploadImage(CoveringMediaName(CurrentIdCardCoveringImage, isOverlay), stream, fileName, out item);
                // Looked up after the upload, so it finds the new image by its file name.
                var url = GetCoveringImageUrl(file.Name, isOverlay);
                if (isOverlay)
                {
                    CurrentIdCardCoveringImage.Overlay = url;
                }
                else
                {
                    CurrentIdCardCoveringImage.Image = url;
                }
                ConfigurationService.SaveIdCardCoveringImage(CurrentIdCardCoveringImage);
            }
        }

        public string GetResolutionCovering(string imageUrl, bool isOverlay)
        {
            // "" when there is no media item or no image at that address.
            return Resolution(FindMediaItem(CoveringMediaName(CurrentIdCardCoveringImage, isOverlay)), imageUrl);
        }

        /// <summary>
        /// "hash_IdCardCoveringImage12_Image_Title", the overlay "..._Overlay_Title".
        /// </summary>
        private string CoveringMediaName(IdCardCoveringImage covering, bool isOverlay)
        {
            // The card's id, covering.IdCardId, goes into the name, which is how DeleteIdCard
            // finds these by card id.
            return string.Format("{0}_IdCardCoveringImage{1}_{2}_{3}", TenantRepository.SelectedTenant.Hash, covering.IdCardId, isOverlay ? "Overlay" : "Image", covering.Title);
        }

        #endregion

        #region [ Media ]

        /// <summary>
        /// Every lookup goes through Category, so the first one after a tenant change also gets or
        /// creates that tenant's category.
        /// </summary>
        private MediaItem FindMediaItem(string itemName)
        {
            return MediaService.GetMediaItemByName(Category, itemName);
        }

        private void RenameMediaItem(string itemName, string newName)
        {
            // Does nothing when no item of that name exists.
            var item = FindMediaItem(itemName);
            if (item != null)
            {
                item.Name = newName;
                MediaService.SaveMediaItem(item);
            }
        }

        private void DeleteMediaItem(string itemName)
        {
            var item = FindMediaItem(itemName);
            if (item != null)
            {
                MediaService.DeleteMediaItem(item);
            }
        }

        private IEnumerable<MediaImage> Images(MediaItem item)
        {
            // No item gives no images; files of other types are filtered out.
            return item == null
                ? Enumerable.Empty<MediaImage>()
                : MediaService.GetMediaItemFiles(new MediaQuery { ItemId = item.Id, Type = MediaItemType.Image }).OfType<MediaImage>();
        }

        private MediaImage FirstImage(MediaItem item)
        {
            return Images(item).FirstOrDefault();
        }

        private Image DownloadImage(MediaItem item)
        {
            var file = FirstImage(item);
            // Null when the item is null or has no image.
            return file != null ? MediaRequest.DownloadImage(MediaService.RequestDownload(file, DownloadSource.All), null) : null;
        }

        /// <summary>
        /// The download address with the media service's base turned into "/", as stored in card
        /// items and covering images.
        /// </summary>
        private string RelativeUrl(MediaImage file)
        {
            // Every occurrence of BaseUrl is replaced; Resolution matches addresses with the same
            // conversion, so stored addresses and lookups stay alike.
            return MediaService.RequestDownload(file, DownloadSource.All).Replace(MediaService.BaseUrl, "/");
        }

        private string ImageUrl(MediaItem item, string imageName)
        {
            var file = Images(item).FirstOrDefault(i => i.Name == imageName);
            return file != null ? RelativeUrl(file) : null;
        }

        /// <summary>
        /// "width x height" of the image at the address, "" when the item has no such image.
        /// </summary>
        private string Resolution(MediaItem item, string imageUrl)
        {
            // Compares with the relative address of each image, asking the service for a download
            // address per image; 800 by 600 pixels gives "800 x 600".
            var file = Images(item).FirstOrDefault(i => RelativeUrl(i) == imageUrl);
            return file != null ? string.Format("{0} x {1}", file.Width, file.Height) : "";
        }

        /// <summary>
        /// Replaces the image of the named media item (created when missing) with the stream's
        /// content.
        /// </summary>
        private MediaImage UploadImage(string itemName, Stream content, string fileName, out MediaItem item)
        {
            // Reuses the item of that name, or saves a new image item with a fresh GUID in the
            // category.
            item = FindMediaItem(itemName);
            if (item == null)
            {
                item = new MediaItem { CategoryId = Category.Id, Guid = Guid.NewGuid().ToString("D"), Name = itemName, Description = "Video ident", ItemType = MediaItemType.Image };
                MediaService.SaveMediaItem(item);
            }
            // Every image already in the item is deleted, so a successful upload leaves the new
            // one as its only image.
            foreach (var old in Images(item).ToList())
            {
                MediaService.DeleteMediaItemFile(old);
            }
            // The whole content is read into memory: its length gives FileSize and the same bytes
            // go out in a single chunk.
            var buffer = new MemoryStream();
            content.CopyTo(buffer);
            var bytes = buffer.ToArray();
            // Only the file part of fileName is kept as the image name.
            var file = new MediaImage { Name = Path.GetFileName(fileName), FileName = Path.GetFileName(fileName), FileSize = bytes.Length, Guid = Guid.NewGuid().ToString("D") };
            // Image.FromStream reads the width and height and throws for content that is not an
            // image, before the upload begins.
            using (var image = Image.FromStream(new MemoryStream(bytes)))
            {
                file.Width = image.Width;
                file.Height = image.Height;
            }
            // A null session ends the call with an InvalidOperationException naming the file.
            var session = MediaService.BeginUpload(item, file);
            if (session == null)
            {
                throw new InvalidOperationException("The media service refused the upload of " + file.Name + ".");
            }
            MediaService.UploadDataChunk(session, bytes);
            MediaService.EndUpload(session, false);
            return file;
        }

        #endregion

        /// <summary>
        /// Fixed description of one default card, used only by CreateDefaultCards.
        /// </summary>
        private class DefaultCard
        {
            public DefaultCard(string name, bool old, IdCardSecurityFeature features)
            {
                Name = name;
                Old = old;
                Features = features;
            }

            public string Name { get; private set; }
            public bool Old { get; private set; }
            public IdCardSecurityFeature Features { get; private set; }
        }
    }
}
