/*
 * Wraps one TenantLocaleItem for editing, writing TenantId, Locale, Module and Value straight
 * through to it, marking the object modified and calling OnPropertyChanged.
 */
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.Data.Configuration
{
    public class EmpathyTenantLocaleItem : EmpathyObject
    {
        public TenantLocaleItem LocaleItem { get; private set; }
        public int TenantId { get { return LocaleItem.TenantId; } set { LocaleItem.TenantId = value; IsModified = true; OnPropertyChanged("TenantId"); } }

        public string Locale { get { return LocaleItem.Locale; } set { LocaleItem.Locale = value; IsModified = true; OnPropertyChanged("Locale"); } }
        public string Module { get { return LocaleItem.Module; } set { LocaleItem.Module = value; IsModified = true; OnPropertyChanged("Module"); } }
        public string Value { get { return LocaleItem.Value; } set { LocaleItem.Value = value; IsModified = true; OnPropertyChanged("Value"); } }

        public EmpathyTenantLocaleItem(TenantLocaleItem dbObject) : base(dbObject)
        {
            LocaleItem = dbObject;
        }

        public override string ToString()
        {
            // Qualifies the name by its module: Module "chat" and Name "Greeting" give
            // "chat.Greeting". A null Module concatenates as empty, giving ".Greeting".
            return Module + "." + Name;
        }
    }
}
