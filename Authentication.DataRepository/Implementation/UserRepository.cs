/*
 * Carries out user account work (signing in, moving between companies, creating and editing users,
 * status and password changes, reset-key requests) and records outbound REST calls, all through
 * SQL Server stored procedures. Each public method opens its own DataManager with one of the
 * configured procedure names and ConnectionString, then binds input parameters. Most methods also
 * bind an output parameter, execute, and read a numeric code back for the caller. The Task results
 * come from Task.FromResult, so the database work runs synchronously on the calling thread. The
 * private null handlers turn blank or non-positive inputs into DBNull so that optional values
 * reach the procedures as SQL NULL.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Valribex.Utilities.DataAccess.Core;
using System.Diagnostics.CodeAnalysis;
using Authentication.BusinessObjects.Implementation;
using Authentication.DataRepository.Interface;
using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Authentication.BusinessObjects;

namespace Authentication.DataRepository.Implementation
{
    /// <summary>
    /// Implements IUserRepository by mapping each call onto one stored procedure, whose name is
    /// taken from the properties below.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class UserRepository : IUserRepository
    {
        #region properties
        /// <summary>
        /// The procedure names and ConnectionString must be set before any method runs, because
        /// every method passes them straight to the DataManager constructor.
        /// </summary>
        public string SPNameUserLoginGet { get; set; }
        public string SPNameUserCompanySwitch { get; set; }
        public string SpNameUserChangePassword { get; set; }
        public string SPNameUserAdd { get; set; }
        public string ConnectionString { get; set; }
        public string SPNameUserEdit { get; set; }
        public string SPNameUserStatusUpdate { get; set; }
        public string SpNameResetPasswordRequestAdd { get; set; }
        public string SPNameLogApiAdd { get; set; }
        #endregion
        public Task<JObject> Login(User user)
        {
            JObject jObject = new JObject();

            using (DataManager dataAccess = new DataManager(this.SPNameUserLoginGet, this.ConnectionString))
            {
                dataAccess.Add("@Login", SqlDbType.NVarChar, 50, ParameterDirection.Input, user.Login);
                dataAccess.Add("@Password", SqlDbType.NVarChar, 128, ParameterDirection.Input, user.Password);
                dataAccess.Add("@IPAddress", SqlDbType.NVarChar, 50, ParameterDirection.Input, user.IPAddress);
                dataAccess.Add("@ResponseCode", SqlDbType.Int, ParameterDirection.Output);

                // If the procedure returns several rows, each row overwrites the same keys, so the
                // values from the last row read are the ones returned.
                var reader = dataAccess.ExecuteReader(CommandBehavior.Default);
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        jObject["ContactID"] = reader["ContactID"].ToString();
                        // The stored UserStatus value is converted to the Status enum, and the
                        // enum's name is stored rather than its number.
                        jObject["Status"] = reader["UserStatus"].ToEnum<Status>().ToString();
                        jObject["CompanyReference"] = reader["CompanyReference"].ToString();
                        jObject["ContactReference"] = reader["ContactReference"].ToString();
                    }
                }
                // ADO.NET fills output parameters only after the reader is closed, so this close
                // must come before @ResponseCode is read.
                reader.Close();

                // Code is present even when no rows came back, so a failed login still returns a
                // JObject that carries only Code.
                jObject["Code"] = dataAccess.data<string>("@ResponseCode");

                return Task.FromResult(jObject);
            }
        }
        public Task<int> CompanySwitch(CompanySwitcher companySwitcher)
        {
            using (DataManager dataAccess = new DataManager(this.SPNameUserCompanySwitch, this.ConnectionString))
            {
                dataAccess.Add("@CurrentCompanyReference", SqlDbType.UniqueIdentifier, ParameterDirection.Input, companySwitcher.CurrentCompany.CompanyReference);
                dataAccess.Add("@CurrentContactReference", SqlDbType.UniqueIdentifier, ParameterDirection.Input, companySwitcher.CurrentCompany.ContactReference);
                dataAccess.Add("@SwitchCompanyReference", SqlDbType.UniqueIdentifier, ParameterDirection.Input, companySwitcher.CompanyToSwitch.CompanyReference);
                dataAccess.Add("@SwitchContactReference", SqlDbType.UniqueIdentifier, ParameterDirection.Input, companySwitcher.CompanyToSwitch.ContactReference);
                dataAccess.Add("@ResponseCode", SqlDbType.Int, ParameterDirection.Output);

                dataAccess.ExecuteNonQuery();

                return Task.FromResult(dataAccess.data<int>("@ResponseCode"));
            }
        }
        /// <summary>
        /// Optional fields pass through the null handlers, so a ContactId of 0 and blank references
        /// are stored as NULL rather than as 0 or an empty GUID.
        /// </summary>
        public Task<int> AddUser(User user)
        {
            using (DataManager dataAccess = new DataManager(this.SPNameUserAdd, this.ConnectionString))
            {
                dataAccess.Add("@Login", SqlDbType.NVarChar, 50, ParameterDirection.Input, user.Login);
                dataAccess.Add("@Password", SqlDbType.NVarChar, 128, ParameterDirection.Input, user.Password);
                dataAccess.Add("@ContactId", SqlDbType.Int, ParameterDirection.Input, IntNullHandler(user.ContactId));
                // A reference that is not blank but is not a valid GUID string makes new Guid
                // throw a FormatException before anything is executed.
                dataAccess.Add("@CompanyReference", SqlDbType.UniqueIdentifier, ParameterDirection.Input, GuidNullHandler(user.CompanyReference));
                dataAccess.Add("@ContactReference", SqlDbType.UniqueIdentifier, ParameterDirection.Input, GuidNullHandler(user.ContactReference));
                dataAccess.Add("@ActivityBy", SqlDbType.VarChar, 36, ParameterDirection.Input, user.ActivityBy);
                dataAccess.Add("@ActivityFrom", SqlDbType.VarChar, 16, ParameterDirection.Input, user.ActivityFrom);
                dataAccess.Add("@ResponseCode", SqlDbType.Int, ParameterDirection.Output);

                dataAccess.ExecuteNonQuery();

                return Task.FromResult(dataAccess.data<int>("@ResponseCode"));
            }
        }
        /// <summary>
        /// Writes one log row per REST call, with no output parameter and no result returned.
        /// </summary>
        public void LogData(string url, string request, IRestResponse response)
        {
            using (DataManager dataAccess = new DataManager(this.SPNameLogApiAdd, this.ConnectionString))
            {
                dataAccess.Add("@Url", SqlDbType.VarChar, 2000, ParameterDirection.Input, url);
                // A size of -1 declares the column as varchar(max), so request and response bodies
                // are not cut to a fixed length.
                dataAccess.Add("@Request", SqlDbType.VarChar, -1, ParameterDirection.Input, request);
                dataAccess.Add("@Response", SqlDbType.VarChar, -1, ParameterDirection.Input, response.Content);
                dataAccess.Add("@ErrorMessage", SqlDbType.VarChar, 1000, ParameterDirection.Input, response.ErrorMessage);
                // The HTTP status enum is stored as its number, for example NotFound becomes 404.
                dataAccess.Add("@Code", SqlDbType.Int, ParameterDirection.Input, (int)response.StatusCode);

                dataAccess.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Unlike AddUser, this method uses no null handlers: ContactId is sent as it is, and new
        /// Guid throws if CompanyReference or ContactReference is null or not a GUID string.
        /// </summary>
        public Task<int> EditUser(User user)
        {

            using (DataManager dataAccess = new DataManager(this.SPNameUserEdit, this.ConnectionString))
            {
                dataAccess.Add("@Login", SqlDbType.NVarChar, 50, ParameterDirection.Input, user.Login);
                dataAccess.Add("@ContactId", SqlDbType.Int, ParameterDirection.Input, user.ContactId);
                dataAccess.Add("@CompanyReference", SqlDbType.UniqueIdentifier, ParameterDirection.Input, new Guid(user.CompanyReference));
                dataAccess.Add("@ContactReference", SqlDbType.UniqueIdentifier, ParameterDirection.Input, new Guid(user.ContactReference));
                dataAccess.Add("@ActivityBy", SqlDbType.VarChar, 36, ParameterDirection.Input, user.ActivityBy);
                dataAccess.Add("@ActivityFrom", SqlDbType.VarChar, 16, ParameterDirection.Input, user.ActivityFrom);
                dataAccess.Add("@ResponseCode", SqlDbType.Int, ParameterDirection.Output);

                dataAccess.ExecuteNonQuery();

                return Task.FromResult(dataAccess.data<int>("@ResponseCode"));
            }
        }
        public Task<int> UpdateUserStatus(User user, string activityBy, string activityFrom)
        {
            using (DataManager dataAccess = new DataManager(this.SPNameUserStatusUpdate, this.ConnectionString))
            {
                // ContactReference is sent here as an NVarChar string, not as a UniqueIdentifier
                // as it is in the other methods.
                dataAccess.Add("@ContactReference", SqlDbType.NVarChar, 50, ParameterDirection.Input, user.ContactReference);
                // Status is cast to byte to match the TinyInt parameter.
                dataAccess.Add("@Status", SqlDbType.TinyInt, ParameterDirection.Input, (byte)user.Status);
                dataAccess.Add("@ActivityBy", SqlDbType.VarChar, 36, ParameterDirection.Input, activityBy);
                dataAccess.Add("@ActivityFrom", SqlDbType.VarChar, 16, ParameterDirection.Input, activityFrom);
                dataAccess.Add("@ResponseCode", SqlDbType.Int, ParameterDirection.Output);

                dataAccess.ExecuteNonQuery();

                return Task.FromResult(dataAccess.data<int>("@ResponseCode"));
            }
        }
        public Task<int> ChangePassword(User user)
        {

            using (DataManager dataAccess = new DataManager(this.SpNameUserChangePassword, this.ConnectionString))
            {
                // Login, old password and reset key may each be blank and then go through as NULL,
                // so the procedure receives whichever of the old password or the reset key was
                // supplied.
                dataAccess.Add("@Login", SqlDbType.NVarChar, 50, ParameterDirection.Input, StringNullHandler(user.Login));
                dataAccess.Add("@Password", SqlDbType.NVarChar, 128, ParameterDirection.Input, user.NewPassword);
                dataAccess.Add("@OldPassword", SqlDbType.NVarChar, 128, ParameterDirection.Input, StringNullHandler(user.Password));
                dataAccess.Add("@ResetKey", SqlDbType.NVarChar, 20, ParameterDirection.Input, StringNullHandler(user.ResetKey));
                dataAccess.Add("@ActivityBy", SqlDbType.VarChar, 36, ParameterDirection.Input, user.ActivityBy);
                dataAccess.Add("@ActivityFrom", SqlDbType.VarChar, 16, ParameterDirection.Input, user.ActivityFrom);
                dataAccess.Add("@ResponseCode", SqlDbType.Int, ParameterDirection.Output);

                dataAccess.ExecuteNonQuery();

                // The result is taken from DataManager.ReturnValue; the bound @ResponseCode output
                // is not read here.
                return Task.FromResult(dataAccess.ReturnValue);
            }
        }
        /// <summary>
        /// Asks the procedure to record a reset request for the login and returns the reset key it
        /// generates, wrapped in an ApiResponse.
        /// </summary>
        public Task<ApiResponse> ResetPasswordRequestAddEdit(User user)
        {
            ApiResponse apiResponse = new ApiResponse();

            using (DataManager dataAccess = new DataManager(this.SpNameResetPasswordRequestAdd, this.ConnectionString))
            {
                dataAccess.Add("@Login", SqlDbType.NVarChar, 50, ParameterDirection.Input, user.Login);
                dataAccess.Add("@ActivityFrom", SqlDbType.VarChar, 16, ParameterDirection.Input, user.ActivityFrom);
                dataAccess.Add("@ActivityBy", SqlDbType.VarChar, 36, ParameterDirection.Input, user.ActivityBy);
                dataAccess.Add("@ResetKey", SqlDbType.NVarChar, 20, ParameterDirection.Output);

                dataAccess.ExecuteNonQuery();

                // Response is filled only when the procedure returned a key; otherwise it keeps
                // its default value and only Code is meaningful.
                if (dataAccess.data<string>("@ResetKey") != null)
                {
                    apiResponse.Response = JObject.FromObject(new { Resetkey = dataAccess.data<string>("@ResetKey"), });
                }

                // Code comes from ReturnValue, because this procedure has no @ResponseCode output.
                apiResponse.Code = dataAccess.ReturnValue;

                return Task.FromResult(apiResponse);
            }
        }
        /// <summary>
        /// This Method will make decision to insert null value to the respective data base if need based on user input.
        /// </summary>
        /// <param name="instance">The object of the guid type.</param>
        /// <returns>This Method will return objetct which decides to make null or object to the data access layer base on user input..</returns>
        private object GuidNullHandler(string instance)
        {
            // Whitespace-only input counts as missing, for example "   " gives DBNull, while a
            // GUID string gives a Guid value.
            if (!string.IsNullOrWhiteSpace(instance))
                return new Guid(instance);
            else
                return DBNull.Value;
        }
        /// <summary>
        /// This Method will make decision to insert null value to the respective data base if need based on user input.
        /// </summary>
        /// <param name="instance">The string value.</param>
        /// <returns>This Method will return objetct which decides to make null or object to the data access layer base on user input..</returns>
        private object StringNullHandler(string instance)
        {
            // Blank or whitespace text becomes DBNull; any other text is passed through without
            // changes.
            if (!string.IsNullOrWhiteSpace(instance))
                return instance;
            else
                return DBNull.Value;
        }
        /// <summary>
        /// This Method will make decision to insert null value to the respective data base if need based on user input.
        /// </summary>
        /// <param name="instance">The integer value.</param>
        /// <returns>This Method will return objetct which decides to make null or object to the data access layer base on user input..</returns>
        private object IntNullHandler(int instance)
        {
            // Only positive values are kept, so 42 stays 42 while 0 or -1 becomes DBNull.
            if (instance > 0)
                return instance;
            else
                return DBNull.Value;
        }

    }
}
