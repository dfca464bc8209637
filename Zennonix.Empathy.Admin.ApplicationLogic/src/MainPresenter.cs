/*
 * Main window presenter that ties the view to the message broker and the backend services. Menu
 * commands are routed by each item's Tag: RefreshMenu broadcasts on "<Tag>.Available" and copies
 * the Enabled and Visible answers onto the item. EstablishConnection activates the client, checks
 * the Administrator target and the license, starts notifications and then announces
 * "Connection.Established". Any failure is shown to the user and followed by a "File.Exit"
 * broadcast. ReleaseConnection releases licenses and service connections, each in its own guarded
 * call.
 */
using Ninject;
using Ninject.Core;
using Ninject.Core.Infrastructure;
using Ninject.Framework.WinForms;
using Ninject.Extensions.MessageBroker;

using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.SecurityClient;

using System;
using System.Collections.Generic;
using System.Security;
using System.Windows.Forms;
using Zennonix.EnterpriseInsight.Services;

namespace Zennonix.Empathy.Admin.ApplicationLogic
{
	public class MainPresenter
		: PresenterBase<IMainView>, IMainPresenter
	{
		#region public components

		[Inject]
		public IKernel Kernel { get; set; }
		[Inject]
		public IMessageBroker MessageBroker { get; set; }
		[Inject]
		public IExceptionHandler ExceptionHandler { get; set; }
		[Inject]
		public ISystemService SystemService { get; set; }
		[Inject]
		public ICurrentAccess CurrentAccess {get;set;}
		[Inject]
		public IUserInteraction UserInteraction { get; set; }
		[Inject]
		public Zennonix.Empathy.Services.ISecurityService SecurityService { get; set; }
		[Inject]
		public Zennonix.Empathy.Services.IConfigurationService ConfigurationService { get; set; }
		[Inject]
		public ITenantRepository TenantRepository { get; set; }
		[Inject]
		public IStatusManager StatusManager { get; set; }
		[Inject]
		public IAppSettings AppSettings { get; set; }
		[Inject]
		public NotificationDispatcher NotificationDispatcher { get; set; }

		/// <summary>
		/// Null when the view is not a Form.
		/// </summary>
		public Form MainForm
		{
			get
			{
				return View as Form;
			}
		}

		public void Close()
		{
			View.Close();
		}

		public void Broadcast(string channelName)
		{
			MessageBroker.Broadcast(channelName, this);
		}

		public void ToggleVisibility(MainFormComponent component)
		{
			View.ToggleVisibility(component);
		}

		public void RefreshMenu(ToolStripItemCollection menuItems)
		{
			foreach (ToolStripItem menuItem in menuItems)
			{
				if (menuItem.Tag != null)
				{
					var e = new CommandAvailableEventArgs();
					// A Tag of "View.ScreenRecording" asks on "View.ScreenRecording.Available".
					// Items without a Tag are left untouched, and only the items of the given
					// collection are visited, not their drop-down children.
					var channelName = menuItem.Tag + ".Available";
					MessageBroker.Broadcast(channelName, this, e);
					menuItem.Enabled = e.Enabled;
					menuItem.Visible = e.Visible;
				}
			}
		}

		public IEnumerable<T> FindAllDocuments<T>(Predicate<T> match)
		{
			return View.FindAllDocuments(match);
		}

		public T FocusDocument<T>(Func<T> creator)
		{
			return View.FocusDocument<T>(creator);
		}

		#endregion

		#region internal methods

		public void AttachStatusBar(StatusControlConfiguration configuration)
		{
			StatusManager.Attach(configuration);
		}

		public void EstablishConnection()
		{
			// Runs EstablishConnectionStart through the exception handler and sends any exception
			// to EstablishConnectionFailed. StatusManager.StopProgress is the final step of the
			// chain.
			ExceptionHandler.TryAsync(EstablishConnectionStart)
				.Catch(EstablishConnectionFailed)
				.Finally(StatusManager.StopProgress);
		}

		void EstablishConnectionStart()
		{
         StatusManager.StartProgress();

			// ActivateClient returns a status text, null, or a text starting with
			// "HttpStatusCode." followed by the status name.
			string connected = SystemService.ActivateClient(AppSettings.ClientId, AppSettings.Version);
			if (connected == null)
			{
				connected = "Not connected.";
				Logger.Warn(connected);
			}
			else if (connected.StartsWith("HttpStatusCode."))
			{
				var status = connected.Substring("HttpStatusCode.".Length);
				// "HttpStatusCode.Forbidden" gives status "Forbidden". For a super user, tenant 0
				// is then selected under a warning name and activation is retried once.
				if (status == "Forbidden" && CurrentAccess.IsSuperUser)
				{
					var tenant = TenantRepository.Get(0);
					tenant.Name = "The tenant has been disabled or deleted, please change NOW!";
					this.TenantRepository.SelectTenant(tenant, true);
					connected = SystemService.ActivateClient(AppSettings.ClientId, AppSettings.Version);
				}
				// Login fails when the retry also returns an HTTP status, or when a non-Forbidden
				// status or a non-super user left no retry.
				if (connected == null || connected.StartsWith("HttpStatusCode."))
					throw new SecurityException("Login failed: " + status);
			}
			else
				Logger.Info(connected);

         StatusManager.Show("CustomMessage", connected);
			// The Administrator check precedes license verification and notification start, so
			// users without that target never reach "Connection.Established".
			if (!CurrentAccess.HasTarget(SystemTarget.Administrator))
				throw new SecurityException("Access denied for users without 'Administrator' access rights");

			SystemService.VerifyLicense(AppSettings.ClientId, "Administrator");
			NotificationDispatcher.Activate();
			Broadcast("Connection.Established");
		}

		void EstablishConnectionFailed(Exception ex)
		{
			StatusManager.Show("CustomMessage", ex.Message);
			UserInteraction.Notify("ErrorConnect", ex.Message);
			// Asks the application to exit through the File.Exit channel once the error has been
			// shown.
			MessageBroker.Broadcast("File.Exit", this, EventArgs.Empty);
		}

		public void ReleaseConnection()
		{
			// Each release is wrapped in its own TrySync call, so a failing step is handled before
			// the next one runs.
			ExceptionHandler.TrySync(() => SystemService.ReleaseLicenses(AppSettings.ClientId));
			ExceptionHandler.TrySync(SecurityServiceFactory.ReleaseConnections);
			ExceptionHandler.TrySync(ConfigurationServiceFactory.ReleaseConnections);
		}

		public void RefreshLicense()
		{
			ExceptionHandler.TrySync(() => SystemService.VerifyLicense(AppSettings.ClientId, "Administrator"));
		}
		#endregion
	}
}
