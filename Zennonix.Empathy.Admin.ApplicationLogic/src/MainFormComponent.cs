namespace Zennonix.Empathy.Admin.ApplicationLogic
{
    /// <summary>
    /// Panes of the main window whose visibility can be toggled.
    /// </summary>
    public enum MainFormComponent
    {
        StartPage,
        Log
    }
}
