/*
 * Declares the asynchronous user operations a caller awaits: sign-in, company switching, password
 * change, forgotten-password request and reset, and adding, editing and changing the status of
 * users.
 */
using System.Threading.Tasks;
using Authentication.BusinessObjects.Implementation;

namespace Authentication.BusinessService.Interface
{
    /// <summary>
    /// Every call answers with the code of the operation and its message.
    /// </summary>
    public interface IUserService
    {
        Task<ApiResponse> Authenticate(User user);
        /// <summary>
        /// The argument pairs the company and contact the user is in now with the company and
        /// contact to switch to.
        /// </summary>
        Task<ApiResponse> CompanySwitch(CompanySwitcher companySwitcher);
        Task<ApiResponse> ChangePassword(User user);
        Task<ApiResponse> AddUser(User user);
        Task<ApiResponse> EditUser(User user);
        Task<ApiResponse> UpdateUserStatus(User user, string activityBy, string activityFrom);
        Task<ApiResponse> ForgetPassword(User user, string baseUrl, string type);
        Task<ApiResponse> ResetPassword(User user);
    }
}
