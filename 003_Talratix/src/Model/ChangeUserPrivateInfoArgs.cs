using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    /// <summary>
    /// Body of the account changes (email, password, phone, time zone, password reset). Only the
    /// members that were set are written.
    /// </summary>
    internal class ChangeUserPrivateInfoArgs
    {
        private const string EmailAddressKey = "email";
        private const string NewPasswordKey = "newPassword";
        private const string TempPasswordKey = "tempPassword";
        private const string PhoneNumberKey = "phone";
        private const string EmailVerificationCodeKey = "emailVerificationCode";
        private const string SecondEmailVerificationCodeKey = "secondEmailVerificationCode";
        private const string PhoneVerificationCodeKey = "phoneVerificationCode";
        private const string TimeZoneKey = "timeZone";

        public string EmailAddress { get; set; }
        public string NewPassword { get; set; }
        public string TempPassword { get; set; }
        public string PhoneNumber { get; set; }
        public string EmailVerificationCode { get; set; }
        public string SecondEmailVerificationCode { get; set; }
        public string PhoneVerificationCode { get; set; }
        public TimeZoneData TimeZone { get; set; }

        public JObject ToJson()
        {
            var json = new JObject();
            // Null members are left out of the body entirely, not sent as JSON null; an empty
            // string is still written.
            void Put(string key, string value) { if (value != null) json[key] = value; }
            Put(EmailAddressKey, EmailAddress);
            Put(NewPasswordKey, NewPassword);
            Put(TempPasswordKey, TempPassword);
            Put(PhoneNumberKey, PhoneNumber);
            Put(EmailVerificationCodeKey, EmailVerificationCode);
            Put(SecondEmailVerificationCodeKey, SecondEmailVerificationCode);
            Put(PhoneVerificationCodeKey, PhoneVerificationCode);
            // The time zone is sent as its TimeZoneInfo Id. With no TimeZone set, the key is
            // omitted.
            Put(TimeZoneKey, TimeZone?.TimeZoneInfo.Id);
            return json;
        }
    }
}
