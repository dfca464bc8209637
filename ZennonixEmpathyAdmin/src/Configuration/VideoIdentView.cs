/*
 * Edits a tenant's video ident settings on five tabs: ID cards with their items, covering images,
 * reasons, abort reasons and example pictures. Selecting an entry in a list sets the matching
 * Current property of the presenter, loads the dependent data and refills the dependent lists.
 * While Fill repopulates a list, the filling flag makes the selection handlers return early. Group
 * check lists keep the ids they showed in Tag, so saving sends only the groups added and removed
 * since then. After each full refresh, a tenant without cards is offered the default cards once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The video ident of the selected tenant: ID cards with their items, groups, images and check
	/// scripts, the covering images and example pictures of the selected card, reasons and abort
	/// reasons. A tenant without cards is offered the default cards.
	/// </summary>
	public class VideoIdentView : PresentedDockContent<IVideoIdentPresenter>, IVideoIdentView
	{
		private readonly ListBox cardList = List("cardList", "Name");
		private readonly TextBox cardNameBox = new TextBox { Name = "cardNameBox", Width = 260 };
		private readonly CheckedListBox featureList = new CheckedListBox { Name = "featureList", Width = 260, Height = 70, CheckOnClick = true };
		private readonly CheckedListBox cardGroupList = Groups("cardGroupList");
		private readonly PictureBox cardImageBox = Picture("cardImageBox");
		private readonly PictureBox numberImageBox = Picture("numberImageBox");
		private readonly ListBox itemList = List("itemList", "Name");
		private readonly TextBox itemNameBox = new TextBox { Name = "itemNameBox", Width = 260 };
		private readonly CheckedListBox itemGroupList = Groups("itemGroupList");
		private readonly Label itemImageLabel = Info("itemImageLabel");
		private readonly Label itemOverlayLabel = Info("itemOverlayLabel");
		private readonly TextBox scriptBox = new TextBox { Name = "scriptBox", Multiline = true, ScrollBars = ScrollBars.Vertical, Width = 420, Height = 80, Font = new Font(FontFamily.GenericMonospace, 9f) };
		private readonly TextBox testInputBox = new TextBox { Name = "testInputBox", Multiline = true, Width = 260, Height = 48 };
		private readonly Label testResultLabel = Info("testResultLabel");
		private readonly ListBox coveringList = List("coveringList", "Title");
		private readonly TextBox coveringTitleBox = new TextBox { Name = "coveringTitleBox", Width = 260 };
		private readonly Label coveringImageLabel = Info("coveringImageLabel");
		private readonly Label coveringOverlayLabel = Info("coveringOverlayLabel");
		private readonly ComboBox exampleBox = new ComboBox { Name = "exampleBox", Width = 260, DropDownStyle = ComboBoxStyle.DropDownList, FormattingEnabled = true };
		private readonly ComboBox exampleLocaleBox = new ComboBox { Name = "exampleLocaleBox", Width = 120, DropDownStyle = ComboBoxStyle.DropDownList };
		private readonly CheckBox exampleOverlayBox = new CheckBox { Name = "exampleOverlayBox", Text = "Overlay", AutoSize = true };
		private readonly PictureBox examplePicture = Picture("examplePicture");
		private readonly ReasonPage<Reason> reasonPage;
		private readonly ReasonPage<AbortReason> abortReasonPage;
		private readonly Panel progressPanel = new Panel { Dock = DockStyle.Bottom, Height = 28, Visible = false };
		private readonly Label progressLabel = new Label { Dock = DockStyle.Left, Width = 320, TextAlign = ContentAlignment.MiddleLeft };
		private readonly ProgressBar progressBar = new ProgressBar { Name = "progressBar", Dock = DockStyle.Fill };
		/// <summary>
		/// The tenant last offered the default cards, with -1 meaning none. Each tenant is asked at
		/// most once per view, even if the offer was declined.
		/// </summary>
		private int askedTenantId = -1;
		/// <summary>
		/// True only inside Fill. While it is set, ShowCard, ShowItem and ShowCovering return at
		/// once, so clearing and adding list entries doesn't push half-filled selections into the
		/// presenter.
		/// </summary>
		private bool filling;

		public VideoIdentView()
		{
			Text = "Video ident";
			foreach (IdCardSecurityFeature feature in Enum.GetValues(typeof(IdCardSecurityFeature)))
			{
				featureList.Items.Add(feature);
			}
			cardList.SelectedIndexChanged += (sender, e) => ShowCard();
			itemList.SelectedIndexChanged += (sender, e) => ShowItem();
			coveringList.SelectedIndexChanged += (sender, e) => ShowCovering();
			// Example choices are shown by kind: a covering as "Covering: " plus its title, and
			// anything else as "Security feature: " plus the enum value's text.
			exampleBox.Format += (sender, e) => e.Value = e.ListItem is IdCardCoveringImage ? "Covering: " + ((IdCardCoveringImage)e.ListItem).Title : "Security feature: " + e.ListItem;
			exampleBox.SelectedIndexChanged += (sender, e) => ShowExample();
			exampleLocaleBox.SelectedIndexChanged += (sender, e) => ShowExample();
			exampleOverlayBox.CheckedChanged += (sender, e) => ShowExample();

			// The page delegates read Presenter when they run rather than now, so they work even
			// though the injected presenter is set after construction.
			reasonPage = new ReasonPage<Reason>("reason", r => r.Name, (r, name) => r.Name = name)
			{
				Load = () => { Presenter.ReloadReasons(); return Presenter.Reasons; },
				Select = r => Presenter.CurrentReason = r,
				Create = () => Presenter.CreateReason(),
				Save = () => Presenter.SaveReason(),
				Delete = r => Presenter.DeleteReason(r),
				GroupIds = r => Presenter.GetReasonGroups(r.Id).Select(g => g.GroupId),
				SaveGroups = (r, added, removed) => Presenter.SaveReasonGroups(r.Id, added, removed),
			};
			abortReasonPage = new ReasonPage<AbortReason>("abortReason", r => r.Name, (r, name) => r.Name = name)
			{
				Load = () => { Presenter.ReloadAbortReasons(); return Presenter.AbortReasons; },
				Select = r => Presenter.CurrentAbortReason = r,
				Create = () => Presenter.CreateAbortReason(),
				Save = () => Presenter.SaveAbortReason(),
				Delete = r => Presenter.DeleteAbortReason(r),
				GroupIds = r => Presenter.GetAbortReasonGroups(r.Id).Select(g => g.GroupId),
				SaveGroups = (r, added, removed) => Presenter.SaveAbortReasonGroups(r.Id, added, removed),
			};

			var tabs = new TabControl { Name = "pages", Dock = DockStyle.Fill };
			// The card page's Upload and Delete buttons pass "" for the card image and "number"
			// for the number image; the presenter tells the two apart by this suffix.
			tabs.TabPages.Add(Page("ID cards", cardList, Buttons(
					Button("newCardButton", "New", (sender, e) => NewCard()),
					Button("saveCardButton", "Save", (sender, e) => SaveCard()),
					Button("deleteCardButton", "Delete", (sender, e) => DeleteCard())),
				Column(
					Row(Caption("Name"), cardNameBox),
					Row(Caption("Security features"), featureList),
					Row(Caption("Groups"), cardGroupList),
					Row(Caption("Card image"), cardImageBox, Button("uploadCardImageButton", "Upload", (sender, e) => UploadCardImage("")), Button("deleteCardImageButton", "Delete", (sender, e) => DeleteCardImage(""))),
					Row(Caption("Number image"), numberImageBox, Button("uploadNumberImageButton", "Upload", (sender, e) => UploadCardImage("number")), Button("deleteNumberImageButton", "Delete", (sender, e) => DeleteCardImage("number"))),
					Row(Caption("Items"), itemList, Buttons(
						Button("newItemButton", "New", (sender, e) => NewItem()),
						Button("saveItemButton", "Save", (sender, e) => SaveItem()),
						Button("deleteItemButton", "Delete", (sender, e) => DeleteItem()),
						Button("dataButton", "Data fields", (sender, e) => EditData()))),
					Row(Caption("Item name"), itemNameBox),
					Row(Caption("Item groups"), itemGroupList),
					Row(Caption("Image"), itemImageLabel, Button("uploadImageButton", "Upload", (sender, e) => UploadItemImage(false))),
					Row(Caption("Overlay"), itemOverlayLabel, Button("uploadOverlayButton", "Upload", (sender, e) => UploadItemImage(true))),
					Row(Caption("Check script"), scriptBox),
					Row(Caption("Test input"), testInputBox, Button("testButton", "Test", (sender, e) => TestScript()), Button("testAllButton", "Test each line", (sender, e) => TestScriptMultiple()), testResultLabel))));
			tabs.TabPages.Add(Page("Covering images", coveringList, Buttons(
					Button("newCoveringButton", "New", (sender, e) => NewCovering()),
					Button("saveCoveringButton", "Save", (sender, e) => SaveCovering()),
					Button("deleteCoveringButton", "Delete", (sender, e) => DeleteCovering())),
				Column(
					Row(Caption("Title"), coveringTitleBox),
					Row(Caption("Image"), coveringImageLabel, Button("uploadCoveringImageButton", "Upload", (sender, e) => UploadCovering(false))),
					Row(Caption("Overlay"), coveringOverlayLabel, Button("uploadCoveringOverlayButton", "Upload", (sender, e) => UploadCovering(true))))));
			tabs.TabPages.Add(reasonPage.Build("Reasons"));
			tabs.TabPages.Add(abortReasonPage.Build("Abort reasons"));
			tabs.TabPages.Add(new TabPage("Example pictures") { Controls = { Column(
				Row(Caption("Picture of"), exampleBox),
				Row(Caption("Language"), exampleLocaleBox, exampleOverlayBox),
				Row(Caption("Picture"), examplePicture, Button("uploadExampleButton", "Upload", (sender, e) => UploadExample()), Button("deleteExampleButton", "Delete", (sender, e) => DeleteExample()))) } });

			// Docked controls are laid out in reverse order of adding. The label takes the left of
			// the progress panel and the bar fills the rest, and the panel takes the bottom before
			// the tabs fill what remains.
			progressPanel.Controls.Add(progressBar);
			progressPanel.Controls.Add(progressLabel);
			Controls.Add(tabs);
			Controls.Add(progressPanel);
		}

		[Inject]
		public ILocalizationService LocalizationService { get; set; }

		/// <summary>
		/// Fills every list again from the presenter; a tenant without cards is then offered the
		/// default cards once.
		/// </summary>
		public void UpdateAll()
		{
			// All four group lists get the same name-sorted array and show each group by Name;
			// ShowGroups later checks entries by group id.
			var groups = Presenter.GroupRepository.AllGroups.OrderBy(g => g.Name).ToArray();
			foreach (var list in new[] { cardGroupList, itemGroupList, reasonPage.GroupList, abortReasonPage.GroupList })
			{
				list.Items.Clear();
				list.Items.AddRange(groups);
				list.DisplayMember = "Name";
			}
			exampleLocaleBox.Items.Clear();
			// An empty entry comes before the tenant's locales and is passed to the presenter like
			// any other locale.
			exampleLocaleBox.Items.Add("");
			exampleLocaleBox.Items.AddRange(Presenter.ConfigurationService.GetListLocales(Presenter.TenantRepository.SelectedTenantId).ToArray());
			exampleLocaleBox.SelectedItem = Presenter.CurrentLocale;
			// The presenter's current card stays selected across a refresh, while the reason pages
			// start with no selection.
			FillCards(Presenter.CurrentIdCard);
			reasonPage.Fill(null);
			abortReasonPage.Fill(null);
			// BeginInvoke runs AskSetup after the current message is handled, so the lists are
			// filled before the setup dialog opens. Without a window handle no offer is made.
			if (IsHandleCreated)
			{
				BeginInvoke((Action)AskSetup);
			}
		}

		public string GetNewCardName()
		{
			return AskName("New ID card");
		}

		public string GetNewReasonName()
		{
			return AskName("New reason");
		}

		public string GetNewAbortReasonName()
		{
			return AskName("New abort reason");
		}

		public string GetNewCoveringName()
		{
			return AskName("New covering image");
		}

		/// <summary>
		/// An image embedded in the program under the path, or a blank placeholder: the program
		/// carries no card art.
		/// </summary>
		public Image GetImageResource(string path)
		{
			// The resource name is the namespace prefix plus the path with slashes turned into
			// dots; for example, "cards/front.png" looks up
			// "Zennonix.Empathy.Admin.cards.front.png". The bytes are copied to a MemoryStream
			// because an Image read from a stream needs that stream for its whole life, and the
			// resource stream is disposed here.
			using (var stream = typeof(VideoIdentView).Assembly.GetManifestResourceStream("Zennonix.Empathy.Admin." + path.Replace('/', '.')))
			{
				if (stream != null)
				{
					return Image.FromStream(new MemoryStream(new BinaryReader(stream).ReadBytes((int)stream.Length)));
				}
			}
			// A missing resource gives a white 320 by 200 bitmap, which the caller owns just as it
			// owns a loaded image.
			var placeholder = new Bitmap(320, 200);
			using (var graphics = Graphics.FromImage(placeholder))
			{
				graphics.Clear(Color.White);
			}
			return placeholder;
		}

		/// <summary>
		/// The image of GetImageResource as PNG.
		/// </summary>
		public Stream GetResourceStream(string path)
		{
			// The caller owns the returned stream. It is rewound to 0 so reading starts at the PNG
			// header, and the image is disposed once encoded.
			var stream = new MemoryStream();
			using (var image = GetImageResource(path))
			{
				image.Save(stream, ImageFormat.Png);
			}
			stream.Position = 0;
			return stream;
		}

		public void ShowProgress(string title, string header, int minValue, int maxValue)
		{
			progressLabel.Text = title + ": " + header;
			progressBar.Minimum = minValue;
			progressBar.Maximum = maxValue;
			progressBar.Value = minValue;
			progressPanel.Visible = true;
			// Update paints the panel at once instead of waiting for the message loop.
			progressPanel.Update();
		}

		public void UpdateProgress()
		{
			// Extra steps stop at the maximum instead of going past it, since a value above
			// Maximum would throw.
			if (progressBar.Value < progressBar.Maximum)
			{
				progressBar.Value++;
			}
			progressPanel.Update();
		}

		public void DestroyProgress()
		{
			progressPanel.Visible = false;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			UpdateAll();
		}

		private void AskSetup()
		{
			var tenantId = Presenter.TenantRepository.SelectedTenantId;
			// No offer is made when the tenant already has cards or was already asked.
			// askedTenantId is set before the dialog opens, so Cancel also counts as asked.
			if (Presenter.IdCards.Any() || askedTenantId == tenantId)
			{
				return;
			}
			askedTenantId = tenantId;
			// The dialog comes from the kernel and is released after use, whatever the answer.
			var setup = Kernel.Get<IVideoIdentSetupView>();
			// Cards are created only after OK with at least one set checked; the card list then
			// refills with nothing selected.
			if (setup.ShowDialog(this) == DialogResult.OK && (setup.CreateOld || setup.CreateNew))
			{
				Presenter.CreateDefaultCards(setup.CreateOld, setup.CreateNew);
				FillCards(null);
			}
			Kernel.Release(setup);
		}

		#region ID cards

		private void FillCards(IdCard current)
		{
			// If current is null or not in the list, nothing selects a card after Fill. So
			// ShowCard is called directly to clear the editors and the presenter's current card.
			Fill(cardList, Presenter.IdCards, current);
			if (cardList.SelectedItem == null)
			{
				ShowCard();
			}
		}

		private void ShowCard()
		{
			if (filling)
			{
				return;
			}
			var card = (IdCard)cardList.SelectedItem;
			// The card must be current before the presenter loads its items and coverings. The
			// current item and covering are cleared first, because they belong to the previous
			// card.
			Presenter.CurrentIdCard = card;
			Presenter.CurrentIdCardItem = null;
			Presenter.CurrentIdCardCoveringImage = null;
			Presenter.LoadIdCardItems();
			Presenter.LoadIdCardCoveringImages();
			cardNameBox.Text = card != null ? card.Name : "";
			for (var i = 0; i < featureList.Items.Count; i++)
			{
				// A feature is checked when its bit is set; for example, a card whose features are
				// A | C checks A and C.
				featureList.SetItemChecked(i, card != null && (card.SecurityFeatures & (IdCardSecurityFeature)featureList.Items[i]) != 0);
			}
			ShowGroups(cardGroupList, card != null ? Presenter.GetCardGroups(card.Id).Select(g => g.GroupId) : null);
			// Items and coverings are filled with nothing selected, and their Show methods run
			// once to clear their editors.
			Fill(itemList, Presenter.IdCardItems, null);
			ShowItem();
			ShowCardImages();
			Fill(coveringList, Presenter.IdCardCoveringImages, null);
			ShowCovering();
			exampleBox.Items.Clear();
			if (card != null)
			{
				// The example choices are every security feature followed by this card's
				// coverings. With no card the list stays empty.
				exampleBox.Items.AddRange(Enum.GetValues(typeof(IdCardSecurityFeature)).Cast<object>().Concat(Presenter.IdCardCoveringImages).ToArray());
			}
			ShowExample();
		}

		private void ShowCardImages()
		{
			cardImageBox.Image = Presenter.CurrentIdCardImage;
			numberImageBox.Image = Presenter.CurrentIdCardImageNumber;
		}

		private void NewCard()
		{
			var card = Presenter.CreateIdCard();
			if (card != null)
			{
				FillCards(card);
			}
		}

		private void SaveCard()
		{
			var card = Presenter.CurrentIdCard;
			if (card == null)
			{
				return;
			}
			card.Name = cardNameBox.Text;
			// The checked features are OR'ed together starting from 0, so a card with nothing
			// checked stores 0.
			card.SecurityFeatures = featureList.CheckedItems.Cast<IdCardSecurityFeature>().Aggregate((IdCardSecurityFeature)0, (all, f) => all | f);
			// The card is saved before its groups. The cards are then reloaded and the saved one
			// is found again by id, since reloading replaces the objects.
			Presenter.SaveIdCard();
			SaveGroups(cardGroupList, (added, removed) => Presenter.SaveCardGroups(card.Id, added, removed));
			Presenter.ReloadIdCards();
			FillCards(Presenter.IdCards.FirstOrDefault(c => c.Id == card.Id));
		}

		private void DeleteCard()
		{
			if (Presenter.CurrentIdCard != null)
			{
				Presenter.DeleteIdCard(Presenter.CurrentIdCard);
				// The list is refilled with whatever the presenter treats as current after the
				// deletion selected. If that card is not in the list, FillCards clears the
				// editors.
				FillCards(Presenter.CurrentIdCard);
			}
		}

		private void UploadCardImage(string suffix)
		{
			// Nothing happens without a current card or when the file choice is cancelled; the
			// item and covering uploads below follow the same rule.
			var fileName = Presenter.CurrentIdCard != null ? Presenter.UserInteraction.Load("VideoIdentImage") : null;
			if (fileName != null)
			{
				Presenter.UploadIdCardImage(fileName, suffix);
				ShowCardImages();
			}
		}

		private void DeleteCardImage(string suffix)
		{
			if (Presenter.CurrentIdCard != null)
			{
				Presenter.DeleteCardImage(suffix);
				ShowCardImages();
			}
		}

		#endregion

		#region items

		private void ShowItem()
		{
			if (filling)
			{
				return;
			}
			var item = (IdCardItem)itemList.SelectedItem;
			// The item is made current before the presenter loads its images.
			Presenter.CurrentIdCardItem = item;
			Presenter.LoadIdCardImages();
			itemNameBox.Text = item != null ? item.Name : "";
			scriptBox.Text = item != null ? item.Script : "";
			// Item groups come from the configuration service rather than the presenter. They are
			// remembered in the list's Tag as the baseline for SaveGroups.
			ShowGroups(itemGroupList, item != null ? Presenter.ConfigurationService.GetCardItemGroups(item.Id).Select(g => g.GroupId) : null);
			ShowItemImages();
		}

		private void ShowItemImages()
		{
			var item = Presenter.CurrentIdCardItem;
			// Each label shows "(none)", or the image URL followed by the resolution the presenter
			// reports, with false for the image and true for the overlay.
			itemImageLabel.Text = item != null ? ImageText(item.Image, Presenter.GetResolution(item.Image, false)) : "";
			itemOverlayLabel.Text = item != null ? ImageText(item.Overlay, Presenter.GetResolution(item.Overlay, true)) : "";
		}

		private void NewItem()
		{
			if (Presenter.CurrentIdCard != null)
			{
				// The created item is selected if it appears in the list. ShowItem then runs again
				// so the editors match even when no item ends up selected.
				Fill(itemList, Presenter.IdCardItems, Presenter.CreateIdCardItem());
				ShowItem();
			}
		}

		/// <summary>
		/// A new name takes the item's images along.
		/// </summary>
		private void SaveItem()
		{
			var item = Presenter.CurrentIdCardItem;
			if (item == null)
			{
				return;
			}
			// The media items are renamed before item.Name changes, so the presenter still sees
			// the old name on the item while it moves the image and the overlay.
			if (item.Name != itemNameBox.Text)
			{
				Presenter.ChangeIdCardItemMediaItem(item, false, itemNameBox.Text);
				Presenter.ChangeIdCardItemMediaItem(item, true, itemNameBox.Text);
				item.Name = itemNameBox.Text;
			}
			item.Script = scriptBox.Text;
			Presenter.SaveIdCardItem();
			SaveGroups(itemGroupList, (added, removed) => Presenter.SaveCardItemGroups(item.Id, added, removed));
			Presenter.LoadIdCardItems();
			// Items are reloaded and the saved one is selected again by id; ShowItem then
			// refreshes the editors, groups and image labels.
			Fill(itemList, Presenter.IdCardItems, Presenter.IdCardItems.FirstOrDefault(i => i.Id == item.Id));
			ShowItem();
		}

		private void DeleteItem()
		{
			if (Presenter.CurrentIdCardItem != null)
			{
				Presenter.DeleteIdCardItem(Presenter.CurrentIdCardItem);
				// The list is refilled from the presenter's items with nothing selected.
				Fill(itemList, Presenter.IdCardItems, null);
				ShowItem();
			}
		}

		private void UploadItemImage(bool isOverlay)
		{
			var fileName = Presenter.CurrentIdCardItem != null ? Presenter.UserInteraction.Load("VideoIdentImage") : null;
			if (fileName != null)
			{
				Presenter.Upload(fileName, isOverlay);
				ShowItemImages();
			}
		}

		private void EditData()
		{
			if (Presenter.CurrentIdCardItem == null)
			{
				return;
			}
			// The data dialog is modal, bound to the current item, and released once it closes.
			var dialog = Kernel.Get<IVideoIdentDataView>();
			dialog.SetIdCardItem(Presenter.CurrentIdCardItem);
			dialog.ShowDialog(this);
			Kernel.Release(dialog);
		}

		private void TestScript()
		{
			// Only the first line of the test input is tested, with an empty box tested as "". The
			// result shows as Passed or Failed.
			var passed = Presenter.TestScript(scriptBox.Text, testInputBox.Lines.FirstOrDefault() ?? "");
			testResultLabel.Text = passed ? "Passed" : "Failed";
		}

		private void TestScriptMultiple()
		{
			// Every line is passed to the presenter; this view shows no result for it.
			Presenter.TestScriptMultiple(scriptBox.Text, testInputBox.Lines);
		}

		#endregion

		#region covering images

		private void ShowCovering()
		{
			if (filling)
			{
				return;
			}
			var covering = (IdCardCoveringImage)coveringList.SelectedItem;
			Presenter.CurrentIdCardCoveringImage = covering;
			coveringTitleBox.Text = covering != null ? covering.Title : "";
			// Coverings use their own resolution lookup in the presenter, with false for the image
			// and true for the overlay.
			coveringImageLabel.Text = covering != null ? ImageText(covering.Image, Presenter.GetResolutionCovering(covering.Image, false)) : "";
			coveringOverlayLabel.Text = covering != null ? ImageText(covering.Overlay, Presenter.GetResolutionCovering(covering.Overlay, true)) : "";
		}

		private void NewCovering()
		{
			if (Presenter.CurrentIdCard != null)
			{
				var covering = Presenter.CreateIdCardCoveringImage();
				if (covering != null)
				{
					// ShowCard reloads the card's coverings and example choices. The new covering
					// is then found by id in the reloaded list and selected.
					ShowCard();
					coveringList.SelectedItem = Presenter.IdCardCoveringImages.First(c => c.Id == covering.Id);
				}
			}
		}

		private void SaveCovering()
		{
			var covering = Presenter.CurrentIdCardCoveringImage;
			if (covering != null)
			{
				covering.Title = coveringTitleBox.Text;
				Presenter.SaveIdCardCoveringImage();
				// The same object is selected again in the refilled list, so its new title shows.
				Fill(coveringList, Presenter.IdCardCoveringImages, covering);
			}
		}

		private void DeleteCovering()
		{
			if (Presenter.CurrentIdCardCoveringImage != null)
			{
				Presenter.DeleteIdCardCoveringImage(Presenter.CurrentIdCardCoveringImage);
				// ShowCard reloads everything for the card, which drops the deleted covering from
				// the list and from the example choices.
				ShowCard();
			}
		}

		private void UploadCovering(bool isOverlay)
		{
			var fileName = Presenter.CurrentIdCardCoveringImage != null ? Presenter.UserInteraction.Load("VideoIdentImage") : null;
			if (fileName != null)
			{
				Presenter.UploadCovering(fileName, isOverlay);
				ShowCovering();
			}
		}

		#endregion

		#region example pictures

		private void ShowExample()
		{
			var chosen = exampleBox.SelectedItem;
			var locale = (string)exampleLocaleBox.SelectedItem;
			// The picture is cleared when there is no presenter, no current card or no choice.
			if (Presenter == null || Presenter.CurrentIdCard == null || chosen == null)
			{
				examplePicture.Image = null;
			}
			else if (chosen is IdCardCoveringImage)
			{
				// A covering is looked up by its id; any other choice is a security feature. The
				// overlay box and the locale, including the empty one, select which picture is
				// shown.
				examplePicture.Image = Presenter.GetCoveringExamplePicture(((IdCardCoveringImage)chosen).Id, exampleOverlayBox.Checked, locale);
			}
			else
			{
				examplePicture.Image = Presenter.GetSecureFeatureExamplePicture((IdCardSecurityFeature)chosen, exampleOverlayBox.Checked, locale);
			}
		}

		private void UploadExample()
		{
			var chosen = exampleBox.SelectedItem;
			var fileName = chosen != null ? Presenter.UserInteraction.Load("VideoIdentImage") : null;
			if (fileName == null)
			{
				return;
			}
			// Only the file name without its folder goes to the presenter, and the image is
			// disposed as soon as the save call returns.
			using (var image = Image.FromFile(fileName))
			{
				if (chosen is IdCardCoveringImage)
				{
					Presenter.SaveCoveringExamplePicture(((IdCardCoveringImage)chosen).Id, exampleOverlayBox.Checked, (string)exampleLocaleBox.SelectedItem, image, Path.GetFileName(fileName));
				}
				else
				{
					Presenter.SaveSecureFeatureExamplePicture((IdCardSecurityFeature)chosen, exampleOverlayBox.Checked, (string)exampleLocaleBox.SelectedItem, image, Path.GetFileName(fileName));
				}
			}
			ShowExample();
		}

		private void DeleteExample()
		{
			var chosen = exampleBox.SelectedItem;
			// With no choice nothing is deleted, but the picture is still refreshed.
			if (chosen is IdCardCoveringImage)
			{
				Presenter.DeleteCoveringExamplePicture(((IdCardCoveringImage)chosen).Id, exampleOverlayBox.Checked, (string)exampleLocaleBox.SelectedItem);
			}
			else if (chosen != null)
			{
				Presenter.DeleteSecureFeatureExamplePicture((IdCardSecurityFeature)chosen, exampleOverlayBox.Checked, (string)exampleLocaleBox.SelectedItem);
			}
			ShowExample();
		}

		#endregion

		#region helpers

		private string AskName(string title)
		{
			using (var dialog = new Form { Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(320, 76), MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false })
			{
				var nameBox = new TextBox { Name = "nameBox", Location = new Point(12, 12), Width = 296 };
				var okButton = new Button { Name = "okButton", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(146, 42) };
				var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(232, 42) };
				dialog.Controls.AddRange(new Control[] { nameBox, okButton, cancelButton });
				dialog.AcceptButton = okButton;
				dialog.CancelButton = cancelButton;
				// OK returns the name trimmed, which may be empty; Cancel or closing the dialog
				// returns null.
				return dialog.ShowDialog(this) == DialogResult.OK ? nameBox.Text.Trim() : null;
			}
		}

		/// <summary>
		/// Replaces the list's entries and selects the current one; the selection handlers run once
		/// afterwards, through the caller.
		/// </summary>
		private void Fill(ListBox list, IEnumerable items, object current)
		{
			// Items are added while filling is set, so handlers fired by Clear or Add return at
			// once. The flag is reset before the selection is set, so selecting current runs the
			// handler normally.
			filling = true;
			list.Items.Clear();
			foreach (var item in items)
			{
				list.Items.Add(item);
			}
			filling = false;
			list.SelectedItem = current;
		}

		private static void ShowGroups(CheckedListBox list, IEnumerable<int> groupIds)
		{
			// Null ids check nothing. The ids are kept in Tag as the baseline that SaveGroups
			// compares against.
			var ids = (groupIds ?? new int[0]).ToArray();
			list.Tag = ids;
			for (var i = 0; i < list.Items.Count; i++)
			{
				list.SetItemChecked(i, ids.Contains(((IGroup)list.Items[i]).Id));
			}
		}

		/// <summary>
		/// Sends the groups checked and unchecked since ShowGroups.
		/// </summary>
		private static void SaveGroups(CheckedListBox list, Action<int[], int[]> save)
		{
			// Example: groups 1 and 2 were checked when shown and 2 and 3 are checked now, so
			// added is {3} and removed is {1}. Tag then becomes the new state, so saving again
			// sends nothing. A null Tag counts every checked group as added.
			var before = (int[])list.Tag ?? new int[0];
			var now = list.CheckedItems.Cast<IGroup>().Select(g => g.Id).ToArray();
			save(now.Except(before).ToArray(), before.Except(now).ToArray());
			list.Tag = now;
		}

		private static string ImageText(string url, string resolution)
		{
			return string.IsNullOrEmpty(url) ? "(none)" : url + "  " + resolution;
		}

		private static ListBox List(string name, string displayMember)
		{
			return new ListBox { Name = name, DisplayMember = displayMember, Width = 260, Height = 90, IntegralHeight = false };
		}

		private static CheckedListBox Groups(string name)
		{
			return new CheckedListBox { Name = name, Width = 260, Height = 70, CheckOnClick = true };
		}

		private static PictureBox Picture(string name)
		{
			return new PictureBox { Name = name, Size = new Size(160, 100), SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle };
		}

		private static Label Info(string name)
		{
			return new Label { Name = name, AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
		}

		private static Label Caption(string text)
		{
			return new Label { Text = text, Width = 110, Height = 24, TextAlign = ContentAlignment.MiddleLeft };
		}

		private static Button Button(string name, string text, EventHandler click)
		{
			var button = new Button { Name = name, Text = text, AutoSize = true };
			button.Click += click;
			return button;
		}

		private static FlowLayoutPanel Row(params Control[] controls)
		{
			var row = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0, 2, 0, 2) };
			row.Controls.AddRange(controls);
			return row;
		}

		private static FlowLayoutPanel Buttons(params Control[] buttons)
		{
			// Buttons is a Row turned to stack its controls from top to bottom.
			var column = Row(buttons);
			column.FlowDirection = FlowDirection.TopDown;
			return column;
		}

		private static FlowLayoutPanel Column(params Control[] rows)
		{
			// Columns fill their parent and scroll when their rows don't fit.
			var column = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(8) };
			column.Controls.AddRange(rows);
			return column;
		}

		/// <summary>
		/// A page with its list and buttons on the left and the editor beside them.
		/// </summary>
		private static TabPage Page(string text, ListBox list, Control buttons, Control editor)
		{
			// The editor is added before the left column, so the docked column takes its 290
			// pixels first and the editor fills the rest.
			var left = Column(list, buttons);
			left.Dock = DockStyle.Left;
			left.Width = 290;
			var page = new TabPage(text);
			page.Controls.Add(editor);
			page.Controls.Add(left);
			return page;
		}

		/// <summary>
		/// A reasons page: list, name and groups with New, Save and Delete; reasons and abort reasons
		/// differ only in the presenter calls.
		/// </summary>
		private class ReasonPage<T> where T : class
		{
			private readonly ListBox list;
			private readonly TextBox nameBox;
			private readonly string prefix;
			private readonly Func<T, string> getName;
			private readonly Action<T, string> setName;

			/// <summary>
			/// Control names are built from the prefix; for example, "reason" gives reasonList,
			/// reasonNameBox and reasonGroupList.
			/// </summary>
			public ReasonPage(string prefix, Func<T, string> getName, Action<T, string> setName)
			{
				this.prefix = prefix;
				this.getName = getName;
				this.setName = setName;
				list = VideoIdentView.List(prefix + "List", "Name");
				nameBox = new TextBox { Name = prefix + "NameBox", Width = 260 };
				GroupList = Groups(prefix + "GroupList");
				list.SelectedIndexChanged += (sender, e) => ShowSelected();
			}

			public CheckedListBox GroupList { get; private set; }
			/// <summary>
			/// Every delegate must be set before the page is built or filled. Load must return the
			/// freshly loaded entries, and Select pushes the selection into the presenter.
			/// </summary>
			public Func<IEnumerable<T>> Load { get; set; }
			public Action<T> Select { get; set; }
			public Func<T> Create { get; set; }
			public Action Save { get; set; }
			public Action<T> Delete { get; set; }
			public Func<T, IEnumerable<int>> GroupIds { get; set; }
			public Action<T, int[], int[]> SaveGroups { get; set; }

			public TabPage Build(string text)
			{
				return Page(text, list, Buttons(
						VideoIdentView.Button(prefix + "NewButton", "New", (sender, e) => OnNew()),
						VideoIdentView.Button(prefix + "SaveButton", "Save", (sender, e) => OnSave()),
						VideoIdentView.Button(prefix + "DeleteButton", "Delete", (sender, e) => OnDelete())),
					Column(Row(Caption("Name"), nameBox), Row(Caption("Groups"), GroupList)));
			}

			/// <summary>
			/// current is selected only if it is an object in the newly loaded list. With null,
			/// ShowSelected runs directly to clear the editor and the presenter's selection.
			/// </summary>
			public void Fill(T current)
			{
				list.Items.Clear();
				list.Items.AddRange(Load().Cast<object>().ToArray());
				list.SelectedItem = current;
				if (current == null)
				{
					ShowSelected();
				}
			}

			private T Selected
			{
				get { return (T)list.SelectedItem; }
			}

			private void ShowSelected()
			{
				// The presenter's current entry is set first, then the name and the groups are
				// shown.
				Select(Selected);
				nameBox.Text = Selected != null ? getName(Selected) : "";
				ShowGroups(GroupList, Selected != null ? GroupIds(Selected) : null);
			}

			private void OnNew()
			{
				// When Create returns null nothing changes. Otherwise the new entry is appended,
				// and selecting it shows it through the selection handler.
				var created = Create();
				if (created != null)
				{
					list.Items.Add(created);
					list.SelectedItem = created;
				}
			}

			private void OnSave()
			{
				var selected = Selected;
				if (selected != null)
				{
					// The name and the entry are saved before the groups. Writing the entry back
					// into its slot makes the list redraw its changed name.
					setName(selected, nameBox.Text);
					Save();
					VideoIdentView.SaveGroups(GroupList, (added, removed) => SaveGroups(selected, added, removed));
					list.Items[list.SelectedIndex] = selected;
				}
			}

			private void OnDelete()
			{
				if (Selected != null)
				{
					// After the removal, ShowSelected brings the editor and the presenter's
					// current entry in line with whatever is now selected.
					Delete(Selected);
					list.Items.Remove(Selected);
					ShowSelected();
				}
			}
		}

		#endregion
	}
}
