using System;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Model;
using Newtonsoft.Json.Linq;

namespace Talratix.ViewModel
{
    /// <summary>
    /// The login screens: asks the cloud for the account's next step by email, then logs in with the
    /// password (DataBroker.LoginAsync stores the session and token) and hands on to the app's
    /// login-success handling; or starts a new account.
    /// </summary>
    internal class LoginViewModel : ConnectedViewModel
    {
        private static readonly string[] LocalBluetoothProtocols = { "com.dalvadex.bluetoothgatt", "com.dalvadex.bluetoothspp" };

        public EmailViewModel EmailHolder { get; } = new EmailViewModel();
        public PasswordViewModel Password { get; } = new PasswordViewModel();
        private bool _passwordAsked;

        public bool PerformEmailValidation()
        {
            EmailHolder.Validate(EmailHolder.Value ?? "");
            return EmailHolder.IsValidAndNotEmpty;
        }

        /// <summary>
        /// Null when a cloud call failed (ErrorSummary tells why).
        /// </summary>
        public async Task<LoginResult> TryLoginAsync(bool tosAccepted, CancellationToken ctoken)
        {
            ErrorSummary = null;
            var status = await DataBroker.GetAccountStatusWithEmailAsync(EmailHolder.Value, DefaultErrorHandler, ctoken, true);
            if (!status.Succeeded)
                return null;

            var account = status.Data;
            if (account.NotAllowedUser)
                return new LoginResult { NotInvited = account.NotAllowedReasonNotInvited, AccountDisabled = account.NotAllowedReasonDisabled };
            if (account.FirstTimeUser)
                return new LoginResult { NeedCompleteAccount = true };
            if (string.IsNullOrEmpty(Password.Value))
            {
                // Asked once already: the empty field shows its own error.
                if (_passwordAsked)
                    Password.Validate("");
                _passwordAsked = true;
                return new LoginResult { NeedPassword = true };
            }
            if (!account.TermsAgreed && !tosAccepted)
                return new LoginResult { NeedTOSAccepted = true };

            var args = new LoginArgs
            {
                Email = EmailHolder.Value,
                Password = Password.Value,
                TermsAgreed = true,
                SessionName = AppContext.PlatformApp.GetDeviceMakeAndModel(),
                HwId = Util.CurrentMachineHwId(),
                Platform = AppContext.PlatformApp.GetPlatform()
            };
            var login = await DataBroker.LoginAsync(args, DefaultErrorHandler, ctoken);
            if (!login.Succeeded)
                return null;

            AppContext.PlatformApp.HandleLoginSuccess();
            return new LoginResult { LoginSuccess = true };
        }

        /// <summary>
        /// Starts the sign-up of EmailHolder's address; the session returned carries the token the
        /// verification steps use. Null on failure.
        /// </summary>
        public async Task<Session> CreateNewAccountAsync(string phone, CancellationToken ctoken)
        {
            ErrorSummary = null;
            var result = await DataBroker.CreateAccountAsync(EmailHolder.Value, phone, AppContext.PlatformApp.GetDeviceMakeAndModel(),
                Util.CurrentMachineHwId(), AppContext.PlatformApp.GetPlatform(), AppContext.PlatformApp.GetCountryCode(),
                DefaultErrorHandler, ctoken);
            return result.Succeeded ? result.Data : null;
        }

        /// <summary>
        /// Turns on the Bluetooth protocols of this phone's own bridge once the location permission
        /// they need is granted; failures are logged only.
        /// </summary>
        public static async Task ConfigureLocalBluetoothProtocolsAsync()
        {
            var bridgeName = AppContext.DataModel.LocalBridgeName();
            if (bridgeName == null)
                return;
            foreach (var protocolId in LocalBluetoothProtocols)
            {
                try
                {
                    await AppContext.AsyncClient.ConfigureProtocolAsync(bridgeName, protocolId, new JObject(), AppContext.LogoutToken);
                }
                catch (Exception ex)
                {
                    Util.LogEx(ex);
                }
            }
        }
    }
}
