// Replaces the Empathy server's e-mail service: invitation mails are recorded in the shared store (no mail server)
// and their status is reported from that record.
using System;
using System.Collections.Generic;
using Zennonix.Empathy.Services.EmailClient;
using Zennonix.Empathy.Services.SecurityClient;
using Zennonix.Empathy.Services.StandIn;

namespace Zennonix.Empathy.Services
{
    public class EmailService : IEmailService
    {
        public class MailRecord
        {
            public int SenderUserId;
            public string ToAddress;
            public int InvitationId;
            public bool IcsMail;
            public Guid SessionKey;
            public string IcsRecipient;
            public bool WithIcs;
            public DateTime Recorded;
            public EmailResult Result;
        }

        static readonly List<MailRecord> mails = new List<MailRecord>();

        public static IList<MailRecord> Mails
        {
            get { lock (mails) return mails.ToArray(); }
        }

        // Returns the mail code for GetEmailStatus.
        public int SendInvitationEmail(int senderUserId, string toAddress, int invitationId, int p4, bool icsMail, Guid sessionKey, string icsRecipient, bool withIcs)
        {
            var valid = !string.IsNullOrEmpty(toAddress) && toAddress.IndexOf('@') > 0;
            lock (mails)
            {
                mails.Add(new MailRecord
                {
                    SenderUserId = senderUserId, ToAddress = toAddress, InvitationId = invitationId, IcsMail = icsMail,
                    SessionKey = sessionKey, IcsRecipient = icsRecipient, WithIcs = withIcs, Recorded = DateTime.UtcNow,
                    Result = valid ? EmailResult.Recorded : EmailResult.Failed
                });
                return mails.Count;
            }
        }

        // Password reset mails are recorded the same way, to the stored e-mail address of the user.
        public int SendPasswordResetEmail(int userId)
        {
            var user = ServerStore.Shared.Get<User>(userId);
            return SendInvitationEmail(0, user != null ? user.EmailAddress : null, 0, 0, false, Guid.Empty, null, false);
        }

        public EmailResult GetEmailStatus(int mailCode)
        {
            lock (mails)
                return mailCode > 0 && mailCode <= mails.Count ? mails[mailCode - 1].Result : EmailResult.Unknown;
        }
    }
}
