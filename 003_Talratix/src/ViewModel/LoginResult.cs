namespace Talratix.ViewModel
{
    /// <summary>
    /// Outcome of LoginViewModel.TryLoginAsync: either LoginSuccess, or the one next step the login
    /// screen must take.
    /// </summary>
    internal class LoginResult
    {
        public bool LoginSuccess { get; set; }
        public bool NeedPassword { get; set; }
        public bool NotInvited { get; set; }
        public bool AccountDisabled { get; set; }
        public bool NeedTOSAccepted { get; set; }
        public bool NeedCompleteAccount { get; set; }
    }
}
