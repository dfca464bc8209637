/*
 * A message box that is never shown. ShowDialog returns the result fixed in the constructor, added
 * content is ignored, and the fluent methods return the same box.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    using System.Windows.Forms;

    public class SkippedMessageBox : IMessageBox
    {
        private readonly DialogResult dialogResult;

        public string Title { get; set; }

        public string Header { get; set; }

        public string Information { get; set; }

        public MessageBoxButtons Buttons { get; set; }

        public MessageBoxIcon Icon { get; set; }

        public DialogResult DialogResult { get; set; }

        public bool TopMost { get; set; }

        public SkippedMessageBox(DialogResult dialogResult)
        {
            this.dialogResult = dialogResult;
        }

        /// <summary>
        /// The DialogResult property plays no part here; only the constructor's value is returned.
        /// </summary>
        public DialogResult ShowDialog()
        {
            return this.dialogResult;
        }

        public IMessageBox AddContent(Control control)
        {
            return this;
        }

        public IMessageBox EnableSkip()
        {
            return this;
        }

        public IMessageBox HideButtons()
        {
            return this;
        }
    }
}
