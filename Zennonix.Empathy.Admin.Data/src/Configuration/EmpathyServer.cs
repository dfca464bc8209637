/*
 * Wraps a configuration service Server record for editing. Each property reads the record
 * directly. Each setter stores the value in the record, sets IsModified and raises PropertyChanged
 * with the property's name, so a bound view and a later save both see the change. The same record
 * goes to the EmpathyObject base, so Name and Description read and write it too. Type is
 * read-only.
 */
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.Data.Configuration
{
	/// <summary>
	/// Wraps a configuration service Server record; setters write through to it, mark the wrapper
	/// modified and raise a change notification.
	/// </summary>
	public class EmpathyServer : EmpathyObject, IServer
	{
        /// <summary>
        /// The constructor sets this once. The property setters below write into this instance, not
        /// into a copy.
        /// </summary>
        public Server Server { get; private set; }
        public ServerType Type { get { return Server.Type; } }
        /// <summary>
        /// No setter compares the old and new values, so assigning the current value still marks
        /// the wrapper modified and raises PropertyChanged.
        /// </summary>
        public ObjectState State { get { return Server.State; } set { Server.State = value; IsModified = true; OnPropertyChanged("State"); } }
        public string Host { get { return Server.Host; } set { Server.Host = value; IsModified = true; OnPropertyChanged("Host"); } }
        public string Host2 { get { return Server.Host2; } set { Server.Host2 = value; IsModified = true; OnPropertyChanged("Host2"); } }
        public int Port { get { return Server.Port; } set { Server.Port = value; IsModified = true; OnPropertyChanged("Port"); } }
        public string Protocol { get { return Server.Protocol; } set { Server.Protocol = value; IsModified = true; OnPropertyChanged("Protocol"); } }
        public string Application { get { return Server.Application; } set { Server.Application = value; IsModified = true; OnPropertyChanged("Application"); } }
        public bool Recording { get { return Server.Recording; } set { Server.Recording = value; IsModified = true; OnPropertyChanged("Recording"); } }
        public string SshUsername { get { return Server.SshUsername; } set { Server.SshUsername = value; IsModified = true; OnPropertyChanged("SshUsername"); } }
        public string SshPassword { get { return Server.SshPassword; } set { Server.SshPassword = value; IsModified = true; OnPropertyChanged("SshPassword"); } }
        public string SmtpUsername { get { return Server.SmtpUsername; } set { Server.SmtpUsername = value; IsModified = true; OnPropertyChanged("SmtpUsername"); } }
        public string SmtpPassword { get { return Server.SmtpPassword; } set { Server.SmtpPassword = value; IsModified = true; OnPropertyChanged("SmtpPassword"); } }
        public bool SmtpUseTls { get { return Server.SmtpUseTls; } set { Server.SmtpUseTls = value; IsModified = true; OnPropertyChanged("SmtpUseTls"); } }
        public string StreamServerApiUsername { get { return Server.StreamServerApiUsername; } set { Server.StreamServerApiUsername = value; IsModified = true; OnPropertyChanged("StreamServerApiUsername"); } }
        public string StreamServerApiPassword { get { return Server.StreamServerApiPassword; } set { Server.StreamServerApiPassword = value; IsModified = true; OnPropertyChanged("StreamServerApiPassword"); } }
        public string TurnServerUsername { get { return Server.TurnServerUsername; } set { Server.TurnServerUsername = value; IsModified = true; OnPropertyChanged("TurnServerUsername"); } }
        public string TurnServerPassword { get { return Server.TurnServerPassword; } set { Server.TurnServerPassword = value; IsModified = true; OnPropertyChanged("TurnServerPassword"); } }

        /// <summary>
        /// The record goes to the base, which serves Id, Name and Description from it, and to
        /// Server, which serves every other property. Both must hold the same object, or the two
        /// sets of properties would read different records.
        /// </summary>
        public EmpathyServer(Server server) : base(server)
        {
            Server = server;
        }

        /// <summary>
        /// Shows the record's name, read through the base, wherever the wrapper is turned into
        /// text.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
	}
}
