namespace Zennonix.Empathy.Admin.ApplicationLogic.Reporting
{
    /// <summary>
    /// Defines the different types of html fragments.
    /// </summary>
    public enum HtmlFragmentType
    {
        /// <summary>
        /// Selects which html fragment the system usage presenter generates.
        /// </summary>
        Portal,
        PinConnect,
        GroupConnect,
        LinkConnect,
        PopupConnect,
        SimpleConnect,
        SystemCheck,
        GlassService,
    }
}
