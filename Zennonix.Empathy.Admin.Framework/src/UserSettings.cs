/*
 * Per-control user settings kept in a KeyValueList. Initialize must be called before Get or Set:
 * it loads the list stored under the control's type name plus "UserSettings". When the control is
 * disposed, the list is written back and the app settings are saved.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    using System;
    using System.Windows.Forms;
    using SoldeNex.Net.Core;

    public class UserSettings : IUserSettings
    {
        private Control control;
        private readonly IAppSettings appSettings;
        private string appSettingsKey;
        private KeyValueList settings;

        public UserSettings(IAppSettings appSettings)
        {
            this.appSettings = appSettings;
        }

        public void Initialize(Control ownerControl)
        {
            this.control = ownerControl;
            // Without a control the settings stay in memory: nothing is hooked or saved.
            if (this.control == null)
            {
                this.settings = new KeyValueList();
                return;
            }
            this.control.Disposed += this.OnControlDisposed;
            // For example, a control of type MainForm uses the key "MainFormUserSettings", so all
            // controls of one type share a stored list and the last one disposed wins.
            this.appSettingsKey = this.control.GetType().Name + "UserSettings";
            this.settings = this.appSettings.Get<KeyValueList>(this.appSettingsKey) ?? new KeyValueList();
        }

        public T Get<T>(string key, T defaultValue)
        {
            return this.settings.GetValue(key, defaultValue);
        }

        public void Set<T>(string key, T value)
        {
            this.settings.SetValue(key, value);
        }

        public bool IsSet(string key)
        {
            // A key counts as set when the list returns a non-null value for it.
            return this.settings[key] != null;
        }

        public void Set(string key, bool value)
        {
            // False stores null, so IsSet reports the key as unset. True is stored as "True", which
            // Get<bool> reads back.
            this.settings[key] = value ? bool.TrueString : null;
        }

        private void OnControlDisposed(object sender, EventArgs e)
        {
            this.control.Disposed -= this.OnControlDisposed;
            this.appSettings.Set(this.appSettingsKey, this.settings);
            this.appSettings.Save();
        }
    }
}
