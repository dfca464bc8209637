/*
 * Shows an integer as localized text by looking up Prefix plus Value, so "Status_" and 3 look up
 * "Status_3".
 */
using Ninject.Core;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Tools
{
    public class LocalizedEnum
    {
        public string Prefix { get; set; }
        public int Value { get; set; }
        [Inject] public ILocalizationService LocalizationService { get; set; }

        public string Name { get { return LocalizationService.GetText(Prefix + Value); } }
    }
}
