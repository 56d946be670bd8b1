/*
 * Keeps string key/value settings in memory and stores them as an XML list of pairs in the add-in
 * folder. The constructor loads the file. If there is no file, or it deserializes to null,
 * defaults are written and saved at once. Values are stored as text through ToString and converted
 * back in Get. Set changes memory only; SaveSettings must be called to write the file and raise
 * SettingsChanged.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Runtime.CompilerServices;

namespace Act.Outlook.API.Services
{
    public class SettingsService : DynamicObject, ISettingsService
    {
        private const string Filename = "Act.Outlook.Settings.xml";
        public event EventHandler SettingsChanged;

        private Dictionary<string, string> _settings = new Dictionary<string, string>();

        public SettingsService()
        {
            LoadSettings();
        }

        /// <summary>
        /// A missing or empty value returns defaultValue. Otherwise Convert.ChangeType converts the
        /// text, so "5" read as int gives 5, and text that cannot be converted throws.
        /// </summary>
        public T Get<T>(string key, T defaultValue)
        {
            if (!_settings.TryGetValue(key, out string value))
                return defaultValue;
            if (string.IsNullOrEmpty(value))
                return defaultValue;
            return (T)Convert.ChangeType(value, typeof(T));
        }

        public void Set<T>(string key, T value)
        {
            // Null is stored as an empty string, which Get then treats like a missing key and
            // answers with the default.
            if (value == null)
                _settings[key] = string.Empty;
            else
                _settings[key] = value.ToString();
        }

        public void SaveSettings()
        {
            var data = new List<KeyValuePair<string, string>>();
            foreach (var key in _settings.Keys)
                data.Add(new KeyValuePair<string, string> { Key = key, Value = _settings[key] });
            XmlSerializerUtil.Serialize(FilePath, data);
            SettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        private string FilePath
        {
            get
            {
                return Path.Combine(PathProvider.RootFolder(), Filename);
            }
        }

        public void LoadSettings()
        {
            if (File.Exists(FilePath))
            {
                var data = XmlSerializerUtil.Deserialize<List<KeyValuePair<string, string>>>(FilePath);
                if (data != null)
                {
                    _settings.Clear();
                    foreach (var item in data)
                    {
                        // Entries with a null key are skipped, because dictionary keys cannot be
                        // null.
                        if (item.Key != null)
                            _settings[item.Key] = item.Value;
                    }
                    return;
                }
            }
            // Reached when there is no file or nothing was deserialized; any earlier contents are
            // discarded before the defaults are applied.
            _settings = new Dictionary<string, string>();
            InitDefaultSettings();
        }

        private void InitDefaultSettings()
        {
            Set("CallLinkFormat", "tel:{0}");
            // Saving here writes the file, so the next load reads it instead of rebuilding the
            // defaults.
            SaveSettings();
        }
    }
}
