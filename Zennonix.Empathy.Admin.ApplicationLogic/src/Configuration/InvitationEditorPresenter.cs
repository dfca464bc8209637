/*
 * Lets an admin screen list, filter, sort, create, save and delete invitations for the selected
 * tenant, and email them. Initialize loads the tenant parameters and builds user and group caches.
 * It then subscribes to repository change events so the caches are rebuilt, and OnViewDisconnected
 * removes those subscriptions. LoadInvitations fetches and orders invitations through
 * OrderInvitations, filters them against the agentTargets and groupTargets display-name lookups,
 * and turns stored UTC times into local time. SaveInvitation does the reverse before saving. A
 * tenant change clears the current invitation and rebuilds every tenant-scoped cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.ApplicationLogic.Tools;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Data.Security;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.EmailClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public class InvitationEditorPresenter : PresenterBase<IInvitationEditorView>, IInvitationEditorPresenter
    {
        /// <summary>
        /// Stays null until LoadInvitations runs, so CreateInvitation and SaveInvitation with
        /// addToList need a load first.
        /// </summary>
        private List<Invitation> invitations;
        /// <summary>
        /// Read by SendInvitationEmail and DeleteEmailAfterSend, and refreshed on Initialize and on
        /// tenant change.
        /// </summary>
        private IEnumerable<TenantParameter> tenantParameters;

        #region dependencies

        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        /// <summary>
        /// DeleteInvitation acts on this value, and OnTenantChanged sets it to null.
        /// </summary>
        public Invitation CurrentInvitation { get; set; }

        [Inject]
        public IUserRepository UserRepository { get; set; }

        [Inject]
        public IGroupRepository GroupRepository { get; set; }

        public string BackendAddress
        {
            get { return TenantRepository.GetTenantBasedServerAddress(); }
        }

        [Inject]
        public ISystemService SystemService { get; set; }

        [Inject]
        public IEmailService EmailService { get; set; }

        #endregion

        #region properties

        public IEnumerable<Invitation> Invitations
        {
            get { return invitations; }
        }

        /// <summary>
        /// Cached users of the selected tenant, replaced whenever UserRepositoryOnUsersChanged
        /// runs; AllUsers and AgentExists read it.
        /// </summary>
        IList<IUser> tenantUsers = new IUser[] {};
        IList<IGroup> tenantGroups = new IGroup[] {};

        /// <summary>
        /// Unlike AllUsers, this asks the repository again on every read instead of using the
        /// tenantGroups cache.
        /// </summary>
        public IEnumerable<IGroup> AllGroups
        {
            get
            {
                return GroupRepository.FindByTenantId(TenantRepository.SelectedTenantId);
            }
        }


        public IEnumerable<IUser> AllUsers
        {
            get { return tenantUsers; }
        }

        #endregion

        /// <summary>
        /// Indexes the cases in OrderInvitations: 0 start, 1 end, 2 description, 3 target name; any
        /// other value leaves the order as the service returned it.
        /// </summary>
        public int CurrentSortColum { get; set; }
        public bool IsASC { get; set; }

        /// <summary>
        /// Ninject calls this after injecting the properties, so the repositories and services are
        /// set here. The defaults give column 0 descending, which puts the latest start first.
        /// </summary>
        [Inject]
        public void Initialize()
        {
            CurrentSortColum = 0;
            IsASC = false;

            tenantParameters = ConfigurationService.GetTenantParameters(TenantRepository.SelectedTenantId);

            // Each handler fills its list and builds its lookup from it, here and whenever the
            // list changes. ToDictionary throws if two users or two groups share a Hash.
            UserRepositoryOnUsersChanged(null, null);
            GroupRepositoryOnGroupsChanged(null, null);
            UserRepository.UsersChanged += UserRepositoryOnUsersChanged;
            GroupRepository.GroupsChanged += GroupRepositoryOnGroupsChanged;
        }

        /// <summary>
        /// Removes the two handlers added in Initialize so the repositories stop calling into this
        /// presenter after the view is gone.
        /// </summary>
        protected override void OnViewDisconnected(IInvitationEditorView view)
        {
            base.OnViewDisconnected(view);
            UserRepository.UsersChanged -= UserRepositoryOnUsersChanged;
            GroupRepository.GroupsChanged -= GroupRepositoryOnGroupsChanged;
        }

        void GroupRepositoryOnGroupsChanged(object sender, NotificationEventArgs notificationEventArgs)
        {
            // The tenant id is read at call time, so the same handler also serves OnTenantChanged.
            tenantGroups = GroupRepository.FindByTenantId(TenantRepository.SelectedTenantId).ToList();
            groupTargets = tenantGroups.ToDictionary(g => g.Hash, g => g.Name);
        }

        void UserRepositoryOnUsersChanged(object sender, NotificationEventArgs notificationEventArgs)
        {
            tenantUsers = UserRepository.AllUsers.Where(u => u.TenantId == TenantRepository.SelectedTenantId).ToList();
            // Maps each user Hash to a display name in the form "Last, First", used for filtering
            // and for sorting by target.
            agentTargets = tenantUsers.ToDictionary(u => u.Hash, u => u.LastName + ", " + u.FirstName);
        }

        /// <summary>
        /// Delivered by the message broker on the UI thread, so View.UpdateAll can touch controls
        /// directly.
        /// </summary>
        [Subscribe("Tenant.Changed", Thread = DeliveryThread.UserInterface)]
        public void OnTenantChanged(object sender, EventArgs e)
        {
            CurrentInvitation = null;
            tenantParameters = ConfigurationService.GetTenantParameters(TenantRepository.SelectedTenantId);
            UserRepositoryOnUsersChanged(null, null);
            GroupRepositoryOnGroupsChanged(null, null);
            View.UpdateAll();
        }

        public void ReloadInvitations(string filter)
        {
            LoadInvitations(filter);
        }

        private void LoadInvitations(string filter)
        {
            // The list is rebuilt from scratch on every load, so rows added earlier by
            // SaveInvitation are replaced by the service's current data.
            invitations = new List<Invitation>();

            // Only an exactly empty string skips filtering; any other value, whitespace included,
            // is used as a case-insensitive regular expression.
            if (filter == "")
            {
                var lst = OrderInvitations();
                if (lst != null)
                {
                    invitations.AddRange(lst);
                }
            }
            else
            {
                var lst = OrderInvitations();
                if (lst != null)
                {
                    foreach (var invitation in lst)
                    {
                        // Target hashes with no known user or group resolve to an empty string, so
                        // they never match on target.
                        var target = invitation.TargetType == TargetType.Agent
                            ? (agentTargets.ContainsKey(invitation.Target) ? agentTargets[invitation.Target] : "")
                            : (groupTargets.ContainsKey(invitation.Target) ? groupTargets[invitation.Target] : "");

                        // An invitation is kept when any of these four values matches. The break
                        // stops it being added once per matching field.
                        foreach (var currentValue in new[] { invitation.Description, target, invitation.AgentGroup, invitation.Email })
                        {
                            if (!String.IsNullOrEmpty(currentValue) &&
                                System.Text.RegularExpressions.Regex.Match(currentValue, filter, System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success)
                            {
                                invitations.Add(invitation);
                                break;
                            }
                        }
                    }
                }
            }

            // Conversion runs after filtering, so the filter never sees dates; every kept
            // invitation leaves here with local display times.
            foreach (var invitation in invitations)
            {
                FixDates(invitation);
            }
        }

        public void DeleteInvitation()
        {
            ConfigurationService.DeleteInvitation(CurrentInvitation);
        }


        public bool HasInvitationConflict(Invitation invitation)
        {
            return ConfigurationService.HasInvitationConflict(invitation);
        }

        /// <summary>
        /// Merges the calendar date of DateStart with the hour and minute of TimeStart, then
        /// converts from local to UTC. For example, a chosen day with TimeStart 09:30 becomes that
        /// day at 09:30 local time, expressed in UTC. The Time fields are then set to the same
        /// values, so FixDates later takes its UTC-to-local branch.
        /// </summary>
        public void SaveInvitation(Invitation invitation, bool addToList)
        {
            invitation.DateStart = 
                (invitation.DateStart.Date.AddHours(invitation.TimeStart.Hour)
                .AddMinutes(invitation.TimeStart.Minute)
                ).ToUniversalTime();
            invitation.DateEnd =
                (invitation.DateEnd.Date.AddHours(invitation.TimeEnd.Hour)
                .AddMinutes(invitation.TimeEnd.Minute)
                ).ToUniversalTime();

            invitation.TimeStart = invitation.DateStart;
            invitation.TimeEnd = invitation.DateEnd;
            ConfigurationService.SaveInvitation(invitation);
            // Brings the saved object back to local time for display. An invitation added to the
            // list is appended at the end and not re-sorted.
            FixDates(invitation);
            if (addToList)
            {
                invitations.Add(invitation);
            }
        }

        public int SendInvitationEmail(Invitation invitation, string emailAddress)
        {
            // create a new instance of EmailService on purpose to avoid the 
            // possibility of a different authentication token
            EmailService emailService = new EmailService();
            SecurityService securityService = new SecurityService();
            var sender = securityService.GetMyUser();
            // Only a parameter value equal to "True", in any letter case, selects the two-message
            // path; a missing parameter falls through to the single send.
            TenantParameter addInviteParameter =
                tenantParameters.FirstOrDefault(p => p.Name == "AttachICSFile");
            // Both sends in the two-message path share this key.
            Guid SessionKey = Guid.NewGuid();
            if (addInviteParameter != null &&
                String.Equals(addInviteParameter.Value, Boolean.TrueString, StringComparison.OrdinalIgnoreCase))
            {
                // The first call passes the sender's own address and the recipient as a separate
                // argument. Its result is discarded; the method returns the code from the second
                // send.
                emailService.SendInvitationEmail(sender.Id, sender.EmailAddress, invitation.Id, 0, true, SessionKey, emailAddress, true);
                Thread.Sleep(300);
                return emailService.SendInvitationEmail(sender.Id, emailAddress, invitation.Id, 0, false, SessionKey, null, true);
            }

            return emailService.SendInvitationEmail(sender.Id, emailAddress, invitation.Id, 0, false, SessionKey, null, false);
        }

        public EmailResult GetEmailStatus(int mailCode)
        {
            return EmailService.GetEmailStatus(mailCode);
        }

        /// <summary>
        /// Returns true when the tenant has no such parameter, so deleting mail after sending is
        /// the default. Only a value other than "True" (any case) turns it off.
        /// </summary>
        public bool DeleteEmailAfterSend()
        {
            TenantParameter deleteMailParameter = tenantParameters.FirstOrDefault(
                p => p.Name == "LinkConnectDeleteMail");
            return deleteMailParameter == null ||
                   String.Equals(deleteMailParameter.Value, Boolean.TrueString, StringComparison.OrdinalIgnoreCase);
        }

        public Invitation CreateInvitation()
        {
            var securityService = new SecurityService();
            var me = securityService.GetMyUser();
            // Start is truncated to the current local hour and end is one hour later, so 14:37
            // gives 14:00 to 15:00.
            DateTime tempStartDate = DateTime.Now;
            var startDate = tempStartDate.Date.AddHours(tempStartDate.Hour); // reset minutes & seconds
            var endDate = startDate.AddHours(1);
            var newInvitation = new Invitation
            {
                Description = String.Empty,
                DateStart = startDate,
                DateEnd = endDate,
                TimeStart = startDate,
                TimeEnd = endDate,
                Target = AgentExists(me.Hash) ? me.Hash : "",
                TargetType = TargetType.Agent,
                Email = String.Empty,
                Enabled = true,
                AgentGroup = ""
            };
            do
            {
                // Base64 of a 16-byte Guid is 24 characters. '/' and '+' are swapped for '-' and
                // '_', and the first 12 characters are kept. The loop repeats until no loaded
                // invitation has the same Hash.
                newInvitation.Hash = System.Convert.ToBase64String(Guid.NewGuid().ToByteArray()).Replace('/', '-').Replace('+', '_').Substring(0, 12);
            } while (invitations.Any(i => i.Hash == newInvitation.Hash));

            return newInvitation;
        }

        /// <summary>
        /// Only TimeStart's year chooses the branch, for both start and end. When it is 1980, the
        /// hour and minute of the Time fields are added onto the Date fields. Otherwise the Date
        /// ticks are read as UTC and shown in local time.
        /// </summary>
        private void FixDates(Invitation inv)
        {
            if (inv.TimeStart.Year == 1980)
            {
                inv.DateStart = (inv.DateStart.AddHours(inv.TimeStart.Hour)
                                    .AddMinutes(inv.TimeStart.Minute));
                inv.DateEnd = (inv.DateEnd.AddHours(inv.TimeEnd.Hour)
                                  .AddMinutes(inv.TimeEnd.Minute));
            }
            else
            {
                inv.DateStart = new DateTime(inv.DateStart.Ticks, DateTimeKind.Utc).ToLocalTime();
                inv.DateEnd = new DateTime(inv.DateEnd.Ticks, DateTimeKind.Utc).ToLocalTime();
            }

        }

        private IEnumerable<Invitation> OrderInvitations()
        {
            // The OrderBy calls below are deferred, so sorting actually runs when LoadInvitations
            // enumerates the result.
            var lst = ConfigurationService.GetInvitations(TenantRepository.SelectedTenantId);
            if (lst != null && CurrentSortColum >= 0)
            {
                switch (CurrentSortColum)
                {
                    case 0: // Start data
                        // Ties on DateStart are broken by TimeStart, in the same direction.
                        lst = IsASC
                            ? lst.OrderBy(x => x.DateStart).ThenBy(x => x.TimeStart)
                            : lst.OrderByDescending(x => x.DateStart).ThenByDescending(x => x.TimeStart);
                        break;
                    case 1: // End date
                        lst = IsASC
                            ? lst.OrderBy(x => x.DateEnd).ThenBy(x => x.TimeEnd)
                            : lst.OrderByDescending(x => x.DateEnd).ThenByDescending(x => x.TimeEnd);
                        break;
                    case 2: // description
                        lst = IsASC ? lst.OrderBy(x => x.Description) : lst.OrderByDescending(x => x.Description);
                        break;
                    case 3: // target
                        // Sorts by resolved display name, so unknown targets (empty string) come
                        // first ascending and last descending.
                        lst = IsASC
                            ? lst.OrderBy(x => x.TargetType == TargetType.Agent
                                ? (agentTargets.ContainsKey(x.Target) ? agentTargets[x.Target] : "")
                                : (groupTargets.ContainsKey(x.Target) ? groupTargets[x.Target] : ""))
                            : lst.OrderByDescending(x => x.TargetType == TargetType.Agent
                                ? (agentTargets.ContainsKey(x.Target) ? agentTargets[x.Target] : "")
                                : (groupTargets.ContainsKey(x.Target) ? groupTargets[x.Target] : ""));
                        break;
                }


            }

            return lst;
        }

        /// <summary>
        /// Keyed by user Hash; ToDictionary in the users handler replaces this whole object.
        /// </summary>
        Dictionary<string, string> agentTargets = new Dictionary<string,string>();
        private Dictionary<string, string> groupTargets = new Dictionary<string, string>();

        public bool TenantHasMultiChatModule()
        {
            return TenantModuleCheck.TenantHasMultiChatModule(TenantRepository, ConfigurationService);
        }

        /// <summary>
        /// An empty hash counts as existing, so an invitation with no target passes this check.
        /// Otherwise the hash must match a user in the cached tenantUsers list exactly.
        /// </summary>
        public bool AgentExists(string agentHash)
        {
            if (String.IsNullOrEmpty(agentHash)) return true;
            return AllUsers.Any(a => String.Equals(a.Hash, agentHash));
        }

        /// <summary>
        /// Same empty-hash rule as AgentExists, but it checks against a fresh repository query
        /// through AllGroups.
        /// </summary>
        public bool GroupExists(string groupHash)
        {
            if (String.IsNullOrEmpty(groupHash)) return true;
            return AllGroups.Any(g => String.Equals(g.Hash, groupHash));
        }
    }
}
