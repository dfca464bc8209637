/*
 * The VideoIdent view supplies names for new cards, reasons, abort reasons and coverings, loads
 * images and streams by resource path, and shows a progress display.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    using System.Drawing;
    using System.IO;

    using Zennonix.Empathy.Admin.Framework;

    using Ninject.Framework.WinForms;

    /// <summary>
    /// Interface definition for the VideoIdent view.
    /// </summary>
    public interface IVideoIdentView : IView
    {
        ILocalizationService LocalizationService { get; }

        void UpdateAll();

        string GetNewCardName();
        string GetNewReasonName();
        string GetNewAbortReasonName();
        string GetNewCoveringName();

        Image GetImageResource(string path);
        Stream GetResourceStream(string path);

        /// <summary>
        /// ShowProgress fixes the minimum and maximum; UpdateProgress takes no value, and
        /// DestroyProgress ends the display.
        /// </summary>
        void ShowProgress(string title, string header, int minValue, int maxValue);
        void UpdateProgress();
        void DestroyProgress();
    }
}
