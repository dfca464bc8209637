using System.Data.SqlClient;
using System.Security.Cryptography;
using Zennonix.Empathy.Admin.ApplicationLogic.Telephony;
using Zennonix.Empathy.Admin.ApplicationLogic.Tools;
using Zennonix.Empathy.Admin.Data.Custom;
using Zennonix.Empathy.Admin.Data.System;
using Zennonix.Empathy.Server;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    /// <summary>
    /// Members take implicit values from zero, so inserting or reordering shifts every later value;
    /// add new types only at the end.
    /// </summary>
    public enum LicenseType
    {
        /// <summary>
        /// Being first, Invalid holds zero and is therefore the value of an uninitialized
        /// LicenseType.
        /// </summary>
        Invalid,
        Base,
        ScreenRecording,
        WaitingTime,
        VideoIdent,
        EnterpriseMonitoring,
        VideoChat,
        MultiTextChat,
        DigitalSignature,
        CoBrowsing,
        Kiosk,
        TrailerEditor,
        TvBackground,
        Chatbot,
        GlassService,
        GlassAgent,
        ConcurrentSession,
    }

}
