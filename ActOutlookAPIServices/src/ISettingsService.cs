using System;

namespace Act.Outlook.API.Services
{
    public interface ISettingsService
    {
        event EventHandler SettingsChanged;

        T Get<T>(string key, T defaultValue);
        void Set<T>(string key, T value);
        void SaveSettings();
        void LoadSettings();
    }
}
