// Replaces the root helper types of the Empathy server's client library (connection settings, notification arguments, exceptions).
using System;
using Zennonix.Empathy.Services.StandIn;

namespace Zennonix.Empathy.Services
{
    // Connection settings of the client library; the program sets them at start (loopback only).
    public static class ServiceConfiguration
    {
        static string currentBaseAddress;

        // Absolute URL of the connected server, ending in "/"; taken from the data file unless set.
        public static string CurrentBaseAddress
        {
            get
            {
                if (currentBaseAddress == null)
                    currentBaseAddress = ServerStore.Shared.Data.BaseAddress;
                return currentBaseAddress;
            }
            set { currentBaseAddress = value; }
        }

        // Login of the session; GetMyUser and ActivateClient check them against the stored users.
        public static string Username { get; set; }

        public static string Password { get; set; }

        // Data file with the server's starting data; null = EmpathyServerData.xml beside this assembly.
        public static string DataFile { get; set; }
    }

    public class NotificationEventArgs : EventArgs
    {
        public int Id { get; set; }
    }

    public class DoNotDeliverException : Exception
    {
        public DoNotDeliverException()
        {
        }

        public DoNotDeliverException(string message)
            : base(message)
        {
        }
    }
}
