/*
 * Declares the user data operations the repository offers, each returning a result or a response
 * code, plus a call-logging method with no result.
 */
using System.Threading.Tasks;
using Authentication.BusinessObjects.Implementation;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Authentication.DataRepository.Interface
{
    public interface IUserRepository
    {
        Task<JObject> Login(User user);
        Task<int> CompanySwitch(CompanySwitcher companySwitcher);
        Task<int> ChangePassword(User user);
        Task<int> AddUser(User user);
        Task<int> EditUser(User user);
        Task<int> UpdateUserStatus(User user, string activityBy, string activityFrom);
        Task<ApiResponse> ResetPasswordRequestAddEdit(User user);
        /// <summary>
        /// Returns nothing, so callers get no code back to report whether the log row was written.
        /// </summary>
        void LogData(string url, string request, IRestResponse response);
    }
}
