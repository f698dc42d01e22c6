using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// The Auth endpoints: each call goes through ApiClient.CallAsync, which derives verb and path
    /// from the API and method names (README, "Cloud REST scheme").
    /// </summary>
    internal class AuthV3Api : IAuthV3Api
    {
        /// <summary>
        /// Every call in this class passes this name to CallAsync, and each call's method name
        /// comes from nameof. Renaming a method therefore changes the string CallAsync receives.
        /// </summary>
        const string Api = "Auth";

        public Configuration Configuration { get; private set; }

        /// <summary>
        /// The configuration is stored without a null check. ApiClient is looked up on it at every
        /// call.
        /// </summary>
        public AuthV3Api(Configuration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// This call sends neither a body nor pairs. It and the other authorization-only calls
        /// differ from each other only in the method name passed through nameof.
        /// </summary>
        public Task<ApiResponse<object>> AgreeToTermsAsyncWithHttpInfo(string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(AgreeToTermsAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate);

        /// <summary>
        /// _params is typed object and is passed on as the body, so no shape is enforced here. The
        /// other Change calls, CompleteAccount, PutNotificationSettings and SendVerificationCodes
        /// follow the same pattern.
        /// </summary>
        public Task<ApiResponse<object>> ChangeEmailAsyncWithHttpInfo(object _params, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(ChangeEmailAsyncWithHttpInfo), authorization, _params, cancellationToken, invalidate);

        public Task<ApiResponse<object>> ChangePasswordAsyncWithHttpInfo(object _params, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(ChangePasswordAsyncWithHttpInfo), authorization, _params, cancellationToken, invalidate);

        public Task<ApiResponse<object>> ChangePhoneAsyncWithHttpInfo(object _params, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(ChangePhoneAsyncWithHttpInfo), authorization, _params, cancellationToken, invalidate);

        public Task<ApiResponse<object>> ChangeTimeZoneAsyncWithHttpInfo(object _params, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(ChangeTimeZoneAsyncWithHttpInfo), authorization, _params, cancellationToken, invalidate);

        public Task<ApiResponse<object>> CompleteAccountAsyncWithHttpInfo(object _params, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(CompleteAccountAsyncWithHttpInfo), authorization, _params, cancellationToken, invalidate);

        /// <summary>
        /// StartInitiation and CompleteInitiation send the same arguments and differ only in the
        /// method name.
        /// </summary>
        public Task<ApiResponse<object>> CompleteInitiationAsyncWithHttpInfo(string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(CompleteInitiationAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate);

        /// <summary>
        /// This method has no authorization parameter and always passes null in that slot. Only
        /// _params is sent.
        /// </summary>
        public Task<ApiResponse<object>> CreateAccountAsyncWithHttpInfo(object _params, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(CreateAccountAsyncWithHttpInfo), null, _params, cancellationToken, invalidate);

        /// <summary>
        /// Like CreateAccount, this call always passes null authorization and sends _params as the
        /// body.
        /// </summary>
        public Task<ApiResponse<object>> GenerateTempPasswordAsyncWithHttpInfo(object _params, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GenerateTempPasswordAsyncWithHttpInfo), null, _params, cancellationToken, invalidate);

        public Task<ApiResponse<object>> GetNotificationSettingsAsyncWithHttpInfo(string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetNotificationSettingsAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate);

        public Task<ApiResponse<object>> GetUserAccountInfoAsyncWithHttpInfo(string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetUserAccountInfoAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate);

        /// <summary>
        /// This call always passes null authorization, so any credentials must be inside _params.
        /// </summary>
        public Task<ApiResponse<object>> LoginAsyncWithHttpInfo(object _params, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(LoginAsyncWithHttpInfo), null, _params, cancellationToken, invalidate);

        /// <summary>
        /// Unlike Login, this call takes authorization and sends no body.
        /// </summary>
        public Task<ApiResponse<object>> LoginRotateAsyncWithHttpInfo(string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(LoginRotateAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate);

        public Task<ApiResponse<object>> PutNotificationSettingsAsyncWithHttpInfo(object _params, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(PutNotificationSettingsAsyncWithHttpInfo), authorization, _params, cancellationToken, invalidate);

        public Task<ApiResponse<object>> RequestPersonalDataAsyncWithHttpInfo(string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(RequestPersonalDataAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate);

        /// <summary>
        /// This call always passes null authorization, and _params is the whole request.
        /// </summary>
        public Task<ApiResponse<object>> ResetPasswordAsyncWithHttpInfo(object _params, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(ResetPasswordAsyncWithHttpInfo), null, _params, cancellationToken, invalidate);

        public Task<ApiResponse<object>> SendVerificationCodesAsyncWithHttpInfo(object _params, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(SendVerificationCodesAsyncWithHttpInfo), authorization, _params, cancellationToken, invalidate);

        public Task<ApiResponse<object>> StartInitiationAsyncWithHttpInfo(string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(StartInitiationAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate);
    }
}
