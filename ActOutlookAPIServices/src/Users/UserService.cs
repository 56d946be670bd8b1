/*
 * Loads the user list from the web API and picks the current user by matching, without regard to
 * case, a username stored in the registry under the primary name. Both properties start as empty
 * objects, so readers get non-null values before any load.
 */
using Act.WebAPI;
using Act.WebAPI.Contracts;
using Act.WebAPI.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Act.Outlook.API.Services.Users
{
    public class UserService : IUserService
    {
        private ILogSupport _logSupport;
        private IApiClient _apiClient;
        public List<UserInfo> UserInfos { get; private set; } = new List<UserInfo>();
        public UserInfo CurrentUserInfo { get; private set; } = new UserInfo();

        public UserService(IApiClient apiClient, ILogSupport log)
        {
            _apiClient = apiClient;
            _logSupport = log;
        }

        private string TypeName => GetType().Name;

        public async Task<bool> LoadUserInfos(string primary)
        {
            var success = false;
            _logSupport.BeginMethod(TypeName, "LoadUserInfos");
            try
            {
                var response = await _apiClient.UsersGetAsync(CancellationToken.None).ConfigureAwait(false);
                // If the call throws, UserInfos keeps its previous list, which starts empty.
                UserInfos = response.Result.ToList();
                success = true;
            }
            catch (Exception ex)
            {
                _logSupport.LogError(ex, "LoadUserInfos");
            }
            // Runs even after a failed API call, matching against whatever list remains.
            var currentUserName = Act.WebAPI.Utilities.HKCUSOFTWARE_KeyValue($"ACT\\APFWOutlookAddressBooks\\{primary}", "user");
            // Find returns null when no username matches, so CurrentUserInfo can become null,
            // replacing the initial empty object.
            CurrentUserInfo = UserInfos.Find(ui => 
                string.Equals(ui.Username, currentUserName, StringComparison.CurrentCultureIgnoreCase));

            _logSupport.EndMethod(TypeName, "LoadUserInfos");
            // True means only that the API call succeeded, not that a current user was found.
            return success;
        }
    }
}
