/*
 * Editable server view in which Id and Type are read-only. Host, port, protocol, application and
 * recording settings are settable, along with separate username and password pairs for SSH, SMTP,
 * the stream server API and the TURN server.
 */
using System;

using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.Data.Configuration
{
    public interface IServer
    {
        int Id { get; }

        bool IsModified { get; }

        ServerType Type { get; }

        string Name { get; set; }

        string Description { get; set; }

        ObjectState State { get; set; }

        string Host { get; set; }

        int Port { get; set; }

        string Protocol { get; set; }

        string Application { get; set; }

        bool Recording { get; set; }

        string SshUsername { get; set; }

        string SshPassword { get; set; }

        string SmtpUsername { get; set; }

        string SmtpPassword { get; set; }

        bool SmtpUseTls { get; set; }

        string Host2 { get; set; }

        void SetAsModified();

        string StreamServerApiUsername { get; set; }

        string StreamServerApiPassword { get; set; }

        string TurnServerUsername { get; set; }

        string TurnServerPassword { get; set; }
    }
}
