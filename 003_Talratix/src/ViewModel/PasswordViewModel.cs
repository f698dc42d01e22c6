/*
 * A password field paired with a confirmation field. The password view model creates its
 * confirmation holder and passes itself in, so the confirmation compares against the password's
 * Value. A password that passes ValidatePassword re-checks the confirmation. Null input leaves
 * IsValid and ErrorText unchanged in both classes.
 */
namespace Talratix.ViewModel
{
	class PasswordViewModel : BaseStringVM
	{
		public override InputTypeEnum InputType
		{
			get { return InputTypeEnum.Password; }
		}

		public PasswordConfirmViewModel PasswordConfirmHolder { get; }
		public PasswordViewModel()
		{
			PasswordConfirmHolder = new PasswordConfirmViewModel(this);
		}

		public override void ValidationFunction(string value)
		{
			if (value == null)
			{
				return;
			}

			if (!Validation.ValidatePassword(value))
			{
				IsValid = false;
				ErrorText = I18N.Format(I18N.LoginPasswordInvalid);
				return;
			}

			// A null confirmation is passed as "" so the comparison still runs instead of stopping
			// at the null early return.
			PasswordConfirmHolder.Validate(PasswordConfirmHolder.Value ?? "");
			IsValid = true;
		}
	}

	class PasswordConfirmViewModel : BaseStringVM
	{
		private readonly PasswordViewModel _basePasswordVm;
		public override InputTypeEnum InputType
		{
			get { return InputTypeEnum.Password; }
		}

		public PasswordConfirmViewModel(PasswordViewModel passwordVm)
		{
			_basePasswordVm = passwordVm;
		}

		public override void ValidationFunction(string value)
		{
			if (value == null)
			{
				return;
			}

			if (value != _basePasswordVm.Value)
			{
				IsValid = false;
				ErrorText = I18N.Format(I18N.NewPasswordDoesNotMatch);
				return;
			}

			IsValid = true;
		}
	}
}
