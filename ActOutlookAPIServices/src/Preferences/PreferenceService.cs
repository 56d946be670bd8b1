using System.Collections.Generic;
using System.Linq;
using Act.Outlook.API.Services.Database;
using Act.WebAPI;
using Act.WebAPI.Contracts;
using Act.WebAPI.Repository;

namespace Act.Outlook.API.Services.Preferences
{
    public class PreferenceService : IPreferenceService
    {
        /// <summary>
        /// Resolved when the type is first used, so the log service must already be registered.
        /// </summary>
        private static readonly ILogSupport Log = ServiceContainer.Current.Get<ILogSupport>();
        private const string TypeName = nameof(PreferenceService);

        private readonly IApiClient _apiClient;
        private readonly ActDatabase _database;

        public PreferenceService(IApiClient apiClient, ActDatabase database)
        {
            _apiClient = apiClient;
            _database = database;
        }

        public Dictionary<string, Preference> Preferences { get; private set; } = new Dictionary<string, Preference>();

        public int HistoryRecordOption { get; private set; }

        public bool IsHistoryPrivate { get; private set; }

        /// <summary>
        /// Reads the preferences from the server again, then takes the sent-mail recording option
        /// and privacy from the keys that OptionsWrapper names.
        /// </summary>
        public void SetRecordingOptions()
        {
            Log.BeginMethod(TypeName, nameof(SetRecordingOptions));
            // Blocks the calling thread until the server answers. GetResult throws the task's own
            // exception rather than an AggregateException.
            var response = _apiClient.PreferencesGetAsync(_database.CancellationToken).GetAwaiter().GetResult();
            // ToDictionary throws on a duplicate Id. Preferences is only replaced after it
            // succeeds, so a failure keeps the old dictionary.
            Preferences = response.Result.ToDictionary(p => p.Id);

            var options = new OptionsWrapper(_database);
            // The enum's numeric value. Invalid when the wrapper could not read the option.
            HistoryRecordOption = (int)options.SentHistoryType;
            IsHistoryPrivate = options.SentHistoryIsPrivate;
            Log.EndMethod(TypeName, nameof(SetRecordingOptions));
        }
    }
}
