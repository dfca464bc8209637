using System;
using System.Collections.Generic;
using System.Globalization;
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
	/// The pop-up connect rules of the selected tenant: each gives one group a factor. Rules are
	/// filtered by the names of their group and factor.
	/// </summary>
	public class PopupRulePresenter : PresenterBase<IPopupRuleView>, IPopupRulePresenter
	{
		private List<PopupConnectRule> rules = new List<PopupConnectRule>();
		private List<Group> groups = new List<Group>();
		private List<PopupConnectFactor> factors = new List<PopupConnectFactor>();

		[Inject]
		public IConfigurationService ConfigurationService { get; set; }

		[Inject]
		public ITenantRepository TenantRepository { get; set; }

		[Inject]
		public IUserInteraction UserInteraction { get; set; }

		public IEnumerable<PopupConnectRule> Rules
		{
			get { return rules; }
		}

		public PopupConnectRule CurrentRule { get; set; }

		public IEnumerable<Group> Groups
		{
			get { return groups; }
		}

		public IEnumerable<PopupConnectFactor> Factors
		{
			get { return factors; }
		}

		public int GetCurrentSelectedTenantId
		{
			get { return TenantRepository.SelectedTenantId; }
		}

		/// <summary>
		/// Loads the groups, factors and rules of the tenant again; an empty filter keeps every rule.
		/// </summary>
		public void ReloadRules(string filter)
		{
			groups = ConfigurationService.GetGroups(new GroupQuery { NameContains = string.Empty, TenantId = GetCurrentSelectedTenantId }).ToList();
			factors = ConfigurationService.GetPopUpConnectFactors(GetCurrentSelectedTenantId).ToList();
			rules = ConfigurationService.GetPopUpConnectRules(GetCurrentSelectedTenantId)
				.Where(r => string.IsNullOrEmpty(filter) || Matches(GetGroupName(r.GroupHash), filter) || Matches(GetFactorName(r.FactorId), filter))
				.ToList();
			CurrentRule = CurrentRule == null ? null : rules.FirstOrDefault(r => r.Id == CurrentRule.Id);
		}

		public PopupConnectRule CreateRule()
		{
			return new PopupConnectRule { TenantId = GetCurrentSelectedTenantId };
		}

		/// <summary>
		/// The tenant's factor of that name; one with the value 1 is stored when there is none.
		/// </summary>
		public PopupConnectFactor CreateDefaultFactor(string name)
		{
			PopupConnectFactor factor = factors.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.CurrentCultureIgnoreCase));
			if (factor == null)
			{
				factor = new PopupConnectFactor { TenantId = GetCurrentSelectedTenantId, Name = name, Value = 1 };
				ConfigurationService.SavePopUpConnectFactor(factor);
				factors.Add(factor);
			}
			return factor;
		}

		/// <summary>
		/// A rule needs a group and a factor. A new rule goes into the list with addToList.
		/// </summary>
		public void SaveRule(bool addToList)
		{
			if (string.IsNullOrEmpty(CurrentRule.GroupHash) || CurrentRule.FactorId == 0)
			{
				UserInteraction.Notify("PopupRuleIncomplete");
				return;
			}
			ConfigurationService.SavePopUpConnectRule(CurrentRule);
			if (addToList)
			{
				rules.Add(CurrentRule);
			}
		}

		public void DeleteRule()
		{
			if (CurrentRule.Id != 0)
			{
				ConfigurationService.DeletePopUpConnectRule(CurrentRule);
			}
			rules.Remove(CurrentRule);
			CurrentRule = null;
		}

		/// <summary>
		/// The hash itself when no group of the tenant has it.
		/// </summary>
		public string GetGroupName(string groupHash)
		{
			Group group = groups.FirstOrDefault(g => g.Hash == groupHash);
			return group != null ? group.Name : groupHash;
		}

		/// <summary>
		/// The id itself when the tenant has no such factor.
		/// </summary>
		public string GetFactorName(int factorId)
		{
			PopupConnectFactor factor = factors.FirstOrDefault(f => f.Id == factorId);
			return factor != null ? factor.Name : factorId.ToString(CultureInfo.InvariantCulture);
		}

		[Subscribe("Tenant.Changed", Thread = DeliveryThread.UserInterface)]
		public void OnTenantChanged(object sender, EventArgs e)
		{
			CurrentRule = null;
			ReloadRules(string.Empty);
			View.UpdateAll();
		}

		private static bool Matches(string name, string filter)
		{
			return name != null && name.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0;
		}
	}
}
