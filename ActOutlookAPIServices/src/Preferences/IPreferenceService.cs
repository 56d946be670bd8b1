using System.Collections.Generic;
using Act.WebAPI.Contracts;

namespace Act.Outlook.API.Services.Preferences
{
    public interface IPreferenceService
    {
        /// <summary>
        /// The server's preferences, keyed by id.
        /// </summary>
        Dictionary<string, Preference> Preferences { get; }

        /// <summary>
        /// The sent-mail HistoryEmailRecordingOption, as an int.
        /// </summary>
        int HistoryRecordOption { get; }

        bool IsHistoryPrivate { get; }

        void SetRecordingOptions();
    }
}
