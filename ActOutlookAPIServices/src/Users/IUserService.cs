using System.Collections.Generic;
using System.Threading.Tasks;
using Act.WebAPI.Contracts;

namespace Act.Outlook.API.Services.Users
{
    public interface IUserService
    {
        List<UserInfo> UserInfos { get; }
        /// <summary>
        /// OptionsWrapper reads this with null-conditional access, so it may be null.
        /// </summary>
        UserInfo CurrentUserInfo { get; }

        /// <summary>
        /// Returns whether loading succeeded.
        /// </summary>
        Task<bool> LoadUserInfos(string primary);
    }
}
