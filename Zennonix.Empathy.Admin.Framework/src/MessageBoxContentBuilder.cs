/*
 * Adds localized command buttons to a message box. Assign must come first: it sets the box and
 * adds a 25-pixel spacer. Each AddCommandButton then appends a 300-pixel-wide button whose texts
 * come from the key base plus "Text" and "Information"; for example, "CrashClose" gives
 * "CrashCloseText" and "CrashCloseInformation".
 */
namespace Zennonix.Empathy.Admin.Framework
{
    using System;
    using System.Windows.Forms;

    public class MessageBoxContentBuilder
    {
        private readonly ILocalizationService localizationService;
        private readonly IApplicationContext applicationContext;
        private IMessageBox messageBox;
        private Button lastButton;

        public MessageBoxContentBuilder(IApplicationContext applicationContext, ILocalizationService localizationService)
        {
            this.applicationContext = applicationContext;
            this.localizationService = localizationService;
        }

        public void Assign(IMessageBox box)
        {
            // Reset so that the margins of a previous box's buttons aren't touched.
            this.lastButton = null;
            this.messageBox = box;

            this.messageBox.AddContent(new Label { Height = 25 });
        }

        public void AddCommandButton(string localizationKeyBase, Action clickAction)
        {
            var button = this.CreateCommandButton(localizationKeyBase);
            button.Click += (sender, e) => clickAction();
            this.messageBox.AddContent(button);
        }

        private Button CreateCommandButton(string localizationKeyBase)
        {
            var text = this.localizationService.GetText(localizationKeyBase + "Text");
            var information = this.localizationService.GetText(localizationKeyBase + "Information");
            var button = this.applicationContext.CreateCommandButton(text, information);
            button.Width = 300;
            button.Margin = new Padding(15, 0, 3, 8);
            if (information != null && information.Contains("\n"))
            {
                // Multi-line information needs the taller button.
                button.Height = 56;
            }
            
            // Each new button drops the previous button's bottom margin to 0, so only the last
            // button keeps the 8-pixel gap below it.
            CorrectMargin();

            this.lastButton = button;
            return button;
        }

        private void CorrectMargin()
        {
            if (this.lastButton != null)
            {
                this.lastButton.Margin = new Padding(15, 0, 3, 0);
            }
        }
    }
}
