/*
 * Runs the account-change flows: forgotten password, changed password, email, phone, time zone,
 * and finishing a new account. It keeps child input view models, validates them, asks DataBroker
 * to send verification codes, and then submits the change with those codes. The constructor fixes
 * the flow through Types and wires the child holders' change notifications so the derived enable
 * flags refresh. The usual call order is a Send...CodesAsync method, which sets
 * VerificationCodesSent and SecurityCodeTarget, then the matching change method, which revalidates
 * the codes and submits them. SecurityCodeTarget drives the title and description text, and
 * initialization of the time zone flow builds the sorted list the user picks from.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talratix.ViewModel
{
	class ChangeAccountInfoViewModel : ConnectedViewModel
	{
		/// <summary>
		/// Set once by the constructor through the read-only Type property. The Type... flags and
		/// the branches in ChangePasswordAsync test it.
		/// </summary>
		public enum Types 
		{
			ForgotPassword,
			ChangePassword,
			ChangeEmail,
			ChangePhone,
			ChangeTimeZone,
			CompleteAccount
		}

		/// <summary>
		/// The send methods set Email or Phone. Only SetCompletionVerificationCodesSent ever sets
		/// EmailAndPhone.
		/// </summary>
		public enum VerificationCodeTarget
		{
			None, //verification codes haven't been sent yet
			Email,
			Phone,
			EmailAndPhone
		}

		bool verificationCodesSent;
		/// <summary>
		/// Filled only by InitInternalAsync in the ChangeTimeZone flow. PopulateTimeZoneList reads
		/// its TimeZoneInfo, so it must be set before that method runs.
		/// </summary>
		TimeZoneData userTimeZoneData;
		VerificationCodeTarget _securityCodeTarget = VerificationCodeTarget.None;
		TimeZoneData selectedTimeZone;

		public Types Type { get; }
		public string CurrentUserEmail => AppContext.CurrentUserEmail;
		public bool TypeForgotPassword => Type == Types.ForgotPassword;
		public bool TypeChangePassword => Type == Types.ChangePassword;
		public bool TypeCompleteAccount => Type == Types.CompleteAccount;
		public bool TypeChangeTimeZone => Type == Types.ChangeTimeZone;
		public EmailViewModel EmailHolder { get; } = new EmailViewModel();
		public FullNameViewModel FullNameHolder { get; } = new FullNameViewModel();
		public PhoneNumberViewModel PhoneNumberHolder { get; } = new PhoneNumberViewModel();
		/// <summary>
		/// The two code holders stand for different channels depending on the flow.
		/// ChangeEmailAsync sends VerificationCodeHolder as the email code, while
		/// ChangePhoneNumberAsync sends it as the phone code and sends SecurityCodeHolder as the
		/// email code.
		/// </summary>
		public VerificationCodeViewModel SecurityCodeHolder { get; } = new VerificationCodeViewModel();
		public VerificationCodeViewModel VerificationCodeHolder { get; } = new VerificationCodeViewModel();
		public PasswordViewModel PasswordHolder { get; } = new PasswordViewModel();
		/// <summary>
		/// Reads the current validity state only and runs no validation. For that reason
		/// ChangePasswordAsync calls Validate on each holder before testing this.
		/// </summary>
		public bool ChangePasswordValid
		{
			get
			{
				return VerificationCodeHolder.IsValidAndNotEmpty && PasswordHolder.IsValidAndNotEmpty &&
				PasswordHolder.PasswordConfirmHolder.IsValidAndNotEmpty;
	    	}
		}

		/// <summary>
		/// Raises PropertyChanged on every set, even when the value does not change.
		/// </summary>
		public bool VerificationCodesSent
		{
			get { return verificationCodesSent; }
			set { verificationCodesSent = value; OnPropertyChanged(); }
		}

		/// <summary>
		/// The phone uses IsValid rather than IsValidAndNotEmpty, so it may stay blank. The
		/// constructor also sets EmptyPhoneNumberOkay for this flow.
		/// </summary>
		public bool CreateAccountButtonEnabledStepOne => TypeCompleteAccount &&
												EmailHolder.IsValidAndNotEmpty &&
												FullNameHolder.IsValidAndNotEmpty &&
												PasswordHolder.IsValidAndNotEmpty &&
												PasswordHolder.PasswordConfirmHolder.IsValidAndNotEmpty &&
												PhoneNumberHolder.IsValid;

		/// <summary>
		/// Adds the codes on top of step one: the verification code is always required, and the
		/// security code only when a phone was entered. Example: with PhoneNumberHolder.Value null
		/// or "", the parenthesised test is already true, so only VerificationCodeHolder matters.
		/// </summary>
		public bool CreateAccountButtonEnabledStepTwo => CreateAccountButtonEnabledStepOne &&
												VerificationCodeHolder.IsValidAndNotEmpty &&
												(string.IsNullOrEmpty(PhoneNumberHolder.Value) || SecurityCodeHolder.IsValidAndNotEmpty);

		public ChangeAccountInfoViewModel(Types type)
		{
			Type = type;

			// These flows start with the signed-in user's email already filled in.
			if (TypeChangePassword || TypeCompleteAccount)
			{
				EmailHolder.Value = AppContext.CurrentUserEmail;
			}
			if (TypeCompleteAccount)
			{
				PhoneNumberHolder.EmptyPhoneNumberOkay = true;
			}

			// Each child change re-raises the three derived flags. They are computed getters with
			// no backing field, so nothing else would notify bindings about them.
			void Child_PropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				OnPropertyChanged(nameof(ChangePasswordValid));

				OnPropertyChanged(nameof(CreateAccountButtonEnabledStepOne));
				OnPropertyChanged(nameof(CreateAccountButtonEnabledStepTwo));
			}

			// all the child holders need to notify when they change
			EmailHolder.PropertyChanged += Child_PropertyChanged;
			PhoneNumberHolder.PropertyChanged += Child_PropertyChanged;
			VerificationCodeHolder.PropertyChanged += Child_PropertyChanged;
			PasswordHolder.PropertyChanged += Child_PropertyChanged;
			PasswordHolder.PasswordConfirmHolder.PropertyChanged += Child_PropertyChanged;
			FullNameHolder.PropertyChanged += Child_PropertyChanged;

			VerificationCodeHolder.PropertyChanged += Child_PropertyChanged;
			SecurityCodeHolder.PropertyChanged += Child_PropertyChanged;
		}

		/// <summary>
		/// Fills in the new-account fields and writes the password into both the password and its
		/// confirmation, so the match check passes. The single-argument constructor runs first, so
		/// the handlers are attached before these assignments.
		/// </summary>
		public ChangeAccountInfoViewModel(Types type, string email, string fullName, string password, string phoneNumber = null)
			: this(type)
		{
			EmailHolder.Value = email;
			FullNameHolder.Value = fullName;
			PasswordHolder.Value = password;
			PasswordHolder.PasswordConfirmHolder.Value = password;
			PhoneNumberHolder.Value = phoneNumber;
		}

		/// <summary>
		/// Only ChangeTimeZone needs remote data; every other flow returns true at once. This call
		/// passes true for the invalidate parameter, while GetValidPhoneAsync passes false. If
		/// loading fails, the device's local zone id is used as the user's zone and initialization
		/// still reports success.
		/// </summary>
		protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
		{
			if (!TypeChangeTimeZone)
			{
				return true;
			}

			var loadResult = await DataBroker.GetAccountInfoAsync(DefaultErrorHandler, cancellationToken, true);
			string timezoneString = loadResult.Succeeded ? loadResult.Data.UserTimeZone : TimeZoneInfo.Local.Id;
            userTimeZoneData = TimeZoneData.GetFromZoneId(timezoneString);

			PopulateTimeZoneList();

			return true;
		}

		/// <summary>
		/// A null value is validated as an empty string. Because IsValid is returned, whether an
		/// empty email passes depends on EmailHolder's own rules.
		/// </summary>
		public bool IsEmailValid()
		{
	        EmailHolder.Validate(EmailHolder.Value ?? "");
			return EmailHolder.IsValid;
		}

		/// <summary>
		/// Unlike the email check, an empty name fails here because IsValidAndNotEmpty is used.
		/// </summary>
		public bool IsFullNameValid()
		{
	        FullNameHolder.Validate(FullNameHolder.Value ?? "");
			return FullNameHolder.IsValidAndNotEmpty;
		}

		/// <summary>
		/// Both the password and its confirmation are validated before either result is read, so
		/// both fields get up-to-date error states.
		/// </summary>
		public bool IsPasswordValid()
		{
	        PasswordHolder.Validate(PasswordHolder.Value ?? "");
	        PasswordHolder.PasswordConfirmHolder.Validate(PasswordHolder.PasswordConfirmHolder.Value ?? "");
			return PasswordHolder.IsValidAndNotEmpty && PasswordHolder.PasswordConfirmHolder.IsValidAndNotEmpty;
		}

		/// <summary>
		/// Passes the raw value, null included, and returns IsValid, so a blank phone can pass.
		/// </summary>
		public bool IsPhoneValid()
		{
	        PhoneNumberHolder.Validate(PhoneNumberHolder.Value);
			return PhoneNumberHolder.IsValid;
		}

		/// <summary>
		/// This is the first step of the forgotten-password flow. The server reports where it sent
		/// the temporary code as "email" or "phone", which maps to SecurityCodeTarget. Any other
		/// value leaves the target unchanged, yet the method still returns true.
		/// </summary>
		public async Task<bool> GenerateTempPasswordAsync(CancellationToken ctoken)
		{
		    if (!IsEmailValid())
		    {
		        return false;
		    }

			var result = 
				await DataBroker.GenerateTempPasswordAsync(EmailHolder.Value, DefaultErrorHandler, ctoken);
			if (result.Succeeded)
			{
				VerificationCodesSent = true;

				if (result.Data.Recipient == "email")
				{
					SecurityCodeTarget = VerificationCodeTarget.Email;
				}
				else if (result.Data.Recipient == "phone")
				{
					SecurityCodeTarget = VerificationCodeTarget.Phone;
				}
				else
				{
					DebugAlert.Fail("Unknown recipient for temp password code: " + result.Data.Recipient);
				}
			}
			return result.Succeeded;
		}

		/// <summary>
		/// Codes go to the email on file and to the new phone in E.164 form. The target is still
		/// set to Email, so the page shows the emailed text.
		/// </summary>
		public async Task<bool> SendChangePhoneCodesAsync(CancellationToken ctoken)
		{
			var recipients = new JArray();
			var jsonObject = new JObject { ["recipients"] = recipients };

			recipients.Add(new JObject { ["email"] = "onfile" });
			recipients.Add(new JObject { ["phone"] = PhoneNumberHolder.GetE164Number() });

			var result = await DataBroker.SendVerificationCodesAsync(jsonObject, DefaultErrorHandler, ctoken);
			if (result.Succeeded)
			{
				VerificationCodesSent = true;
				SecurityCodeTarget = VerificationCodeTarget.Email;
			}
			return result.Succeeded;
		}

		/// <summary>
		/// Only the email on file receives a code. RemovePhoneNumberAsync later submits that code
		/// as EmailVerificationCode.
		/// </summary>
		public async Task<bool> SendRemovePhoneCodesAsync(CancellationToken ctoken)
		{
			string json = @"{""recipients"": [{ ""email"": ""onfile""}]}";

			var result = await DataBroker.SendVerificationCodesAsync(JObject.Parse(json), DefaultErrorHandler, ctoken);
			if (result.Succeeded)
			{
				VerificationCodesSent = true;
				SecurityCodeTarget = VerificationCodeTarget.Email;
			}
			return result.Succeeded;
		}

		/// <summary>
		/// With a valid phone on file, codes go to the new email and to that phone. Without one,
		/// they go to the email on file and the new email. If account info cannot be read, the
		/// method returns before anything is sent.
		/// </summary>
		public async Task<bool> SendChangeEmailCodesAsync(CancellationToken ctoken)
		{
			if (!IsEmailValid())
			{
				return false;
			}

			string JsonWithoutPhone = @"{""recipients"": [
                { ""email"": ""onfile"" },
                {""email"": """ + EmailHolder.Value + @""" }]}";

			string JsonWithPhone = @"{""recipients"": [
                { ""email"": """ + EmailHolder.Value + @""" },
                { ""phone"": ""onfile"" }]}";

			string json = null;
			var getPhoneResult = await GetValidPhoneAsync(ctoken);
			if (!getPhoneResult.Success)
			{
				return false;
			}
			var hasPhoneNumber = getPhoneResult.Data != null;
			if (hasPhoneNumber)
			{
				json = JsonWithPhone;
				// Keeps the account's phone so VerificationCodeSentToDesc can show its last four
				// digits.
				PhoneNumberHolder.Value = getPhoneResult.Data;
			}
			else
			{
				json = JsonWithoutPhone;
			}


			var result = await DataBroker.SendVerificationCodesAsync(
													JObject.Parse(json), DefaultErrorHandler, ctoken);
			if (result.Succeeded)
			{
				VerificationCodesSent = true;
				SecurityCodeTarget = hasPhoneNumber ? VerificationCodeTarget.Phone : VerificationCodeTarget.Email;
			}
			return result.Succeeded;
		}

	    public async Task<bool> SendCompleteAccountCodesAsync(CancellationToken ctoken, Session newSession)
	    {
	        if (!IsEmailValid())
	        {
	            return false;
	        }

	        var recipients = new JArray();
		    var jObject = new JObject {["recipients"] = recipients};
		    
			recipients.Add(new JObject { ["email"] = "onfile" });
            // A null or empty phone adds no phone recipient, while an entered one must be valid or
            // nothing is sent.
            if (!string.IsNullOrEmpty(PhoneNumberHolder.Value))
            {
				PhoneNumberHolder.Validate(PhoneNumberHolder.Value);
                if (!PhoneNumberHolder.IsValid)
                {
                    return false;
                }
                // The phone is added as entered, not converted with GetE164Number as
                // SendChangePhoneCodesAsync does.
                recipients.Add(new JObject { ["phone"] = PhoneNumberHolder.Value });
            }

            var result = await DataBroker.SendCompleteAccountCodesAsync(jObject, newSession, DefaultErrorHandler, ctoken);
	        if (result.Succeeded)
	        {
	            VerificationCodesSent = true;
	            // The target is Email even when a phone recipient was added.
	            // SetCompletionVerificationCodesSent is the method that sets EmailAndPhone.
	            SecurityCodeTarget = VerificationCodeTarget.Email;
	        }
	        return result.Succeeded;
	    }

		/// <summary>
		/// Exactly one code is sent: to the phone on file when it validates, otherwise to the email
		/// on file.
		/// </summary>
		public async Task<bool> SendChangePasswordCodesAsync(CancellationToken ctoken)
		{
			const string JsonWithoutPhone = @"{""recipients"": [{ ""email"": ""onfile""} ]}";
			const string JsonWithPhone = @"{""recipients"": [{ ""phone"": ""onfile"" }]}";

			string json = null;
			var getPhoneResult = await GetValidPhoneAsync(ctoken);
			if (!getPhoneResult.Success)
			{
				return false;
			}

			var hasPhoneNumber = getPhoneResult.Data != null;
			// Assigned even when the value is null, which clears any phone left from earlier.
			PhoneNumberHolder.Value = getPhoneResult.Data;

			if (hasPhoneNumber)
			{
				json = JsonWithPhone;
			}
			else
			{
				json = JsonWithoutPhone;
			}

			var result = await DataBroker.SendVerificationCodesAsync(JObject.Parse(json), DefaultErrorHandler, ctoken);
			if (result.Succeeded)
			{
				VerificationCodesSent = true;
				SecurityCodeTarget = hasPhoneNumber ? VerificationCodeTarget.Phone : VerificationCodeTarget.Email;
			}
			return result.Succeeded;
		}

		/// <summary>
		/// Checks the phone again so the single code is submitted under the channel
		/// SendChangePasswordCodesAsync used: PhoneVerificationCode with a phone,
		/// EmailVerificationCode without one. The forgotten-password branch instead sends the email
		/// and uses the entered code as TempPassword. Errors go through ChangeAccountErrorHandler
		/// so an invalid code is marked on the holders.
		/// </summary>
		public async Task<bool> ChangePasswordAsync(CancellationToken ctoken)
		{
			EmailHolder.Validate(EmailHolder.Value ?? "");
			if (!EmailHolder.IsValid)
			{
				return false;
			}

			// For a signed-out user, as in the forgotten-password flow, this returns success with
			// no phone and makes no request.
			var getPhoneResult = await GetValidPhoneAsync(ctoken);
			if (!getPhoneResult.Success)
			{
				return false;
			}
			var hasPhoneNumber = getPhoneResult.Data != null;
	        PasswordHolder.Validate(PasswordHolder.Value ?? "");
	        PasswordHolder.PasswordConfirmHolder.Validate(PasswordHolder.PasswordConfirmHolder.Value ?? "");
			VerificationCodeHolder.Validate(VerificationCodeHolder.Value ?? "");
			if (!ChangePasswordValid)
			{
				return false;
			}

			DataResult<bool> result;
			if (TypeChangePassword)
			{
			    var args = new ChangeUserPrivateInfoArgs
	            {
					NewPassword = PasswordHolder.Value
	            };
	            if (hasPhoneNumber)
	            {
					args.PhoneVerificationCode = VerificationCodeHolder.Value;
	            }
	            else
	            {
					args.EmailVerificationCode = VerificationCodeHolder.Value;
	            }
				result = await DataBroker.ChangePasswordAsync(
														args,
														ChangeAccountErrorHandler, ctoken);
			}
			else if (TypeForgotPassword)
			{
				result = await DataBroker.ResetPasswordAsync(
														new ChangeUserPrivateInfoArgs{	EmailAddress = EmailHolder.Value,
																						TempPassword = VerificationCodeHolder.Value,
																						NewPassword = PasswordHolder.Value}, 
														ChangeAccountErrorHandler, ctoken);
			}
			else
			{
				DebugAlert.Fail("Unknown state in ChangeAccountInfoViewModel");
				return false;
			}

			return result.Succeeded;
		}

		/// <summary>
		/// Both codes are validated first. The second code is sent as PhoneVerificationCode or
		/// SecondEmailVerificationCode, following the same phone check that
		/// SendChangeEmailCodesAsync made.
		/// </summary>
		public async Task<bool> ChangeEmailAsync(CancellationToken ctoken)
		{
	        SecurityCodeHolder.Validate(SecurityCodeHolder.Value ?? string.Empty);
	        VerificationCodeHolder.Validate(VerificationCodeHolder.Value ?? string.Empty);
			if (!SecurityCodeHolder.IsValidAndNotEmpty || !VerificationCodeHolder.IsValidAndNotEmpty)
			{
				return false;
			}

			var getPhoneResult = await GetValidPhoneAsync(ctoken);
			if (!getPhoneResult.Success)
			{
				return false;
			}
			var hasPhoneNumber = getPhoneResult.Data != null;
			var args = new ChangeUserPrivateInfoArgs {
														EmailVerificationCode = VerificationCodeHolder.Value};
	        if (hasPhoneNumber)
	        {
				args.PhoneVerificationCode = SecurityCodeHolder.Value;
	        }
	        else
	        {
				args.SecondEmailVerificationCode = SecurityCodeHolder.Value;
	        }
	        var result = await DataBroker.ChangeEmailAsync(    args, DefaultErrorHandler, ctoken);
			if (result.Succeeded)
			{
				// The local model switches to the new email only after the server accepts the
				// change.
				AppContext.LocalDataModel.ActionEmailChange(EmailHolder.Value);
			}
			return result.Succeeded;
		}

		/// <summary>
		/// Returns null instead of formatting when the phone holder is currently blank or invalid.
		/// This reads the existing validity state and does not revalidate.
		/// </summary>
		public string GetE164Number()
		{
			if (!PhoneNumberHolder.IsValidAndNotEmpty)
			{
				return null;
			}
			return PhoneNumberHolder.GetE164Number();
		}

		/// <summary>
		/// Requires both codes. VerificationCodeHolder goes out as the phone code and
		/// SecurityCodeHolder as the email code, the reverse of ChangeEmailAsync's pairing.
		/// </summary>
		public async Task<bool> ChangePhoneNumberAsync(CancellationToken ctoken)
		{
	        SecurityCodeHolder.Validate(SecurityCodeHolder.Value ?? "");
	        VerificationCodeHolder.Validate(VerificationCodeHolder.Value ?? "");
	        if (!SecurityCodeHolder.IsValidAndNotEmpty || !VerificationCodeHolder.IsValidAndNotEmpty)
			{
				return false;
			}
	        var args = new ChangeUserPrivateInfoArgs
	        {
				PhoneVerificationCode = VerificationCodeHolder.Value,
				EmailVerificationCode = SecurityCodeHolder.Value
	        };
	        return (await DataBroker.ChangePhoneAsync(
													args, 
													DefaultErrorHandler, ctoken)).Succeeded;
		}

		/// <summary>
		/// An empty PhoneNumber together with the emailed code is what this request sends. Only the
		/// security code is needed here.
		/// </summary>
		public async Task<bool> RemovePhoneNumberAsync(CancellationToken ctoken)
		{
	        SecurityCodeHolder.Validate(SecurityCodeHolder.Value ?? "");
	        if (!SecurityCodeHolder.IsValidAndNotEmpty)
	        {
	            return false;
	        }

	        var args = new ChangeUserPrivateInfoArgs
	        {
				PhoneNumber = "",
				EmailVerificationCode = SecurityCodeHolder.Value
	        };
	        return (await DataBroker.ChangePhoneAsync(
													args, 
													DefaultErrorHandler, ctoken)).Succeeded;
		}

		/// <summary>
		/// Assigned by PopulateTimeZoneList, which raises its change notification by hand.
		/// </summary>
		public List<TimeZoneData> TimeZones { get; set; }
		public TimeZoneData SelectedTimeZone 
		{
			get { return selectedTimeZone; }
			set
			{
				selectedTimeZone = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// A null selection returns false without making any request.
		/// </summary>
		public async Task<bool> ChangeTimeZoneAsync(CancellationToken ctoken)
		{
			if (SelectedTimeZone == null)
			{
				return false;
			}

			var args = new ChangeUserPrivateInfoArgs
			{
				TimeZone = SelectedTimeZone
			};
			return (await DataBroker.ChangeTimezoneAsync(args, 
												DefaultErrorHandler, ctoken)).Succeeded;
		}

		/// <summary>
		/// EmailAndPhone counts as sent to the phone here and as sent to the email in the next
		/// property.
		/// </summary>
		public bool SecurityCodeSentToPhone => SecurityCodeTarget == VerificationCodeTarget.Phone ||
												SecurityCodeTarget == VerificationCodeTarget.EmailAndPhone;
		public bool SecurityCodeSentToEmail => SecurityCodeTarget == VerificationCodeTarget.Email ||
												SecurityCodeTarget == VerificationCodeTarget.EmailAndPhone;
		/// <summary>
		/// Every target other than None and Email, EmailAndPhone included, gets the texted title.
		/// </summary>
		public string VerificationCodeSentToTitle
		{
			get
			{
			    switch (SecurityCodeTarget)
			    {
			        case VerificationCodeTarget.None:
			            return null;
			        case VerificationCodeTarget.Email:
			            return I18N.String(I18N.ChangePasswordVerificationCodeEmailedPageTitle);
			        default:
			            return I18N.String(I18N.ChangePasswordVerificationCodeTextedPageTitle);
			    }
			}
		}

		/// <summary>
		/// Email is checked first, so EmailAndPhone shows the emailed text with EmailHolder's
		/// address. The texted text shows the last four digits only when a user is logged in.
		/// </summary>
		public string VerificationCodeSentToDesc
		{
			get
			{
				if (SecurityCodeTarget == VerificationCodeTarget.None)
				{
					return null;
				}

				var defaultDesc = "";
				if (SecurityCodeSentToEmail)
				{
					return I18N.Format(I18N.ChangePasswordVerificationCodeEmailedDesc, EmailHolder.Value);
				}
				if (SecurityCodeSentToPhone)
				{
					return AppContext.UserLoggedIn ? 
						I18N.Format(I18N.ChangePasswordVerificationCodeTextedDesc, PhoneNumberHolder.GetLastFourDigits()):
						I18N.String(I18N.ChangePasswordVerificationCodeTextedPrivateDesc);
				}

				return defaultDesc;
			}
		}

		/// <summary>
		/// Setting this raises OnAllPropertiesChanged, so all the derived titles, descriptions and
		/// flags refresh together.
		/// </summary>
		public VerificationCodeTarget SecurityCodeTarget
		{
			get { return _securityCodeTarget; }
			set { _securityCodeTarget = value; OnAllPropertiesChanged(); }
		}

		public bool CodeSentToEmailAndPhone => SecurityCodeTarget == VerificationCodeTarget.EmailAndPhone;

		/// <summary>
		/// Picks EmailAndPhone when the entered phone is currently valid and non-empty, otherwise
		/// Email.
		/// </summary>
		public void SetCompletionVerificationCodesSent()
		{
			VerificationCodesSent = true;
			SecurityCodeTarget = PhoneNumberHolder.IsValidAndNotEmpty ? VerificationCodeTarget.EmailAndPhone : VerificationCodeTarget.Email;
		}

		/// <summary>
		/// Each check runs Validate and updates that field's error state. The &amp;&amp; operators
		/// stop at the first failure, so later fields are not validated on that call.
		/// </summary>
		public bool VerifyAccountInfo()
	    {
	        return 
	            IsFullNameValid() && 
	            IsEmailValid() && 
	            IsPasswordValid() && 
	            IsPhoneValid();
	    }

	    /// <summary>
	    /// Uses &amp;= rather than &amp;&amp;, so the verification code is validated even before
	    /// the phone check. The security code is required only when the phone holder is currently
	    /// valid and non-empty, and the phone itself is not revalidated.
	    /// </summary>
	    public bool VerifySecurityCodes()
	    {
	        var isValid = true;
	        VerificationCodeHolder.Validate(VerificationCodeHolder.Value ?? "");

			isValid &= VerificationCodeHolder.IsValidAndNotEmpty;
	        if (PhoneNumberHolder.IsValidAndNotEmpty)
	        {
	            SecurityCodeHolder.Validate(SecurityCodeHolder.Value);

				isValid &= SecurityCodeHolder.IsValidAndNotEmpty;
	        }
	        return isValid;
	    }
    
		/// <summary>
		/// Runs both validation passes, then submits everything at once. On success it stores the
		/// session credentials in the local model, gives the access token to the client, and then
		/// calls HandleLoginSuccess.
		/// </summary>
		public async Task<bool> CompleteAccountAsync(CancellationToken ctoken, Session newSession)
	    {
	        if (VerifyAccountInfo() && VerifySecurityCodes())
	        {
	            var loginResult = await DataBroker.CompleteAccountAsync(EmailHolder.Value, FullNameHolder.Value, 
	                PasswordHolder.Value, VerificationCodeHolder.Value, SecurityCodeHolder.Value, 
	                ChangeAccountErrorHandler, ctoken, newSession);
	            if (loginResult.Succeeded)
	            {
					// The username comes from AppContext, not from any holder in this view model.
					AppContext.LocalDataModel.ActionLoginOk(AppContext.CurrentUserUsername, EmailHolder.Value, newSession.UserAccessToken, newSession.Id, 
	                    newSession.Pfx, newSession.CrtChain);
					AppContext.Client.SetAuthToken(newSession.UserAccessToken);

					AppContext.PlatformApp.HandleLoginSuccess();
				}
	            return loginResult.Succeeded;

	        }
	        return false;
	    }

        /// <summary>
        /// The error code "VerificationCodeInvalid" becomes a field error on both code holders plus
        /// a localized summary. Any other error keeps the extracted summary and details and is
        /// logged. Both branches return true.
        /// </summary>
        private bool ChangeAccountErrorHandler(DataErrorArgs args)
		{
			var failure = Util.ExtractError(args.Ex, DefaultErrorSummary);
			var errorSummary = failure.Item1;
			var details = failure.Item2;
			var code = failure.Item3;

			if (code == "VerificationCodeInvalid")
			{
				VerificationCodeHolder.ErrorText = I18N.String(I18N.ErrorInvalidVerificationCode);
				VerificationCodeHolder.IsValid = false;
				SecurityCodeHolder.ErrorText = I18N.String(I18N.ErrorInvalidVerificationCode);
				SecurityCodeHolder.IsValid = false;

				ErrorSummary = I18N.String(I18N.ErrorInvalidVerificationCode);
			}
			else
			{
				ErrorSummary = errorSummary;
				ErrorDetails = details;

				Util.LogEx(args.Ex);
			}

			return true;
		}

	    /// <summary>
	    /// Data is null when the user is signed out, when no phone is on file, or when the stored
	    /// phone fails Validation.ValidatePhoneNumber. Success is false only when account info
	    /// fails to load, and the result then carries the current ErrorSummary.
	    /// </summary>
	    private async Task<AsyncResult<string>> GetValidPhoneAsync(CancellationToken ctoken)
		{
			if (!AppContext.UserLoggedIn)
			{
				return new AsyncResult<string>(null, true, "");
			}

			var result = await DataBroker.GetAccountInfoAsync(DefaultErrorHandler, ctoken, invalidate: false);
			if (result.Succeeded)
			{
				var revisedPhone = false;
				if (result.Data.Phone != null)
				{
					revisedPhone = Validation.ValidatePhoneNumber(result.Data.Phone);
				}
				return new AsyncResult<string>(revisedPhone ? result.Data.Phone : null, true, "");
			}
			return new AsyncResult<string>(null, false, ErrorSummary);
		}

		/// <summary>
		/// The dictionary is keyed by DisplayName, so when two ids share a display name only the
		/// later one is kept. Ids that throw TimeZoneNotFoundException are skipped.
		/// </summary>
		void PopulateTimeZoneList()
		{
			var timeZoneIds = TimeZoneData.SupportedTimeZones;

			var dictionary = new Dictionary<string, TimeZoneData>();
			var userTimeZone = userTimeZoneData.TimeZoneInfo;
			var userTimeZoneId = userTimeZone.Id;

			foreach (var zoneId in timeZoneIds)
			{
				try
				{
					var timeZoneInfo = TimeZoneData.GetFromZoneId(zoneId);
					dictionary[timeZoneInfo.DisplayName] = timeZoneInfo;
					if (timeZoneInfo.TimeZoneInfo.Id == userTimeZoneId)
					{
						// The match is by TimeZoneInfo.Id. If no supported zone matches,
						// SelectedTimeZone keeps its earlier value.
						SelectedTimeZone = timeZoneInfo;
					}
				}
				catch (TimeZoneNotFoundException )
				{

				}
			}

			// Sorted by BaseUtcOffset, then by DisplayName, so every UTC-05:00 zone comes before
			// any UTC+00:00 zone, and zones with equal offsets appear alphabetically.
			TimeZones = dictionary.Values.ToList().OrderBy(t => t.BaseUtcOffset).
											ThenBy(t => t.DisplayName).ToList();
			// TimeZones has a plain auto-property setter, so its change has to be raised here.
			OnPropertyChanged(nameof(TimeZones));
		}
	}
}
