/*
 * Holds one tenant's Enterprise Insight settings, fed one named TenantParameter at a time through
 * Refresh, and exposes them with fallbacks for missing values. A top-level instance owns a list of
 * reporting child configurations, one per org unit named in the InsightOrgUnitsReporting
 * parameter. Each child copies the owner's settings when it is created, and afterwards receives
 * every other parameter the owner gets. The Element properties are assigned from outside, and the
 * All* properties gather the owner's value followed by each child's. MustValidateHierarchy and
 * MarkValidated form a one-hour timer for callers that revalidate the org hierarchy.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.EnterpriseInsight
{
    using Data.Configuration;

    using Zennonix.Empathy.Services.ConfigurationClient;
    using Zennonix.EnterpriseInsight.Services.ConfigurationClient;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class TenantConfiguration
    {
        /// <summary>
        /// Starts one day in the past so MustValidateHierarchy returns true on its first call;
        /// children created later get their own field initialized the same way.
        /// </summary>
        private DateTime lastRefresh = DateTime.UtcNow.AddDays(-1);
        /// <summary>
        /// Only ever replaced as a whole when InsightOrgUnitsReporting is applied, never edited in
        /// place; stays empty on reporting children.
        /// </summary>
        private List<TenantConfiguration> reportingConfigurations = new List<TenantConfiguration>();
        private readonly Dictionary<string, Element> standardElements = new Dictionary<string, Element>();

        private readonly ITenant tenant;
        /// <summary>
        /// Non-null only on reporting children: it overrides InsightOrgUnit and stops a child from
        /// building reporting children of its own.
        /// </summary>
        private readonly string insightOrgUnitReporting;
        private string insightOrgUnit;
        private string insightOperation;

        public TenantConfiguration(ITenant tenant)
        {
            this.tenant = tenant;
        }

        private TenantConfiguration(TenantConfiguration owner, string orgUnitReporting)
        {
            this.tenant = owner.tenant;
            this.IsReporting = true;
            this.insightOrgUnitReporting = orgUnitReporting;
            this.InsightUrl = owner.InsightUrl;
            this.EmpathyUrl = owner.EmpathyUrl;
            this.insightOperation = owner.insightOperation;
            this.AgentRole = owner.AgentRole;
            this.ManagerRole = owner.ManagerRole;
            this.EnterpriseInsightRole = owner.EnterpriseInsightRole;
            this.RolesToRemove = owner.RolesToRemove;
        }

        public int Id
        {
            get { return this.tenant.Id; }
        }

        public string TenantHash
        {
            get { return this.tenant.Hash; }
        }

        public ITenant Tenant
        {
            get { return this.tenant; }
        }

        public bool IsReporting
        {
            get;
            private set;
        }

        public string InsightUrl
        {
            get;
            private set;
        }

        public string EmpathyUrl
        {
            get;
            private set;
        }

        public string InsightOrgUnit
        {
            // A child returns its reporting org unit; a top-level instance returns insightOrgUnit
            // when it is non-empty, else the literal "Empathy".
            get { return this.insightOrgUnitReporting ?? (!string.IsNullOrEmpty(this.insightOrgUnit) ? this.insightOrgUnit : "Empathy"); }
        }

        public IEnumerable<TenantConfiguration> ReportingConfigurations
        {
            get { return this.reportingConfigurations; }
        }

        public IEnumerable<TenantConfiguration> AllConfigurations
        {
            get { return new[] { this }.Concat(this.ReportingConfigurations); }
        }

        public string InsightOperation
        {
            // An empty or unset value falls back to the tenant's name; children copy the raw
            // field, so they fall back the same way.
            get { return !string.IsNullOrEmpty(this.insightOperation) ? this.insightOperation : this.tenant.Name; }
        }

        public Element OrgRoot
        {
            get;
            set;
        }

        public Element OrgOperation
        {
            get;
            set;
        }

        public Element ServiceRoot
        {
            get;
            set;
        }

        public Element ServiceOperation
        {
            get;
            set;
        }

        public IEnumerable<Element> AllOrgOperations
        {
            get
            {
                // Entries are whatever was assigned, so an unset OrgOperation yields a null entry;
                // the owner's entry always comes first.
                var own = new[] { this.OrgOperation };
                return own.Concat(this.ReportingConfigurations.Select(c => c.OrgOperation));
            }
        }

        public IEnumerable<Element> AllServiceOperations
        {
            get
            {
                var own = new[] { this.ServiceOperation };
                return own.Concat(this.ReportingConfigurations.Select(c => c.ServiceOperation));
            }
        }

        /// <summary>
        /// Each instance has its own dictionary, and children start with an empty one because the
        /// copying constructor does not share it.
        /// </summary>
        public IDictionary<string, Element> StandardElements
        {
            get { return this.standardElements; }
        }

        public string AgentRole
        {
            get;
            private set;
        }

        public string ManagerRole
        {
            get;
            private set;
        }

        public string EnterpriseInsightRole
        {
            get;
            private set;
        }

        public string RolesToRemove
        {
            get;
            private set;
        }

        /// <summary>
        /// Names are matched exactly and case-sensitively, and an unknown name changes nothing
        /// locally. InsightUrl is tested by a separate if ahead of the else-if chain, and no branch
        /// of the chain matches that name.
        /// </summary>
        public void Refresh(TenantParameter parameter)
        {
            string name = parameter.Name;

            if (name == "InsightUrl")
            {
                this.InsightUrl = parameter.Value;
            }

            if (name == "InsightEmpathyUrl")
            {
                this.EmpathyUrl = parameter.Value;
            }
            else if (name == "InsightOrgUnit")
            {
                this.insightOrgUnit = parameter.Value;
            }
            else if (name == "InsightOrgUnitsReporting" && this.insightOrgUnitReporting == null) // only top level has these
            {
                var list = new List<TenantConfiguration>();

                // An empty or null value removes all children. For "A, B" the split gives "A" and
                // " B", which are trimmed to "A" and "B".
                if (!string.IsNullOrEmpty(parameter.Value))
                {
                    foreach (var orgUnitName in parameter.Value.Split(','))
                    {
                        string trimmedName = orgUnitName.Trim();
                        // Reusing the child whose org unit matches keeps its assigned Elements and
                        // timer across refreshes. The lookup searches only the old list, so a name
                        // repeated in the value yields either the same reused child twice or two
                        // new children.
                        var c = this.reportingConfigurations.FirstOrDefault(child => child.InsightOrgUnit == trimmedName);

                        list.Add(c ?? new TenantConfiguration(this, trimmedName));
                    }
                }

                this.reportingConfigurations = list;
            }
            else if (name == "InsightOperation")
            {
                this.insightOperation = parameter.Value;
            }
            else if (name == "InsightRole")
            {
                this.AgentRole = parameter.Value;
            }
            else if (name == "InsightRoleManager")
            {
                this.ManagerRole = parameter.Value;
            }
            else if (name == "InsightRoleEnterpriseInsight")
            {
                this.EnterpriseInsightRole = parameter.Value;
            }
            else if (name == "InsightRolesRemove")
            {
                this.RolesToRemove = parameter.Value;
            }

            // Notify configurations about the refresh when it is not about reporting items
            if (name != "InsightOrgUnitsReporting")
            {
                // Only non-reporting parameters reach the children, and a child's own list is
                // empty, so forwarding stops after one level.
                foreach (var configuration in this.reportingConfigurations)
                {
                    configuration.Refresh(parameter);
                }
            }
        }

        public bool MustValidateHierarchy()
        {
            // TotalHours is fractional, so this turns true again once a full 60 minutes have
            // passed since MarkValidated.
            return (DateTime.UtcNow - this.lastRefresh).TotalHours >= 1;
        }

        public void MarkValidated()
        {
            this.lastRefresh = DateTime.UtcNow;
        }
    }
}
