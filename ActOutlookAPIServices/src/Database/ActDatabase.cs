using System;
using System.Threading;
using System.Threading.Tasks;
using Act.Outlook.API.Services.Activities;
using Act.Outlook.API.Services.Contacts;
using Act.Outlook.API.Services.Preferences;
using Act.Outlook.API.Services.Users;
using Act.WebAPI;
using Act.WebAPI.Repository;

namespace Act.Outlook.API.Services.Database
{
    /// <summary>
    /// One CRM database reached through its Web API client, with the services over it.
    /// </summary>
    public class ActDatabase
    {
        private static readonly ILogSupport Log = ServiceContainer.Current.Get<ILogSupport>();
        private const string TypeName = nameof(ActDatabase);

        private readonly IApiClient _apiClient;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        public ActDatabase(string name, IApiClient apiClient)
        {
            Name = name;
            _apiClient = apiClient;
            Contacts = new ContactService(apiClient, this);
            Activities = new ActivityService(apiClient, this);
            Preferences = new PreferenceService(apiClient, this);
            Users = new UserService(apiClient, Log);
        }

        public string Name { get; }
        public ContactService Contacts { get; }
        public IActivityService Activities { get; }
        public IPreferenceService Preferences { get; }
        public IUserService Users { get; }
        public CancellationToken CancellationToken => _cancellation.Token;

        /// <summary>
        /// Loads the users, then the preferences and recording options. A failure is logged and
        /// leaves the database without them.
        /// </summary>
        public async Task Connect()
        {
            Log.BeginMethod(TypeName, nameof(Connect));
            await Users.LoadUserInfos(Name).ConfigureAwait(false);
            try
            {
                Preferences.SetRecordingOptions();
            }
            catch (Exception e)
            {
                Log.LogError(e, nameof(Connect));
            }
            Log.EndMethod(TypeName, nameof(Connect));
        }

        /// <summary>
        /// Asks the server to refresh its cache.
        /// </summary>
        public async Task<bool> RefreshServerCache()
        {
            var response = await _apiClient.CacheRefreshAsync(CancellationToken).ConfigureAwait(false);
            return response.Result;
        }

        /// <summary>
        /// Cancels the calls that are still under way and every later one.
        /// </summary>
        public void Close()
        {
            _cancellation.Cancel();
        }
    }
}
