namespace Zennonix.Empathy.Admin.ApplicationLogic
{
    /// <summary>
    /// Status bar text and progress, usable from any thread.
    /// </summary>
    public interface IStatusManager
    {
        void Attach(StatusControlConfiguration statusControlConfiguration);
        void Show(string localizationKey, params object[] args);
        void Progress(int percent);
        void StartProgress();
        void StopProgress();
    }
}
