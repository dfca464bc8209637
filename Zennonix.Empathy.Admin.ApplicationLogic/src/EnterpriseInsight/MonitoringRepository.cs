/*
 * Keeps a remote element hierarchy and remote user accounts in step with local tenants, groups and
 * users. Each tenant gets one cached TenantConfiguration, built by GetConfiguration from stored
 * parameters and reused afterwards. Almost every public operation first calls GetConfiguration and
 * then ValidateHierarchy, which makes sure the root, org-unit and operation elements exist before
 * any group or user work starts. Groups are tied to remote elements by the description "Empathy "
 * plus the group hash, not by name. Users are cached per tenant by CacheUsers, and the save,
 * update and delete methods patch that cache. SynchronizeUser turns a user's groups into role and
 * element rights through GetHierarchy, AggregateAccess and UpdateRights, and most remote failures
 * are caught and passed to UserInteraction as "EICommunicationError".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Ninject.Core;
using Ninject.Core.Infrastructure;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Data.Security;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.EnterpriseInsight.Services;
using Zennonix.EnterpriseInsight.Services.ConfigurationClient;
using Zennonix.EnterpriseInsight.Services.SecurityClient;
using EnterpriseInsightUserType = Zennonix.Empathy.Services.SecurityClient.EnterpriseInsightUserType;
using IConfigurationService = Zennonix.Empathy.Services.IConfigurationService;
using IInsightConfigurationService = Zennonix.EnterpriseInsight.Services.IConfigurationService;
using User = Zennonix.EnterpriseInsight.Services.SecurityClient.User;
using SoldeNex.Net.Core.Log;

namespace Zennonix.Empathy.Admin.ApplicationLogic.EnterpriseInsight
{
    /// <summary>
    /// Instance state lives in the two dictionaries and the loading counter. No member removes a
    /// configuration, so once a tenant's configuration is built it changes only through Refresh,
    /// ValidateHierarchy and the element updates written into it.
    /// </summary>
    public class MonitoringRepository : IMonitoringRepository
    {
        /// <summary>
        /// Keyed by tenant Id. GetConfiguration fills it lazily, one entry per tenant.
        /// </summary>
        private readonly Dictionary<int, TenantConfiguration> configurations = new Dictionary<int, TenantConfiguration>();
        /// <summary>
        /// Per-tenant user lists keyed by tenant Id. CacheUsers replaces a tenant's whole list,
        /// while SaveUser, UpdateUser and DeleteUser edit entries in place. The dictionary is also
        /// the lock object that guards usersLoadingCount.
        /// </summary>
        private readonly Dictionary<int, List<User>> tenantUsers = new Dictionary<int, List<User>>();

        #region Constants

        /// <summary>
        /// Maps tenant parameter names to standard group keys. Every key starts with "Insight", so
        /// Refresh's prefix check lets these parameters through. The value, for example "Portal",
        /// becomes the groupName that UpdateStandardGroup puts into the hash and the key stored in
        /// StandardElements.
        /// </summary>
        private static readonly IDictionary<string, string> standardGroups = new Dictionary<string, string>
                                                                                 {
                                                                                     {"InsightPortal", "Portal"},
                                                                                     {"InsightPinConnect", "PinConnect"},
                                                                                     {"InsightLinkConnect", "LinkConnect"},
                                                                                     {"InsightLivePerson", "LivePerson"}
                                                                                 };

        #endregion

        /// <summary>
        /// Read by UserExists without taking the lock, so it is volatile. It is true while
        /// usersLoadingCount is above zero.
        /// </summary>
        private volatile bool usersLoading;
        /// <summary>
        /// Changed only under the tenantUsers lock. Overlapping CacheUsers calls, even for
        /// different tenants, keep usersLoading raised until the last of them finishes.
        /// </summary>
        private int usersLoadingCount;

        /// <summary>
        /// These properties are filled by Ninject property injection and must be set before any
        /// member is called.
        /// </summary>
        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        [Inject]
        public IConfigurationServiceFactory ServiceFactory { get; set; }

        [Inject]
        public ISecurityServiceFactory SecurityFactory { get; set; }

        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        [Inject]
        public IUserRepository UserRepository { get; set; }

        [Inject]
        public IExceptionHandler ExceptionHandler { get; set; }

        [Inject]
        public IUserInteraction UserInteraction { get; set; }

        /// <summary>
        /// Used only by UpdateEmpathyUrl, which resolves an IGroupRepository from it and releases
        /// it again.
        /// </summary>
        [Inject]
        public IKernel Kernel { get; set; }

        /// <summary>
        /// Used only by UpdateEmpathyUrl, which logs its failures here instead of rethrowing them.
        /// </summary>
        [Inject]
        public StringLog ClientLog { get; set; }

        #region IMonitoringRepository Members

        /// <summary>
        /// Makes sure the tenant's configuration exists and its base hierarchy is validated. The
        /// result is discarded, and ValidateHierarchy reports its own communication errors.
        /// </summary>
        public void UpdateTenant(ITenant tenant)
        {
            TenantConfiguration tenantConfiguration = GetConfiguration(tenant);

            ValidateHierarchy(tenantConfiguration);
        }

        /// <summary>
        /// Routes a group change by type. Deleted groups go to DeleteGroup before any configuration
        /// is loaded. Groups that are neither Service nor Organization only trigger validation.
        /// </summary>
        public void UpdateGroup(ITenant tenant, IGroup group)
        {
            if (group.GroupType == GroupType.Deleted)
            {
                DeleteGroup(tenant, group);
                return;
            }

            TenantConfiguration tenantConfiguration = GetConfiguration(tenant);

            if (ValidateHierarchy(tenantConfiguration))
            {
                if (group.GroupType == GroupType.Service)
                {
                    UpdateServiceGroup(tenantConfiguration, null, group);
                }
                else if (group.GroupType == GroupType.Organization)
                {
                    UpdateOrgGroup(tenantConfiguration, group);
                }
            }
        }

        /// <summary>
        /// Ensures that, for the primary configuration and every reporting configuration in
        /// AllConfigurations, a group element exists in the layout ServiceOperation, then an area
        /// named insightGroupName, then an element described as "Empathy &lt;hash&gt;" with
        /// ServiceData attached. An existing element is renamed or moved to another area as needed.
        /// When standardGroupKey is not null, the element is recorded in StandardElements, which
        /// GetHierarchy later marks as always accessible.
        /// </summary>
        private void UpdateServiceGroup(TenantConfiguration tenantConfiguration, string standardGroupKey, IGroup group)
        {
            // This description is the match key. Elements are found again by this exact string, so
            // renaming the group or its area keeps the link.
            string description = "Empathy " + group.Hash;
            string insightGroupName = group.InsightServiceGroup;
            // With no InsightServiceGroup, the group's own name is used as the area name. For
            // example, group "Sales" goes under an area called "Sales".
            if (string.IsNullOrEmpty(insightGroupName))
            {
                insightGroupName = group.Name;
            }

            // An exception anywhere in the lambda stops the remaining configurations and is shown
            // to the user. Elements already saved for earlier configurations stay saved.
            ExceptionHandler.TrySync(() =>
            {
                // One loader serves every configuration and is disposed once all of them are done.
                using (var hierarchyLoader = new HierarchyLoader(tenantConfiguration, ServiceFactory))
                {
                    foreach (TenantConfiguration configuration in tenantConfiguration.AllConfigurations)
                    {
                        bool hierarchyExists = false;
                        // Copied into an array because it is searched again by name for area
                        // lookups, after the loop over it.
                        Element[] hierarchyList = hierarchyLoader.GetElements(configuration.ServiceOperation.Id).ToArray();
                        // A value without a trailing slash gains one. This lets the
                        // case-insensitive comparison with stored descriptions treat both
                        // spellings as equal, so no needless save happens.
                        string empathyUrl = string.IsNullOrEmpty(tenantConfiguration.EmpathyUrl) ? TenantRepository.GetTenantBasedServerAddress() : tenantConfiguration.EmpathyUrl;

                        if (!empathyUrl.EndsWith("/"))
                        {
                            empathyUrl += "/";
                        }

                        // Stops at the first area that holds an element with this description.
                        // Other areas are not checked.
                        foreach (Element serviceArea in hierarchyList)
                        {
                            IEnumerable<Element> groupElements = hierarchyLoader.GetElements(serviceArea.Id);
                            Element existingElement = groupElements.FirstOrDefault(e => e.Description == description);

                            if (existingElement != null)
                            {
                                bool changed = false;

                                // The area has a different name, so the group moved to another
                                // service group. The element is re-parented under the area with
                                // the new name, and that area is created under ServiceOperation if
                                // it is missing.
                                if (serviceArea.Name != insightGroupName)
                                {
                                    // Searches the array loaded at the start of this
                                    // configuration. An area created in this pass is not added to
                                    // it.
                                    Element area = hierarchyList.FirstOrDefault(e => e.Name == insightGroupName);

                                    if (area == null)
                                    {
                                        area = new Element {Name = insightGroupName, ParentId = configuration.ServiceOperation.Id};
                                        // area.Id is read right after this save, so the save must
                                        // leave the new element with its Id.
                                        hierarchyLoader.SaveElement(area);
                                    }

                                    existingElement.ParentId = area.Id;
                                    changed = true;
                                }

                                if (existingElement.Name != group.Name)
                                {
                                    existingElement.Name = group.Name;
                                    changed = true;
                                }

                                if (changed)
                                {
                                    hierarchyLoader.SaveElement(existingElement);
                                }

                                // Records the found element under the standard key even when
                                // nothing about it changed.
                                if (standardGroupKey != null)
                                {
                                    configuration.StandardElements[standardGroupKey] = existingElement;
                                }

                                // Only the URL in existing ServiceData is refreshed. If there is
                                // no attached data, none is created here.
                                ServiceData serviceData = hierarchyLoader.GetServiceData(existingElement.Id);
                                if (serviceData != null && string.Compare(serviceData.Description, empathyUrl, StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    serviceData.Description = empathyUrl;
                                    hierarchyLoader.SaveAttachedData(serviceData);
                                }

                                hierarchyExists = true;
                                break;
                            }
                        }

                        // No area held the group, so create the area if needed, then the element,
                        // then its ServiceData.
                        if (!hierarchyExists)
                        {
                            Element area = hierarchyList.FirstOrDefault(e => e.Name == insightGroupName);

                            if (area == null)
                            {
                                area = new Element {Name = insightGroupName, ParentId = configuration.ServiceOperation.Id};
                                hierarchyLoader.SaveElement(area);
                            }

                            var hierarchyElement = new Element {Name = group.Name, Description = description, ParentId = area.Id};
                            // hierarchyElement.Id is used for the attached data right after this,
                            // so the save must have assigned it.
                            hierarchyLoader.SaveElement(hierarchyElement);

                            var serviceData = new ServiceData
                                                  {
                                                      ElementId = hierarchyElement.Id,
                                                      Name = group.Name,
                                                      Description = empathyUrl,
                                                      AgentGroup1Name = group.Hash
                                                  };

                            // Reporting configurations store the hash with a "Q:" prefix. The
                            // primary configuration stores the bare hash.
                            if (configuration.IsReporting)
                                serviceData.AgentGroup1Name = "Q:" + serviceData.AgentGroup1Name;

                            hierarchyLoader.SaveAttachedData(serviceData);

                            if (standardGroupKey != null)
                            {
                                configuration.StandardElements[standardGroupKey] = hierarchyElement;
                            }
                        }
                    }
                }
            }).Catch(ex => UserInteraction.Deliver("EICommunicationError", $"{tenantConfiguration.InsightUrl}\r\n{ex.Message}"));
        }

        /// <summary>
        /// Ensures an agent element described as "Empathy &lt;hash&gt;" exists in the layout
        /// OrgOperation, then location, then department, with TeamData attached, for each
        /// configuration in AllConfigurations. One scan over all locations and departments
        /// remembers three things: the location named InsightLocation, the department named
        /// InsightDepartment under that location, and the first element carrying the description
        /// anywhere in the tree. The element is then created, moved, renamed or removed to match.
        /// </summary>
        private void UpdateOrgGroup(TenantConfiguration tenantConfiguration, IGroup group)
        {
            string description = "Empathy " + group.Hash;
            ExceptionHandler.TrySync(() =>
            {
                using (var hierarchyLoader = new HierarchyLoader(tenantConfiguration, ServiceFactory))
                {
                    foreach (TenantConfiguration configuration in tenantConfiguration.AllConfigurations)
                    {
                        Element location = null;
                        Element department = null;
                        Element foundAgent = null;

                        IEnumerable<Element> hierarchyList = hierarchyLoader.GetElements(configuration.OrgOperation.Id);

                        bool elementFound = false;

                        foreach (Element node in hierarchyList)
                        {
                            // If several locations share the name, the last one met wins, because
                            // later matches overwrite this variable.
                            if (node.Name == group.InsightLocation)
                            {
                                // Save location for later user
                                location = node;
                            }

                            IEnumerable<Element> locationChildren = hierarchyLoader.GetElements(node.Id);

                            foreach (Element departmentNode in locationChildren)
                            {
                                // A department is taken only while scanning the children of the
                                // currently chosen location. For example, with location "North"
                                // and department "Desk", a "Desk" department under "South" is
                                // ignored.
                                if (location != null && node == location && departmentNode.Name == group.InsightDepartment)
                                {
                                    // Save department for later use
                                    department = departmentNode;
                                }

                                //Now we have to scan for the agent level
                                if (!elementFound)
                                {
                                    // The description search runs across every department of every
                                    // location. This lets a group be found even when its location
                                    // or department has changed since it was created.
                                    IEnumerable<Element> children = hierarchyLoader.GetElements(departmentNode.Id);

                                    Element agent = children.FirstOrDefault(e => e.Description == description);

                                    if (agent != null)
                                    {
                                        foundAgent = agent;
                                        elementFound = true;
                                    }
                                }
                            }
                        }

                        // An empty InsightLocation leaves location null, which also blocks
                        // department creation below.
                        if (location == null && !string.IsNullOrEmpty(group.InsightLocation))
                        {
                            // Location not found we create it now
                            location = new Element {Name = group.InsightLocation, ParentId = configuration.OrgOperation.Id};
                            hierarchyLoader.SaveElement(location);
                        }

                        if (department == null && !string.IsNullOrEmpty(group.InsightDepartment) && location != null)
                        {
                            // Department not found we create it now
                            department = new Element {Name = group.InsightDepartment, ParentId = location.Id};
                            hierarchyLoader.SaveElement(department);
                        }

                        string empathyUrl = string.IsNullOrEmpty(tenantConfiguration.EmpathyUrl) ? TenantRepository.GetTenantBasedServerAddress() : tenantConfiguration.EmpathyUrl;
                        if (!empathyUrl.EndsWith("/"))
                        {
                            empathyUrl += "/";
                        }

                        if (elementFound)
                        {
                            // The group no longer names both a location and a department, so its
                            // existing element is deleted instead of moved.
                            if (location == null || department == null)
                            {
                                hierarchyLoader.DeleteElement(foundAgent);
                            }
                            else if (department.Id != foundAgent.ParentId || foundAgent.Name != group.Name)
                            {
                                foundAgent.ParentId = department.Id;
                                foundAgent.Name = group.Name;
                                hierarchyLoader.SaveElement(foundAgent);
                            }

                            TeamData teamData = hierarchyLoader.GetTeamData(foundAgent.Id);
                            if (teamData != null && string.Compare(teamData.Description, empathyUrl, StringComparison.OrdinalIgnoreCase) != 0)
                            {
                                teamData.Description = empathyUrl;
                                hierarchyLoader.SaveAttachedData(teamData);
                            }
                        }
                        else
                        {
                            // A group with no element and no complete location/department pair
                            // gets nothing created.
                            if (location != null && department != null)
                            {
                                var hierarchyElement = new Element {Name = group.Name, Description = description, ParentId = department.Id};
                                hierarchyLoader.SaveElement(hierarchyElement);

                                var teamData = new TeamData
                                                   {
                                                       ElementId = hierarchyElement.Id,
                                                       Name = group.Name,
                                                       Description = empathyUrl,
                                                       AgentGroupName = group.Hash
                                                   };

                                // Same rule as on the service side: reporting configurations
                                // prefix the hash with "Q:".
                                if (configuration.IsReporting)
                                    teamData.AgentGroupName = "Q:" + teamData.AgentGroupName;

                                hierarchyLoader.SaveAttachedData(teamData);
                            }
                        }
                    }
                }
            }).Catch(ex => UserInteraction.Deliver("EICommunicationError", $"{tenantConfiguration.InsightUrl}\r\n{ex.Message}"));
        }

        /// <summary>
        /// Runs only after validation succeeds. For each configuration it first searches every
        /// element in AllServiceOperations (area, then element) for the description. Only if
        /// nothing is found there does it search AllOrgOperations (location, then department, then
        /// element). The first match is deleted, and parents left empty are deleted too: the area
        /// on the service side, and the department and then the location on the org side. Each
        /// configuration loses at most one matching element per call.
        /// </summary>
        public void DeleteGroup(ITenant tenant, IGroup group)
        {
            TenantConfiguration tenantConfiguration = GetConfiguration(tenant);

            if (ValidateHierarchy(tenantConfiguration))
            {
                var description = "Empathy " + group.Hash;
                ExceptionHandler.TrySync(() =>
                {
                    using (var hierarchyLoader = new HierarchyLoader(tenantConfiguration, ServiceFactory))
                    {
                        foreach (TenantConfiguration configuration in tenantConfiguration.AllConfigurations)
                        {
                            bool found = false;

                            foreach (Element service in configuration.AllServiceOperations)
                            {
                                IEnumerable<Element> departments = hierarchyLoader.GetElements(service.Id);

                                foreach (Element department in departments)
                                {
                                    IEnumerable<Element> hierarchyList = hierarchyLoader.GetElements(department.Id);

                                    Element element = hierarchyList.FirstOrDefault(e => e.Description == description);

                                    if (element != null)
                                    {
                                        hierarchyLoader.DeleteElement(element);

                                        // Remove the department if it is not used anymore
                                        if (!hierarchyLoader.GetElements(department.Id).Any())
                                        {
                                            hierarchyLoader.DeleteElement(department);
                                        }

                                        found = true;
                                        break;
                                    }
                                }

                                // Leaves the service loop once the element is gone, so the org
                                // side is skipped for this configuration.
                                if (found)
                                {
                                    // Group found no need to search for it under other services or organization group
                                    break;
                                }
                            }

                            // If group not is already found search under organization hierarchy
                            if (!found)
                            {
                                foreach (Element organization in configuration.AllOrgOperations)
                                {
                                    IEnumerable<Element> locations = hierarchyLoader.GetElements(organization.Id);

                                    foreach (Element location in locations)
                                    {
                                        IEnumerable<Element> departments = hierarchyLoader.GetElements(location.Id);

                                        foreach (Element department in departments)
                                        {
                                            IEnumerable<Element> hierarchyList = hierarchyLoader.GetElements(department.Id);

                                            Element foundAgent = hierarchyList.FirstOrDefault(e => e.Description == description);

                                            if (foundAgent != null)
                                            {
                                                hierarchyLoader.DeleteElement(foundAgent);

                                                // Check that there is no more children left under this department
                                                if (!hierarchyLoader.GetElements(department.Id).Any())
                                                {
                                                    hierarchyLoader.DeleteElement(department);

                                                    // Check that there is no more children left under this location
                                                    if (!hierarchyLoader.GetElements(location.Id).Any())
                                                    {
                                                        hierarchyLoader.DeleteElement(location);
                                                    }
                                                }

                                                found = true;
                                                break;
                                            }
                                        }

                                        if (found)
                                        {
                                            break;
                                        }
                                    }

                                    if (found)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }).Catch(ex => UserInteraction.Deliver("EICommunicationError", $"{tenantConfiguration.InsightUrl}\r\n{ex.Message}"));
            }
        }

        /// <summary>
        /// Applies one changed tenant parameter. Only names starting with "Insight" are handled,
        /// and the prefix check is case-sensitive. If the configuration is not cached yet, it is
        /// first built from all stored parameters, and this parameter is then applied on top.
        /// </summary>
        public void Refresh(TenantParameter parameter)
        {
            if (parameter.Name.StartsWith("Insight"))
            {
                int tenantId = parameter.TenantId;
                TenantConfiguration configuration = GetConfiguration(TenantRepository.Get(tenantId));

                configuration.Refresh(parameter);

                // A URL change is pushed to every group element of the tenant.
                if (parameter.Name == "InsightUrl" || parameter.Name == "InsightEmpathyUrl")
                {
                    // Instead of re-implementing the ValidateHierarchy here
                    // Pass the configuration object to a procedure that will update
                    // every associated groups of the tenant with the latest configuration
                    UpdateEmpathyUrl(configuration);
                }

                string standardGroupKey;

                // For a standard group parameter, its value becomes the hierarchy service name.
                // For example, "InsightPortal" set to "Support/Portal" updates the "Portal"
                // standard group.
                if (standardGroups.TryGetValue(parameter.Name, out standardGroupKey))
                {
                    // The tenant is fetched again here, and a null tenant skips the standard group
                    // update.
                    ITenant tenant = TenantRepository.Get(tenantId);
                    if (tenant != null)
                    {
                        if (ValidateHierarchy(configuration))
                        {
                            UpdateStandardGroup(tenant, configuration, standardGroupKey, parameter.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cached configuration for the tenant, or null for a null tenant. On first use
        /// it builds one from the stored parameters. Parameters are sorted by name, ignoring case,
        /// so they are applied in a fixed order. Standard group parameters are held back and
        /// applied last, so the other Insight settings are already in place when they are read.
        /// Building a configuration only calls configuration.Refresh and does not touch the remote
        /// hierarchy.
        /// </summary>
        public TenantConfiguration GetConfiguration(ITenant tenant)
        {
            if (tenant == null)
            {
                return null;
            }

            TenantConfiguration configuration;

            if (!configurations.TryGetValue(tenant.Id, out configuration))
            {
                var standardGroupsParameters = new List<TenantParameter>();

                // The entry is added before the parameters are applied. Later calls return this
                // same instance without reloading.
                configurations[tenant.Id] = configuration = new TenantConfiguration(tenant);
                List<TenantParameter> parameters = ConfigurationService.GetTenantParameters(tenant.Id).ToList();
                parameters.Sort((a, b) => StringComparer.OrdinalIgnoreCase.Compare(a.Name, b.Name));

                foreach (TenantParameter parameter in parameters)
                {
                    if (standardGroups.ContainsKey(parameter.Name))
                    {
                        standardGroupsParameters.Add(parameter);
                    }
                    else if (parameter.Name.StartsWith("Insight"))
                    {
                        configuration.Refresh(parameter);
                    }
                }

                foreach (TenantParameter parameter in standardGroupsParameters)
                {
                    configuration.Refresh(parameter);
                }
            }

            return configuration;
        }

        /// <summary>
        /// Returns a text dump with two sections per configuration, "&lt;OrgUnit&gt; Service" and
        /// "&lt;OrgUnit&gt; Organization". HierarchyCleanup.PrintElements prints each tree starting
        /// at depth 1. On failure, the text gathered so far is returned, and the full exception
        /// text, not just its message, is delivered to the user.
        /// </summary>
        public string ViewHierarchy(TenantConfiguration tenantConfiguration)
        {
            var sb = new StringBuilder();
            ExceptionHandler.TrySync(() =>
            {
                using (var hierarchyLoader = new HierarchyLoader(tenantConfiguration, ServiceFactory))
                {
                    foreach (TenantConfiguration configuration in tenantConfiguration.AllConfigurations)
                    {
                        var serviceList = hierarchyLoader.GetElements(configuration.ServiceOperation.Id).ToList();
                        var organizationList = hierarchyLoader.GetElements(configuration.OrgOperation.Id).ToList();

                        sb.AppendLine(configuration.InsightOrgUnit + " Service");

                        HierarchyCleanup.PrintElements(serviceList, hierarchyLoader, sb, 1);

                        sb.AppendLine();
                        sb.AppendLine(configuration.InsightOrgUnit + " Organization");

                        HierarchyCleanup.PrintElements(organizationList, hierarchyLoader, sb, 1);

                        sb.AppendLine();
                    }
                }
            }).Catch(ex => UserInteraction.Deliver("EICommunicationError", $"{tenantConfiguration.InsightUrl}\r\n{ex}"));

            return sb.ToString();
        }

        /// <summary>
        /// Runs HierarchyCleanup.CleanupElements on the service and organization trees of every
        /// configuration, then re-reads both trees and prints them in the same format as
        /// ViewHierarchy. The simulation flag is handed to the loader as OfflineMode before any
        /// element is read.
        /// </summary>
        public string CleanupHierarchy(TenantConfiguration tenantConfiguration, bool simulation)
        {
            var sb = new StringBuilder();
            ExceptionHandler.TrySync(() =>
            {
                var deleted = 0;

                using (var hierarchyLoader = new HierarchyLoader(tenantConfiguration, ServiceFactory))
                {
                    hierarchyLoader.OfflineMode = simulation;

                    foreach (TenantConfiguration configuration in tenantConfiguration.AllConfigurations)
                    {
                        var serviceList = hierarchyLoader.GetElements(configuration.ServiceOperation.Id).ToList();
                        var organizationList = hierarchyLoader.GetElements(configuration.OrgOperation.Id).ToList();

                        // Both cleanups add to one counter shared across all configurations, so
                        // the final line reports the grand total.
                        HierarchyCleanup.CleanupElements(serviceList, hierarchyLoader, ref deleted);
                        HierarchyCleanup.CleanupElements(organizationList, hierarchyLoader, ref deleted);

                        // Re-read after cleanup so the printout shows the trees as the loader
                        // reports them after the cleanup step.
                        serviceList = hierarchyLoader.GetElements(configuration.ServiceOperation.Id).ToList();
                        organizationList = hierarchyLoader.GetElements(configuration.OrgOperation.Id).ToList();

                        sb.AppendLine(configuration.InsightOrgUnit + " Service");

                        HierarchyCleanup.PrintElements(serviceList, hierarchyLoader, sb, 1);

                        sb.AppendLine();
                        sb.AppendLine(configuration.InsightOrgUnit + " Organization");

                        HierarchyCleanup.PrintElements(organizationList, hierarchyLoader, sb, 1);

                        sb.AppendLine();
                    }
                }

                // The total line is written only when the whole run completes. After an exception,
                // only the partial tree text is returned.
                sb.AppendLine();
                sb.AppendFormat("{0} Hierarchy Elements were deleted", deleted);
                sb.AppendLine();
            }).Catch(ex => UserInteraction.Deliver("EICommunicationError", $"{tenantConfiguration.InsightUrl}\r\n{ex}"));

            return sb.ToString();
        }

        #endregion

        /// <summary>
        /// Returns true at once, with no remote call, when the configuration says no validation is
        /// needed. Otherwise it needs a non-empty InsightUrl and returns false if the URL is empty
        /// or any remote step throws. It looks for "ServiceRoot" and "OrgRoot" among the elements
        /// with ParentId 0 and takes the first child of each. Under each it ensures the chain org
        /// unit, then operation. MarkValidated runs only after every step succeeds, so a failed
        /// attempt is retried on the next call.
        /// </summary>
        public bool ValidateHierarchy(TenantConfiguration configuration)
        {
            if (!configuration.MustValidateHierarchy())
            {
                return true;
            }

            var result = false;

            if (!string.IsNullOrEmpty(configuration.InsightUrl))
            {
                ExceptionHandler.TrySync(() =>
                {
                    IInsightConfigurationService service = ServiceFactory.Create(configuration.InsightUrl);
                    Element[] rootElements = service.GetElements(new ElementQuery {ParentId = 0}).ToArray();
                    // First throws when no root with this name exists. The catch below turns that
                    // into a false result.
                    Element serviceRoot = rootElements.First(e => e.Name == "ServiceRoot");
                    // The first child of the named root container becomes the base for the service
                    // side.
                    configuration.ServiceRoot = service.GetElements(new ElementQuery {ParentId = serviceRoot.Id}).First();

                    // Create the Department and Operation if required
                    Element department = GetOrCreateElement(service, configuration.ServiceRoot, configuration.InsightOrgUnit);
                    configuration.ServiceOperation = GetOrCreateElement(service, department, configuration.InsightOperation);

                    Element organizationRoot = rootElements.First(e => e.Name == "OrgRoot");
                    configuration.OrgRoot = service.GetElements(new ElementQuery {ParentId = organizationRoot.Id}).First();

                    // Create the Location and Operation if required
                    Element location = GetOrCreateElement(service, configuration.OrgRoot, configuration.InsightOrgUnit);
                    configuration.OrgOperation = GetOrCreateElement(service, location, configuration.InsightOperation);

                    // Create the hierarchy for all the reporting entities (excepted for organization hierarchy which is not supported by Enterprise Insight)
                    foreach (TenantConfiguration reportConfiguration in configuration.ReportingConfigurations)
                    {
                        // Reporting configurations get their own org unit under the primary roots
                        // but reuse the primary InsightOperation name. For example, primary unit
                        // "A" with operation "Ops" and reporting unit "B" gives the chains A then
                        // Ops, and B then Ops.
                        department = GetOrCreateElement(service, configuration.ServiceRoot, reportConfiguration.InsightOrgUnit);
                        reportConfiguration.ServiceOperation = GetOrCreateElement(service, department, configuration.InsightOperation);
                        location = GetOrCreateElement(service, configuration.OrgRoot, reportConfiguration.InsightOrgUnit);
                        reportConfiguration.OrgOperation = GetOrCreateElement(service, location, configuration.InsightOperation);
                    }

                    configuration.MarkValidated();
                    result = true;
                }).Catch(ex => UserInteraction.Deliver("EICommunicationError", $"{configuration.InsightUrl}\r\n{ex}"));
            }

            return result;
        }

        /// <summary>
        /// Returns the first child of root whose name matches orgUnitName exactly, using an
        /// ordinal, case-sensitive comparison. If none matches, it creates and saves that child. It
        /// talks to the service directly rather than through a HierarchyLoader.
        /// </summary>
        private static Element GetOrCreateElement(IInsightConfigurationService service, Element root, string orgUnitName)
        {
            IEnumerable<Element> elements = service.GetElements(new ElementQuery {ParentId = root.Id});

            Element element = elements.FirstOrDefault(o => o.Name == orgUnitName);

            if (element == null)
            {
                element = new Element {Name = orgUnitName, ParentId = root.Id};
                service.SaveElement(element);
            }

            return element;
        }

        /// <summary>
        /// Loads all users of the tenant's remote security service in pages of 100 and replaces the
        /// tenant's cached list. The list is stored even when loading failed part way, so a failed
        /// call can leave a partial or empty list. The counter rises before any work and falls in
        /// finally, so UserExists stops waiting even if this method throws.
        /// </summary>
        public void CacheUsers(ITenant tenant)
        {
            lock (tenantUsers)
            {
                usersLoadingCount++;
                usersLoading = true;
            }

            try
            {
                var users = new List<User>();

                TenantConfiguration configuration = GetConfiguration(tenant);

                ExceptionHandler.TrySync(() =>
                {
                    int pageNumber = 0;
                    bool hasNext;

                    // One service instance serves all the pages.
                    ISecurityService securityService = SecurityFactory.Create(configuration.InsightUrl);

                    do
                    {
                        var query = new UserQuery
                                        {
                                            PageNumber = pageNumber,
                                            PageNumberSpecified = true,
                                            PageSize = 100,
                                            PageSizeSpecified = true,
                                            NameContains = "",
                                            EncryptPasswords = true,
                                            EncryptPasswordsSpecified = true
                                        };

                        List<User> pageUsers = securityService.GetUsers(query).ToList();
                        users.AddRange(pageUsers);
                        pageNumber++;
                        // A short page ends the loop. With 250 users, pages 0, 1 and 2 return 100,
                        // 100 and 50, and the loop stops. With exactly 200 users, a third, empty
                        // page is requested before it stops.
                        hasNext = pageUsers.Count == 100;
                    }
                    while (hasNext);
                }).Catch(ex => UserInteraction.Deliver("EICommunicationError", $"{configuration.InsightUrl}\r\n{ex.Message}"));

                // Decryption runs outside TrySync, so an exception here reaches the caller, after
                // finally has lowered the counter.
                foreach (User user in users)
                {
                    if (!string.IsNullOrEmpty(user.PasswordEncrypted))
                    {
                        user.Password = SecureStringEI.Decrypt(user.PasswordEncrypted);
                    }
                }

                lock (tenantUsers)
                {
                    tenantUsers[tenant.Id] = users;
                }
            }
            finally
            {
                lock (tenantUsers)
                {
                    // Only the last CacheUsers call to finish clears the flag.
                    if (--usersLoadingCount == 0)
                    {
                        usersLoading = false;
                    }
                }
            }
        }

        public bool UserExists(ITenant tenant, string eiName)
        {
            // Polls every 20 ms until CacheUsers clears the flag. The flag is cleared once every
            // running CacheUsers call has ended, even one that throws.
            while (usersLoading)
            {
                Thread.Sleep(20);
            }

            // Matches names with case-sensitive equality. A tenant that has never been cached
            // yields false.
            lock (tenantUsers)
            {
                return tenantUsers.ContainsKey(tenant.Id) && tenantUsers[tenant.Id].Any(u => u.Name.Equals(eiName));
            }
        }

        /// <summary>
        /// Sends a user query with encrypted passwords always requested, then decrypts them
        /// locally. Returns an empty array when the URL is empty or the call fails. The caller's
        /// query object is changed.
        /// </summary>
        private IEnumerable<User> GetUsers(string insightUrl, UserQuery query)
        {
            IList<User> users = null;
            // The chained assignment sets both flags to true.
            query.EncryptPasswords = query.EncryptPasswordsSpecified = true;

            if (!string.IsNullOrEmpty(insightUrl))
            {
                ExceptionHandler.TrySync(() =>
                {
                    ISecurityService service = SecurityFactory.Create(insightUrl);
                    users = service.GetUsers(query).ToList();
                }).Catch(ex => UserInteraction.Deliver("EICommunicationError", $"{insightUrl}\r\n{ex.Message}"));
            }

            if (users == null)
            {
                return new User[0];
            }

            foreach (User user in users)
            {
                if (!string.IsNullOrEmpty(user.PasswordEncrypted))
                {
                    user.Password = SecureStringEI.Decrypt(user.PasswordEncrypted);
                }
            }

            return users;
        }

        /// <summary>
        /// Saves a user remotely after validation. An empty LastName is sent as a single space. A
        /// plain password is encrypted into PasswordEncrypted and then cleared, so the object
        /// stored in the cache afterwards has a null Password. The cache step indexes tenantUsers
        /// directly, so CacheUsers must already have run for this tenant. Otherwise the lookup
        /// throws after the remote save and the error is delivered to the user.
        /// </summary>
        public void SaveUser(ITenant tenant, User user)
        {
            TenantConfiguration configuration = GetConfiguration(tenant);

            if (ValidateHierarchy(configuration))
            {
                ExceptionHandler.TrySync(() =>
                                             {
                                                 ISecurityService service = SecurityFactory.Create(configuration.InsightUrl);

                                                 if (string.IsNullOrEmpty(user.LastName))
                                                 {
                                                     user.LastName = " ";
                                                 }

                                                 if (!string.IsNullOrEmpty(user.Password))
                                                 {
                                                     user.PasswordEncrypted = SecureStringEI.Encrypt(user.Password);
                                                     user.Password = null;
                                                 }

                                                 service.SaveUser(user);

                                                 lock (tenantUsers)
                                                 {
                                                     // Removes any cached entry with the same Id before
                                                     // adding, so the cache keeps one entry per user Id.
                                                     tenantUsers[tenant.Id].RemoveAll(u => u.Id == user.Id);
                                                     tenantUsers[tenant.Id].Add(user);
                                                 }
                                             }).Catch(ex => UserInteraction.Deliver("EICommunicationError", $"{configuration.InsightUrl}\r\n{ex.Message}"));
            }
        }

        /// <summary>
        /// Fetches the user whose name equals eiName, decrypts the password, and passes the user to
        /// the callback. A null result from the callback cancels the save. The returned object is
        /// saved as it is, with none of the LastName or password handling that SaveUser applies.
        /// Like SaveUser, the cache update needs a cached list for this tenant.
        /// </summary>
        public void UpdateUser(ITenant tenant, string eiName, Func<User, User> updaterCallback)
        {
            if (!string.IsNullOrEmpty(eiName))
            {
                TenantConfiguration configuration = GetConfiguration(tenant);

                if (ValidateHierarchy(configuration))
                {
                    ExceptionHandler.TrySync(() =>
                                                 {
                                                     ISecurityService service = SecurityFactory.Create(configuration.InsightUrl);
                                                     var query = new UserQuery {NameEquals = eiName, EncryptPasswords = true, EncryptPasswordsSpecified = true};
                                                     User user = service.GetUsers(query).FirstOrDefault();

                                                     if (user != null)
                                                     {
                                                         if (!string.IsNullOrEmpty(user.PasswordEncrypted))
                                                         {
                                                             user.Password = SecureStringEI.Decrypt(user.PasswordEncrypted);
                                                         }

                                                         user = updaterCallback(user);

                                                         if (user != null)
                                                         {
                                                             service.SaveUser(user);

                                                             lock (tenantUsers)
                                                             {
                                                                 tenantUsers[tenant.Id].RemoveAll(u => u.Id == user.Id);
                                                                 tenantUsers[tenant.Id].Add(user);
                                                             }
                                                         }
                                                     }
                                                 }).Catch(ex => UserInteraction.Deliver("EICommunicationError", $"{configuration.InsightUrl}\r\n{ex.Message}"));
                }
            }
        }

        /// <summary>
        /// Deletes the user whose name equals eiName remotely and then drops it from the cache by
        /// Id. An empty name or an unknown user does nothing.
        /// </summary>
        public void DeleteUser(ITenant tenant, string eiName)
        {
            if (!string.IsNullOrEmpty(eiName))
            {
                TenantConfiguration configuration = GetConfiguration(tenant);
                if (ValidateHierarchy(configuration))
                {
                    ExceptionHandler.TrySync(() =>
                                                 {
                                                     ISecurityService service = SecurityFactory.Create(configuration.InsightUrl);
                                                     var query = new UserQuery {NameEquals = eiName, EncryptPasswords = true, EncryptPasswordsSpecified = true};
                                                     User user = service.GetUsers(query).FirstOrDefault();

                                                     if (user != null)
                                                     {
                                                         service.DeleteUser(user);

                                                         lock (tenantUsers)
                                                         {
                                                             tenantUsers[tenant.Id].RemoveAll(u => u.Id == user.Id);
                                                         }
                                                     }
                                                 }).Catch(ex => UserInteraction.Deliver("EICommunicationError", $"{configuration.InsightUrl}\r\n{ex.Message}"));
                }
            }
        }

        /// <summary>
        /// Builds an in-memory tree per configuration for rights calculation. On the service side
        /// it is operation, then area, then agent element. On the org side it is operation, then
        /// location, then department, then agent element. Leaf elements are marked Accessible when
        /// they are standard elements of the service side, or when their "Empathy &lt;hash&gt;"
        /// description matches a non-deleted group in the given collection. Returns null instead of
        /// a partial list when loading fails, so the caller can tell the two apart.
        /// </summary>
        private IEnumerable<Element> GetHierarchy(TenantConfiguration tenantConfiguration, IGroupCollection groups)
        {
            var result = new List<Element>();
            var loaded = false;
            ExceptionHandler.TrySync(() =>
            {
                using (var hierarchyLoader = new HierarchyLoader(tenantConfiguration, ServiceFactory))
                {
                    foreach (TenantConfiguration configuration in tenantConfiguration.AllConfigurations)
                    {
                        Element service = configuration.ServiceOperation;
                        // The operation element is the one kept in the configuration and reused
                        // across calls. Clearing it first stops children from piling up on
                        // repeated calls.
                        service.Children.Clear();
                        result.Add(service);

                        IEnumerable<Element> departments = hierarchyLoader.GetElements(service.Id);

                        foreach (Element department in departments)
                        {
                            service.Children.Add(department);

                            IEnumerable<Element> agents = hierarchyLoader.GetElements(department.Id);

                            foreach (Element agent in agents)
                            {
                                department.Children.Add(agent);

                                // Standard elements recorded by UpdateServiceGroup are accessible
                                // to every user, whatever their groups.
                                if (configuration.StandardElements.Values.Any(e => e.Id == agent.Id))
                                {
                                    agent.Accessible = true;
                                }
                                else if (agent.Description != null && agent.Description.StartsWith("Empathy "))
                                {
                                    // Strips the 8-character prefix "Empathy ", so the description
                                    // "Empathy abc" yields the hash "abc".
                                    string hash = agent.Description.Substring(8);
                                    agent.Accessible = groups.Any(g => g.Hash == hash && g.GroupType != GroupType.Deleted);
                                }
                            }
                        }

                        Element organization = configuration.OrgOperation;
                        organization.Children.Clear();
                        result.Add(organization);

                        IEnumerable<Element> locations = hierarchyLoader.GetElements(organization.Id);

                        foreach (Element location in locations)
                        {
                            organization.Children.Add(location);

                            IEnumerable<Element> locationDepartments = hierarchyLoader.GetElements(location.Id);

                            foreach (Element subdepartment in locationDepartments)
                            {
                                location.Children.Add(subdepartment);

                                IEnumerable<Element> agents = hierarchyLoader.GetElements(subdepartment.Id);

                                foreach (Element agent in agents)
                                {
                                    subdepartment.Children.Add(agent);

                                    // The org side has no standard-element rule. Only group hashes
                                    // grant access here.
                                    if (agent.Description != null && agent.Description.StartsWith("Empathy "))
                                    {
                                        string hash = agent.Description.Substring(8);
                                        agent.Accessible = groups.Any(g => g.Hash == hash && g.GroupType != GroupType.Deleted);
                                    }
                                }
                            }
                        }
                    }
                }
                loaded = true;
            }).Catch(ex => UserInteraction.Deliver("EICommunicationError", $"{tenantConfiguration.InsightUrl}\r\n{ex.Message}"));

            return loaded ? result : null;
        }

        /// <summary>
        /// Needs a non-empty EiName. The remote user is taken from the cache when present, and
        /// otherwise fetched by exact name. The callback receives that user, or null if none was
        /// found, and can replace it. Rights are updated only when the callback returns a user.
        /// </summary>
        public void SynchronizeUser(ITenant tenant, IUser user, Func<User, User> updaterCallback)
        {
            if (!string.IsNullOrEmpty(user.EiName))
            {
                TenantConfiguration configuration = GetConfiguration(tenant);

                if (ValidateHierarchy(configuration))
                {
                    var query = new UserQuery {NameEquals = user.EiName};
                    User eiUser = (tenantUsers.ContainsKey(tenant.Id) ? tenantUsers[tenant.Id].FirstOrDefault(u => u.Name.Equals(user.EiName)) : null)
                                  ?? GetUsers(configuration.InsightUrl, query).FirstOrDefault();

                    eiUser = updaterCallback(eiUser);

                    if (eiUser != null)
                    {
                        UpdateUserRights(configuration, user, eiUser);
                    }
                }
            }
        }

        /// <summary>
        /// Remote calls here are not wrapped in TrySync, so their exceptions reach the caller.
        /// First it adjusts roles. The configured agent, manager and coach roles are each added
        /// when the user's type matches and removed otherwise, and every role in RolesToRemove is
        /// removed. Then it replaces element rights with those derived from the user's groups. The
        /// remote update is sent only if the updater reports a change.
        /// </summary>
        private void UpdateUserRights(TenantConfiguration configuration, IUser user, User eiUser)
        {
            if (!string.IsNullOrEmpty(configuration.InsightUrl))
            {
                ISecurityService securityService = SecurityFactory.Create(configuration.InsightUrl);
                UserRights rights = securityService.GetUserRights(eiUser.Id);

                if (rights != null)
                {
                    var updater = new UserRightsUpdater(rights);
                    bool isAgent = user.EiUserType == EnterpriseInsightUserType.Agent;
                    Role agentRole = FindRole(securityService, configuration.AgentRole);
                    AssignRole(agentRole, updater, isAgent);

                    bool isManager = user.EiUserType == EnterpriseInsightUserType.Manager;
                    Role managerRole = FindRole(securityService, configuration.ManagerRole);
                    AssignRole(managerRole, updater, isManager);

                    bool isCoach = user.EiUserType == EnterpriseInsightUserType.Coach;
                    Role coachRole = FindRole(securityService, configuration.EnterpriseInsightRole);
                    AssignRole(coachRole, updater, isCoach);

                    if (!string.IsNullOrEmpty(configuration.RolesToRemove))
                    {
                        // Comma-separated names are trimmed one by one, so "Admin, Viewer" gives
                        // "Admin" and "Viewer".
                        string[] roleNames = configuration.RolesToRemove.Split(',');

                        foreach (string roleName in roleNames)
                        {
                            Role roleToRemove = FindRole(securityService, roleName.Trim());
                            AssignRole(roleToRemove, updater, false);
                        }
                    }

                    IGroupCollection groups = UserRepository.Get(user.Id).Groups;

                    IEnumerable<Element> hierarchyList = GetHierarchy(configuration, groups);

                    // Existing element rights are cleared only when the hierarchy loaded. After a
                    // load failure, the old element rights stay and the loop below has nothing to
                    // process.
                    if (hierarchyList != null)
                    {
                        updater.RemoveAllElements();
                    }

                    foreach (Element element in hierarchyList ?? Enumerable.Empty<Element>())
                    {
                        // Called with isManager true for every user, so any accessible child makes
                        // its parent accessible.
                        AggregateAccess(element, true);
                        // Starts from a "not allowed" parent state, so an accessible operation
                        // root is added explicitly, and an inaccessible one emits nothing.
                        UpdateRights(element, updater, false);
                    }

                    if (updater.RequiresUpdate)
                    {
                        securityService.UpdateUserRights(eiUser.Id, updater.AddedRights, updater.RemovedRights);
                    }
                }
            }
        }

        /// <summary>
        /// Marks parents from the bottom up and returns the element's final flag. A leaf returns
        /// its own flag. A parent becomes accessible when all its children are, or, with isManager,
        /// when at least one is. For example, an area with agents [true, false] becomes accessible
        /// only when isManager is true. Nothing is ever set back to false, so an element already
        /// marked stays marked.
        /// </summary>
        private static bool AggregateAccess(Element element, bool isManager)
        {
            var count = 0;
            var accessibleCount = 0;

            foreach (Element child in element.Children)
            {
                count++;

                if (AggregateAccess(child, isManager))
                {
                    accessibleCount++;
                }
            }

            if (count > 0)
            {
                if (count == accessibleCount || (accessibleCount > 0 && isManager))
                {
                    element.Accessible = true;
                }
            }

            return element.Accessible;
        }

        /// <summary>
        /// Emits rights only where an element's accessibility differs from its parent's. For
        /// example, an accessible operation is added, an inaccessible area below it is denied, and
        /// an accessible agent inside that area is added again. An accessible child under an
        /// accessible parent emits nothing, since it is covered by the parent.
        /// </summary>
        private static void UpdateRights(Element element, UserRightsUpdater updater, bool allowMode)
        {
            if (element.Accessible != allowMode)
            {
                if (element.Accessible)
                {
                    updater.AddElement(element.Id);
                }
                else
                {
                    updater.DenyElement(element.Id);
                }
            }

            foreach (Element child in element.Children)
            {
                UpdateRights(child, updater, element.Accessible);
            }
        }

        /// <summary>
        /// A null role, meaning it is not configured or not found, is skipped.
        /// </summary>
        private static void AssignRole(Role role, UserRightsUpdater updater, bool allowAccess)
        {
            if (role != null)
            {
                if (allowAccess)
                {
                    updater.AddRole(role);
                }
                else
                {
                    updater.RemoveRole(role);
                }
            }
        }

        /// <summary>
        /// The server filters by NameContains, and an exact match ignoring case is then picked
        /// locally. For example, the name "Agent" returns a role called "agent" but not "Agent
        /// Lead". Returns null for an empty name or when there is no exact match.
        /// </summary>
        private static Role FindRole(ISecurityService service, string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                var query = new RoleQuery {NameContains = name};
                IEnumerable<Role> roles = service.GetRoles(query);

                foreach (Role role in roles)
                {
                    if (string.Equals(role.Name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return role;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// After a URL change, it re-saves every service and organization group of the tenant so
        /// their attached data carries the current URL. It then re-applies each standard group from
        /// the stored parameters. Any exception is logged to ClientLog and not rethrown.
        /// </summary>
        private void UpdateEmpathyUrl(TenantConfiguration configuration)
        {
            try
            {
                int tenantId = configuration.Tenant.Id;

                // We need to pass the Hibernate Enabled ITenant that is store by the TenantRepository
                // This is necessary since we need to refresh their associated groups once those groups
                // are updated with the EnterpriseInsight Element ParentId
                ITenant tenant = TenantRepository.Get(tenantId);
                
                
                // Nothing is updated unless validation succeeds for the configuration.
                if (ValidateHierarchy(configuration))
                {
                    IGroupRepository groupRepository = Kernel.Get<IGroupRepository>();
                    IEnumerable<IGroup> groups = groupRepository.FindByTenantId(tenantId);
                    // The repository is released right after the query that returns the groups.
                    Kernel.Release(groupRepository);

                    // We need to save the changes to the any associated groups for the particular tenant
                    // The monitoring group will be updated with the particular EnterpriseInsight Element Id
                    foreach (IGroup group in groups)
                    {
                        if (group.GroupType == GroupType.Service)
                        {
                            UpdateServiceGroup(configuration, null, group);
                        }
                        else if (group.GroupType == GroupType.Organization)
                        {
                            UpdateOrgGroup(configuration, group);
                        }
                    }

                    TenantParameter[] parameters = ConfigurationService.GetTenantParameters(tenantId).ToArray();

                    // pair.Key is the parameter name and pair.Value the standard group key, for
                    // example "InsightPortal" and "Portal".
                    foreach (var pair in standardGroups)
                    {
                        string parameterName = pair.Key;

                        try
                        {
                            // A missing parameter makes First throw, and the empty catch below
                            // skips that entry. A parameter with an empty value is skipped too, so
                            // this path never deletes a standard group, unlike Refresh.
                            TenantParameter parameter = parameters.First(p => p.Name == parameterName);

                            if (!string.IsNullOrEmpty(parameter.Value))
                            {
                                UpdateStandardGroup(tenant, configuration, pair.Value, parameter.Value);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ClientLog.Error("Failed to update EmpathyUrl for Elements:\r\n{0}", ex);

            }
        }

        /// <summary>
        /// Builds the standard group's hash as "&lt;TenantHash&gt;_&lt;groupName&gt;", for example
        /// "t1_Portal". An empty service name deletes the element with that hash, using a Group
        /// that carries only the hash. Otherwise it creates or updates the element through
        /// UpdateServiceGroup, passing groupName as the key so the element is recorded in
        /// StandardElements.
        /// </summary>
        private void UpdateStandardGroup(ITenant tenant, TenantConfiguration configuration, string groupName, string hierarchyServiceName)
        {
            var hash = string.Format(CultureInfo.InvariantCulture, "{0}_{1}", configuration.TenantHash, groupName);

            if (string.IsNullOrEmpty(hierarchyServiceName))
            {
                var group = new Group {Hash = hash};
                DeleteGroup(tenant, new EmpathyGroup(null, group));
            }
            else
            {
                var insightGroupName = "Inbound";
                // Splits only at the first slash. "Support/Portal Queue" gives the area "Support"
                // and the name "Portal Queue", and "A/B/C" gives "A" and "B/C". With no slash, or
                // a slash at index 0, the area stays "Inbound" and the whole string, for example
                // "/X", is the name.
                int index = hierarchyServiceName.IndexOf('/');

                if (index > 0)
                {
                    insightGroupName = hierarchyServiceName.Substring(0, index);
                    hierarchyServiceName = hierarchyServiceName.Substring(index + 1);
                }

                var group = new Group
                                {
                                    Name = hierarchyServiceName,
                                    InsightServiceGroup = insightGroupName,
                                    Hash = hash
                                };
                
                UpdateServiceGroup(configuration, groupName, new EmpathyGroup(null, group));
            }
        }
    }
}
