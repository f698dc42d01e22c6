/*
 * Gathers the values for a login request, which the caller sets through public setters, and turns
 * them into the request JSON with ToJson.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class LoginArgs
    {
        private const string EmailKey = "email";
        private const string PasswordKey = "password";
        private const string PlatformKey = "platform";
        private const string TermsAgreedKey = "termsAgreed";
        private const string SessionNameKey = "sessionName";
        private const string HwIdKey = "hwId";

        public string Email { get; set; }
        public string Password { get; set; }
        public bool TermsAgreed { get; set; }
        public string SessionName { get; set; }
        public JObject HwId { get; set; }
        public string Platform { get; set; }

        public JObject ToJson()
        {
            // All six properties are written on each call; HwId is nested as an object under hwId,
            // and TermsAgreed is written as a JSON boolean.
            return new JObject
            {
                [EmailKey] = Email,
                [PasswordKey] = Password,
                [TermsAgreedKey] = TermsAgreed,
                [SessionNameKey] = SessionName,
                [HwIdKey] = HwId,
                [PlatformKey] = Platform
            };
        }
    }
}
