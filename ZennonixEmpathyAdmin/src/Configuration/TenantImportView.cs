/*
 * Lets the user pick an export folder, choose which of its parts to import, and import them as a
 * new tenant while progress is shown. Choosing a file hands its folder to the presenter, whose
 * AvailableItems flags decide which parts are listed, all checked. Import passes the checked
 * parts, the media subset and the hash option to the presenter, creates the tenant on the UI
 * thread, then starts a background thread that runs the import steps in a fixed order. That thread
 * reports through ProgressLabel and the presenter's InfoList, and the Abort button or closing the
 * form sets the presenter's Abort flag, which is checked between steps. abortButton.Enabled serves
 * as the "import running" state shared by OnImport, ShowInfo and OnFormClosing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Ninject.Core;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.Tools;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The tenant import: the export folder (chosen by its Tenant.xml), the parts it holds, and
	/// the import as a new tenant in the background with progress, the info list and abort.
	/// TargetTenant is the tenant created.
	/// </summary>
	public class TenantImportView : Form, ITenantImportView
	{
		/// <summary>
		/// The parts that count as media; OnImport ORs the checked ones among them into
		/// MediaToImport, so no other checked part ever reaches that mask.
		/// </summary>
		private static readonly TenantImportItem[] mediaItems =
		{
			TenantImportItem.MediaUserProfile, TenantImportItem.MediaTrailer, TenantImportItem.MediaVideoIdent, TenantImportItem.MediaTvBackground,
			TenantImportItem.MediaStaticContent, TenantImportItem.MediaChatTranscript, TenantImportItem.MediaOther,
		};
		private readonly Label folderLabel;
		private readonly CheckedListBox partList;
		private readonly CheckBox newHashesBox;
		private readonly Label progressLabel;
		private readonly ListBox infoList;
		private readonly Button chooseButton;
		private readonly Button importButton;
		private readonly Button abortButton;
		/// <summary>
		/// Set by injection through Presenter; every handler dereferences it, so it must be present
		/// before any button is used.
		/// </summary>
		private ITenantImportPresenter presenter;

		public TenantImportView()
		{
			Text = "Import tenant";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(560, 460);

			chooseButton = new Button { Name = "chooseFolderButton", Text = "Export folder…", Location = new Point(12, 12), Size = new Size(110, 26) };
			chooseButton.Click += OnChooseFolder;
			folderLabel = new Label { Name = "folderLabel", Location = new Point(130, 17), Size = new Size(418, 20) };
			partList = new CheckedListBox { Name = "partList", Location = new Point(12, 46), Size = new Size(536, 130), CheckOnClick = true, IntegralHeight = false, MultiColumn = true, ColumnWidth = 170 };
			newHashesBox = new CheckBox { Name = "newHashesBox", Text = "New hashes for groups, users and media", Location = new Point(12, 182), AutoSize = true };
			progressLabel = new Label { Name = "progressLabel", Location = new Point(12, 208), Size = new Size(536, 20) };
			infoList = new ListBox { Name = "infoList", Location = new Point(12, 230), Size = new Size(536, 180), IntegralHeight = false, HorizontalScrollbar = true };
			// Stays disabled until OnChooseFolder has read a folder.
			importButton = new Button { Name = "importButton", Text = "Import", Location = new Point(296, 422), Size = new Size(80, 28), Enabled = false };
			importButton.Click += OnImport;
			// Enabled only while the background import runs, from the thread start in OnImport
			// until ShowInfo; OnFormClosing reads this state.
			abortButton = new Button { Name = "abortButton", Text = "Abort", Location = new Point(382, 422), Size = new Size(80, 28), Enabled = false };
			// Only sets the flag; the running step ends at the presenter's next cancellation
			// check, not at once.
			abortButton.Click += (sender, e) => presenter.Abort = true;
			// DialogResult OK closes the dialog on click, which passes through OnFormClosing.
			var closeButton = new Button { Name = "closeButton", Text = "Close", DialogResult = DialogResult.OK, Location = new Point(468, 422), Size = new Size(80, 28) };
			Controls.AddRange(new Control[] { chooseButton, folderLabel, partList, newHashesBox, progressLabel, infoList, importButton, abortButton, closeButton });
			CancelButton = closeButton;
		}

		[Inject]
		public ITenantImportPresenter Presenter
		{
			set
			{
				// SetView gives the presenter this view so it can reach ProgressLabel and
				// GetLocaleText.
				presenter = value;
				presenter.SetView(this);
			}
		}

		[Inject]
		public IUserInteraction UserInteraction { get; set; }

		[Inject]
		public ILocalizationService LocalizationService { get; set; }

		[Inject]
		public ITenantRepository TenantRepository { get; set; }

		/// <summary>
		/// Set in OnImport from the repository by the presenter's new tenant id once the tenant is
		/// saved; remains null if saving is refused or throws.
		/// </summary>
		public ITenant TargetTenant { get; set; }

		/// <summary>
		/// The last exception from creating the tenant or from the background import; its message
		/// also goes to the info list.
		/// </summary>
		public Exception Ex { get; private set; }

		/// <summary>
		/// Set by the import steps from the background thread.
		/// </summary>
		public string ProgressLabel
		{
			get { return progressLabel.Text; }
			set
			{
				// BeginInvoke does not wait, so the background thread goes on at once while the
				// label updates arrive on the UI thread in the order they were posted.
				if (InvokeRequired)
				{
					BeginInvoke((Action)(() => progressLabel.Text = value));
				}
				else
				{
					progressLabel.Text = value;
				}
			}
		}

		public string GetLocaleText(string key)
		{
			return LocalizationService.GetText(key);
		}

		/// <summary>
		/// A running import is aborted first; the dialog closes once it has stopped.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// An enabled Abort means an import is running, so the close is cancelled and an abort
			// is requested. A later close, after ShowInfo has disabled Abort, goes through.
			if (abortButton.Enabled)
			{
				presenter.Abort = true;
				e.Cancel = true;
			}
			base.OnFormClosing(e);
		}

		private void OnChooseFolder(object sender, EventArgs e)
		{
			// null means the user cancelled the file choice.
			var fileName = UserInteraction.Load("TenantImport");
			if (fileName == null)
			{
				return;
			}
			try
			{
				// The chosen file serves only to locate its folder. If reading that folder throws,
				// the error is shown and the form keeps its previous state.
				presenter.Initialize(Path.GetDirectoryName(fileName));
			}
			catch (Exception ex)
			{
				UserInteraction.Deliver(ex);
				return;
			}
			folderLabel.Text = presenter.ImportPath + " (tenant " + presenter.ImportTenant.Name + ")";
			partList.Items.Clear();
			// An enum value is listed only when all of its bits are set in AvailableItems; for
			// example, with Roles|Users available, Roles and Users are listed and Groups is not.
			foreach (TenantImportItem item in Enum.GetValues(typeof(TenantImportItem)))
			{
				if ((presenter.AvailableItems & item) == item)
				{
					partList.Items.Add(item, true);
				}
			}
			// Only one folder per dialog: once a folder has been read, it cannot be chosen again.
			chooseButton.Enabled = false;
			importButton.Enabled = true;
		}

		/// <summary>
		/// Creates the tenant here (it may ask the user), then runs the checked parts in the order
		/// their references need on a background thread.
		/// </summary>
		private void OnImport(object sender, EventArgs e)
		{
			// Copied to a list before the thread starts, so the thread never reads the control.
			var parts = partList.CheckedItems.Cast<TenantImportItem>().ToList();
			presenter.CreateNewHashes = newHashesBox.Checked;
			// Example: checking Roles, MediaTrailer and MediaOther gives MediaTrailer|MediaOther;
			// when no media part is checked, the seed 0 is the result.
			presenter.MediaToImport = parts.Where(mediaItems.Contains).Aggregate((TenantImportItem)0, (all, item) => all | item);
			// The options stay frozen from here on and are not enabled again, even when no tenant
			// gets created.
			importButton.Enabled = partList.Enabled = newHashesBox.Enabled = false;
			try
			{
				// Runs on the UI thread because it may ask the user; a false result means no
				// tenant was made, and the info list is shown.
				if (!presenter.SaveTenant())
				{
					ShowInfo();
					return;
				}
			}
			catch (Exception ex)
			{
				Ex = ex;
				presenter.InfoList.Add("ERROR - " + ex.Message);
				ShowInfo();
				return;
			}
			// Read before the thread starts, so TargetTenant is already set while the import runs.
			TargetTenant = TenantRepository.Get(presenter.TargetTenantId);
			abortButton.Enabled = true;
			// A background thread, so it does not keep the process alive once the foreground
			// threads have ended.
			new Thread(() => RunImport(parts)) { IsBackground = true, Name = "Tenant import" }.Start();
		}

		private void RunImport(List<TenantImportItem> parts)
		{
			// The run order is this list's order. Templates appears twice, so checking Templates
			// runs both template steps.
			var steps = new List<KeyValuePair<TenantImportItem, Action>>
			{
				Step(TenantImportItem.Routings, presenter.ImportRoutings),
				Step(TenantImportItem.Roles, presenter.ImportRoles),
				Step(TenantImportItem.Groups, presenter.ImportGroups),
				Step(TenantImportItem.Users, presenter.ImportUsers),
				Step(TenantImportItem.Servers, presenter.ImportServers),
				Step(TenantImportItem.Modules, presenter.ImportModules),
				Step(TenantImportItem.Templates, presenter.ImportTemplates),
				Step(TenantImportItem.Templates, presenter.ImportEmailTemplates),
				Step(TenantImportItem.PopupSettings, presenter.ImportPopUpRules),
				Step(TenantImportItem.Localization, presenter.ImportTenantLocalization),
				Step(TenantImportItem.IdCards, presenter.ImportVideoIdent),
				Step(TenantImportItem.TextBlocks, presenter.ImportTextBlocks),
				Step(TenantImportItem.SocialMedia, presenter.ImportSocialMedia),
				Step(TenantImportItem.TranscriptSettings, presenter.ImportChatTranscripts),
				Step(TenantImportItem.Mediathek, presenter.ImportMediathek),
				Step(TenantImportItem.Statistics, presenter.ImportStatistics),
				Step(TenantImportItem.Surveys, presenter.ImportSurveys),
			};
			try
			{
				ProgressLabel = "Tenant parameters";
				// The tenant parameters are always imported first, whatever parts are checked.
				presenter.ImportTenantParameters();
				try
				{
					// Where keeps the order of the steps, not the order of the checked items.
					foreach (var step in steps.Where(s => parts.Contains(s.Key)))
					{
						// A cancellation raised here is caught below as an abort, so any step not
						// yet run is skipped.
						presenter.ThrowOnCancel();
						ProgressLabel = step.Key.ToString();
						step.Value();
					}
					// A last check, so an abort requested during the final step is still reported
					// as an abort.
					presenter.ThrowOnCancel();
				}
				finally
				{
					// Runs after the steps complete, are aborted or fail; it does not run if
					// ImportTenantParameters itself threw.
					presenter.FinalizeImport();
				}
				ProgressLabel = "Import finished.";
			}
			catch (OperationCanceledException ex)
			{
				presenter.InfoList.Add("INFO - " + ex.Message);
				ProgressLabel = "Import aborted.";
			}
			catch (Exception ex)
			{
				Ex = ex;
				presenter.InfoList.Add("ERROR - " + ex.Message);
				ProgressLabel = "Import failed.";
			}
			// ShowInfo touches controls, so it is posted to the UI thread; it also disables Abort,
			// which ends the running state.
			BeginInvoke((Action)ShowInfo);
		}

		private static KeyValuePair<TenantImportItem, Action> Step(TenantImportItem item, Action action)
		{
			return new KeyValuePair<TenantImportItem, Action>(item, action);
		}

		private void ShowInfo()
		{
			abortButton.Enabled = false;
			infoList.Items.Clear();
			// Replaces the shown list with every message collected so far; the presenter's
			// InfoList is the only store of these messages.
			infoList.Items.AddRange(presenter.InfoList.Cast<object>().ToArray());
		}
	}
}
