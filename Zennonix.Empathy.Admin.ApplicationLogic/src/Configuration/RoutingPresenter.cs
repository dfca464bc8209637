using System;
using System.Collections.Generic;
using System.Linq;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
	/// <summary>
	/// The routings of the selected tenant, sorted by name; CurrentRouting is the one created,
	/// saved or deleted.
	/// </summary>
	public class RoutingPresenter : PresenterBase<IRoutingView>, IRoutingPresenter
	{
		private List<Routing> routings = new List<Routing>();

		[Inject]
		public IConfigurationService ConfigurationService { get; set; }

		[Inject]
		public ITenantRepository TenantRepository { get; set; }

		[Inject]
		public ILocalizationService LocalizationService { get; set; }

		public Routing CurrentRouting { get; set; }

		public IEnumerable<Routing> AllRoutings
		{
			get { return routings; }
		}

		/// <summary>
		/// A stored current routing is kept (as its reloaded record); a new one that was not saved
		/// is dropped.
		/// </summary>
		public IEnumerable<Routing> LoadRoutings()
		{
			routings = ConfigurationService.GetRoutings(new RoutingQuery { TenantId = TenantRepository.SelectedTenantId })
				.OrderBy(r => r.Name, StringComparer.InvariantCulture).ToList();
			CurrentRouting = CurrentRouting == null ? null : routings.FirstOrDefault(r => r.Id == CurrentRouting.Id);
			return routings;
		}

		public void NewRouting()
		{
			CurrentRouting = new Routing { TenantId = TenantRepository.SelectedTenantId, Name = LocalizationService.GetText("DefaultRoutingName") };
			routings.Add(CurrentRouting);
		}

		public void SaveRouting()
		{
			ConfigurationService.SaveRouting(CurrentRouting);
			LoadRoutings();
		}

		public void DeleteRouting()
		{
			// A routing that was never saved exists only in this list.
			if (CurrentRouting.Id != 0)
			{
				ConfigurationService.DeleteRouting(CurrentRouting);
			}
			routings.Remove(CurrentRouting);
			CurrentRouting = null;
		}

		[Subscribe("Tenant.Changed", Thread = DeliveryThread.UserInterface)]
		public void OnTenantChanged(object sender, EventArgs e)
		{
			CurrentRouting = null;
			LoadRoutings();
			View.RefreshRoutings();
		}
	}
}
