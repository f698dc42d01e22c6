/*
 * Interprets a server reply about an account. The constructor pulls the next login step, a reason
 * and the terms flag from the JSON, and the boolean properties compare those strings against fixed
 * values so that callers can branch on them.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class AccountStatus
    {
        private const string NextStepKey = "nextStep";
        private const string ReasonKey = "reason";
        private const string TermsAgreedKey = "termsAgreed";
        private const string NotAllowed = "notAllowed";
        private const string CompleteAccount = "completeAccount";
        private const string Login = "login";
        private const string ReasonNotInvited = "notInvited";
        private const string ReasonDisabled = "disabled";

        public string NextLoginStep { get; set; }
        public string Reason { get; set; }
        /// <summary>
        /// Computed on every read, so assigning NextLoginStep later changes this and the two flags
        /// below; for example a step of completeAccount makes this true and the other two false.
        /// </summary>
        public bool FirstTimeUser => this.NextLoginStep == CompleteAccount;
        public bool CompleteUser => this.NextLoginStep == Login;
        public bool NotAllowedUser => this.NextLoginStep == NotAllowed;
        public bool NotAllowedReasonNotInvited => Reason == ReasonNotInvited;
        public bool NotAllowedReasonDisabled => Reason == ReasonDisabled;
        public bool TermsAgreed { get; }
        /// <summary>
        /// Starts true and the constructor does not touch it, so only outside code can clear it.
        /// </summary>
        public bool IsValid { get; set; } = true;

        public AccountStatus(JObject json)
        {
            this.NextLoginStep = json.StringOrEmpty(NextStepKey);
            this.Reason = json.StringOrEmpty(ReasonKey);
            this.TermsAgreed = json.BoolOrDefault(TermsAgreedKey, false);
        }
    }
}
