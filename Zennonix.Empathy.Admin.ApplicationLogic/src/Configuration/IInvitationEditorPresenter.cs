/*
 * Presenter and view contracts for managing invitations. The presenter exposes the invitation list
 * with a sort column index and an ascending flag, a settable current invitation, groups, users and
 * repositories, and operations to reload, create, save, delete and check conflicts.
 * SendInvitationEmail returns an int code, and GetEmailStatus takes an int code and returns an
 * EmailResult.
 */
using System.Collections.Generic;

using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Data.Security;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.EmailClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IInvitationEditorPresenter : Ninject.Framework.WinForms.IPresenter
    {
        IConfigurationService ConfigurationService { get; }
        ITenantRepository TenantRepository { get; }

        IEnumerable<Invitation> Invitations { get; }
        IEnumerable<IGroup> AllGroups { get; }
        IEnumerable<IUser> AllUsers { get; }

        int CurrentSortColum { get; set; }
        bool IsASC { get; set; }

        Invitation CurrentInvitation { get; set; }
        
        Security.IUserRepository UserRepository { get; }
        string BackendAddress { get; }

        void ReloadInvitations(string filter);
        void DeleteInvitation();
        bool HasInvitationConflict(Invitation invitation);
        void SaveInvitation(Invitation invitation, bool addToList);
        int SendInvitationEmail(Invitation invitation, string emailAddress);
        EmailResult GetEmailStatus(int mailCode);
        bool DeleteEmailAfterSend();
        Invitation CreateInvitation();

        bool TenantHasMultiChatModule();

        /// <summary>
        /// Both existence checks take hash strings rather than numeric ids.
        /// </summary>
        bool AgentExists(string agentHash);
        bool GroupExists(string groupHash);
    }

    public interface IInvitationEditorView : Ninject.Framework.WinForms.IView
    {
        void UpdateAll();
    }
}
