/*
 * Flags choosing what a tenant import covers. Each member is a separate bit, so selections combine
 * with | and are tested with & or HasFlag.
 */
using System;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Data.Security;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Tools
{
    [Flags]
    public enum TenantImportItem
    {
        Localization = 0x0000001,
        Templates = 0x0000002,
        SocialMedia = 0x0000004,
        Servers = 0x0000008,
        Routings = 0x0000010,
        Roles = 0x0000020,
        PopupSettings = 0x0000040,
        TranscriptSettings = 0x0000080,
        Modules = 0x0000100,
        IdCards = 0x0000200,
        Groups = 0x0000400,
        Users = 0x0000800,
        Mediathek = 0x0001000,
        TextBlocks = 0x0002000,
        Statistics = 0x0004000,
        Surveys = 0x0008000,

        /// <summary>
        /// The media members use the bits above Surveys, one per media category, so each media kind
        /// can be chosen on its own.
        /// </summary>
        MediaUserProfile = 0x0010000,
        MediaTrailer = 0x0020000,
        MediaVideoIdent = 0x0040000,
        MediaTvBackground = 0x0080000,
        MediaStaticContent = 0x0100000,
        MediaChatTranscript = 0x0200000,
        MediaOther = 0x0400000
    }
}
