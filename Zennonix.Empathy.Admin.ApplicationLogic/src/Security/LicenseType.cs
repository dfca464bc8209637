/*
 * Enumerates the license kinds. Invalid comes first, so it has the value 0 and is what an unset
 * LicenseType holds; the others follow in declaration order.
 */
using System.Data.SqlClient;
using System.Security.Cryptography;
using Zennonix.Empathy.Admin.ApplicationLogic.Tools;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    public enum LicenseType
    {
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
