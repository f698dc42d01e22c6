using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Talratix
{
    /// <summary>
    /// Input rules shared by the view models. Checks that return a string give null for valid
    /// input and the error text otherwise; checks that return bool give true for valid input.
    /// </summary>
    internal static class Validation
    {
        public const int MIN_NAME_LENGTH = 2;
        public const int MAX_NAME_LENGTH = 64;
        public const int MAX_DEVICE_NAME_LENGTH = 64;
        public const int MAX_BIO_LENGTH = 160;
        public const int MIN_PASSWORD_LENGTH = 8;

        /// <summary>
        /// Joins a soft device's manufacturer and model into the name the cloud expects.
        /// </summary>
        public const string SoftDeviceNameSeparator = "~";

        /// <summary>
        /// Words that user text may not contain, compared without case. No list ships with the
        /// app, so the set starts empty.
        /// </summary>
        public static readonly HashSet<string> ForbiddenWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        static readonly Regex Whitespace = new Regex(@"\s+");
        static readonly Regex Identifier = new Regex(@"^[A-Za-z_][A-Za-z0-9_]*$");
        static readonly Regex Email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        static readonly Regex Phone = new Regex(@"^\+[1-9][0-9]{6,14}$");

        /// <summary>
        /// Trims the text and turns each run of whitespace inside it into one space.
        /// </summary>
        public static string NormalizeWhitespace(string text)
        {
            return text == null ? null : Whitespace.Replace(text.Trim(), " ");
        }

        /// <summary>
        /// The form names are compared in: whitespace normalized, case folded.
        /// </summary>
        public static string ReducedName(string name)
        {
            return NormalizeWhitespace(name)?.ToLowerInvariant();
        }

        public static bool IsSameName(string a, string b)
        {
            return ReducedName(a) == ReducedName(b);
        }

        /// <summary>
        /// Returns the first forbidden word the text holds, or null. With wholeWords the text is
        /// split into words; otherwise any occurrence inside the raw text counts.
        /// </summary>
        public static string ValidateContainsNoForbiddenWords(string text, bool wholeWords = true)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            if (wholeWords)
                return Regex.Split(text, @"\W+").FirstOrDefault(w => ForbiddenWords.Contains(w));
            return ForbiddenWords.FirstOrDefault(w => text.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Rules shared by app and device names: not empty, length, no '~' or control
        /// characters, no forbidden word; then not taken by another app, device or soft device
        /// of the user (the original name may be kept).
        /// </summary>
        static string ValidateHomeName(string name, string originalName, HomeNameSet nameSet)
        {
            var normalized = NormalizeWhitespace(name);
            if (string.IsNullOrEmpty(normalized))
                return I18N.String(I18N.ValidationNameNotEmpty);
            if (normalized.Length < MIN_NAME_LENGTH)
                return I18N.Format(I18N.ValidationNameTooShort, MIN_NAME_LENGTH);
            if (normalized.Length > MAX_NAME_LENGTH)
                return I18N.Format(I18N.ValidationNameTooLong, MAX_NAME_LENGTH);
            if (normalized.Contains(SoftDeviceNameSeparator) || normalized.Any(char.IsControl)
                || ValidateContainsNoForbiddenWords(normalized) != null)
                return I18N.String(I18N.ValidationNameContainsInvalidCharacters);
            return (nameSet ?? AppContext.DataModel.GetNameSet()).CheckName(normalized, originalName);
        }

        public static string ValidateAppName(string name, string originalName, HomeNameSet nameSet = null)
        {
            return ValidateHomeName(name, originalName, nameSet);
        }

        public static string ValidateDeviceName(string name, string originalName)
        {
            return ValidateHomeName(name, originalName, null);
        }

        /// <summary>
        /// Checks manufacturer and model, each a part of the soft device name
        /// "manufacturer~model". With checkTaken the joined name must not be one of the studio's
        /// soft devices, unless it is the original name.
        /// </summary>
        public static SoftDeviceNameResult ValidateSoftDeviceName(string manufacturer, string model, string originalName, bool checkTaken = false)
        {
            var result = new SoftDeviceNameResult();
            manufacturer = NormalizeWhitespace(manufacturer) ?? "";
            model = NormalizeWhitespace(model) ?? "";

            result.ManufacturerError = ValidateSoftDeviceNamePart(manufacturer, I18N.ValSoftDeviceManufacturerEmpty,
                I18N.ValSoftDeviceManufacturerLengthError, I18N.ValSoftDeviceManufacturerForbidden);
            result.IsManufacturerValid = result.ManufacturerError == null;
            result.ModelError = ValidateSoftDeviceNamePart(model, I18N.ValSoftDeviceModelEmpty,
                I18N.ValSoftDeviceModelLengthError, I18N.ValSoftDeviceModelForbidden);
            result.IsModelValid = result.ModelError == null;

            var name = manufacturer + SoftDeviceNameSeparator + model;
            if (manufacturer.Length == 0 && model.Length == 0)
                result.NameError = I18N.String(I18N.ValSoftDeviceNameErrorBothEmpty);
            else if (!result.IsManufacturerValid || !result.IsModelValid)
                result.NameError = I18N.String(I18N.ValSoftDeviceNameErrorGeneric);
            else if (name.Length > MAX_DEVICE_NAME_LENGTH)
                result.NameError = I18N.Format(I18N.ValSoftDeviceNameLengthError, MAX_DEVICE_NAME_LENGTH);
            else if (ValidateContainsNoForbiddenWords(name) != null)
                result.NameError = I18N.String(I18N.ValSoftDeviceNameForbidden);
            else if (checkTaken && !(originalName != null && IsSameName(name, originalName))
                     && AppContext.DataModel.GetNameSet().Contains(name))
                result.NameError = I18N.String(I18N.ValSoftDeviceAlreadyTaken);
            result.IsNameValid = result.NameError == null;
            return result;
        }

        static string ValidateSoftDeviceNamePart(string part, object emptyId, object lengthId, object forbiddenId)
        {
            if (part.Length == 0)
                return I18N.String(emptyId);
            if (part.Length > MAX_DEVICE_NAME_LENGTH - 1 - SoftDeviceNameSeparator.Length)
                return I18N.Format(lengthId, MAX_DEVICE_NAME_LENGTH - 1 - SoftDeviceNameSeparator.Length);
            if (part.Contains(SoftDeviceNameSeparator) || ValidateContainsNoForbiddenWords(part) != null)
                return I18N.String(forbiddenId);
            return null;
        }

        public static string ValidateFullName(string value)
        {
            var name = NormalizeWhitespace(value);
            if (string.IsNullOrEmpty(name))
                return I18N.String(I18N.SettingsProfileFullNameEmptyError);
            var forbidden = ValidateContainsNoForbiddenWords(name);
            if (forbidden != null)
                return I18N.Format(I18N.SettingsProfileFullNameForbidden, forbidden);
            if (name.Length > MAX_NAME_LENGTH)
                return I18N.Format(I18N.SettingsProfileFullNameLengthError, MAX_NAME_LENGTH);
            return null;
        }

        public static bool ValidateBio(string value)
        {
            return (value ?? "").Length <= MAX_BIO_LENGTH;
        }

        public static bool ValidateEmail(string value, int maxLength)
        {
            return !string.IsNullOrEmpty(value) && value.Length <= maxLength && Email.IsMatch(value);
        }

        public static bool ValidatePassword(string value)
        {
            return value != null && value.Length >= MIN_PASSWORD_LENGTH && !value.Any(char.IsWhiteSpace);
        }

        /// <summary>
        /// True for a number in E.164 form: '+', country code and subscriber number, 7 to 15
        /// digits in all.
        /// </summary>
        public static bool ValidatePhoneNumber(string value)
        {
            return value != null && Phone.IsMatch(value);
        }

        /// <summary>
        /// A device-definition identifier: a letter or '_' followed by letters, digits or '_',
        /// unique among names (when given).
        /// </summary>
        public static string ValidateName(string token, HashSet<string> names)
        {
            if (string.IsNullOrWhiteSpace(token))
                return I18N.String(I18N.DdeValidationNameMustNotBeEmpty);
            if (!Identifier.IsMatch(token))
                return I18N.String(I18N.DdeValidationNameIncorrectFormat);
            if (names != null && names.Contains(token))
                return I18N.String(I18N.DdeValidationNameMustBeUnique);
            return null;
        }

        public static string ValidateEnumString(string token, HashSet<string> names)
        {
            if (string.IsNullOrEmpty(token))
                return I18N.String(I18N.DdeValidationEnumItemMustNotBeEmpty);
            if (names != null && names.Contains(token))
                return I18N.String(I18N.DdeValidationEnumItemMustBeUnique);
            return null;
        }

        public static string ValidateEnumInt(string token, HashSet<string> names)
        {
            return ValidateEnumString(token, names)
                ?? (TryParseInt(token, out _) ? null : I18N.String(I18N.DdeValidationEnumItemIncorrectFormat));
        }

        public static string ValidateEnumNum(string token, HashSet<string> names)
        {
            return ValidateEnumString(token, names)
                ?? (TryParseNum(token, out _) ? null : I18N.String(I18N.DdeValidationEnumItemIncorrectFormat));
        }

        /// <summary>
        /// The minimum must be an integer and, when the maximum is in use and valid, not above it.
        /// </summary>
        public static string ValidateMinimumInt(string token, string maximum, bool useMaximum)
        {
            if (!TryParseInt(token, out var min))
                return I18N.String(I18N.DdeValidationIntNotValid);
            if (useMaximum && TryParseInt(maximum, out var max) && min > max)
                return I18N.String(I18N.DdeValidationRangeMinCannotOverlapMax);
            return null;
        }

        public static string ValidateMaximumInt(string token, string minimum, bool useMinimum)
        {
            if (!TryParseInt(token, out var max))
                return I18N.String(I18N.DdeValidationIntNotValid);
            if (useMinimum && TryParseInt(minimum, out var min) && max < min)
                return I18N.String(I18N.DdeValidationRangeMaxCannotOverlapMin);
            return null;
        }

        public static string ValidateMinimumNum(string token, string maximum, bool useMaximum)
        {
            if (!TryParseNum(token, out var min))
                return I18N.String(I18N.DdeValidationNumNotValid);
            if (useMaximum && TryParseNum(maximum, out var max) && min > max)
                return I18N.String(I18N.DdeValidationRangeMinCannotOverlapMax);
            return null;
        }

        public static string ValidateMaximumNum(string token, string minimum, bool useMinimum)
        {
            if (!TryParseNum(token, out var max))
                return I18N.String(I18N.DdeValidationNumNotValid);
            if (useMinimum && TryParseNum(minimum, out var min) && max < min)
                return I18N.String(I18N.DdeValidationRangeMaxCannotOverlapMin);
            return null;
        }

        /// <summary>
        /// A string length limit: a whole number from 0, and the minimum not above the maximum.
        /// </summary>
        public static string ValidateMinLength(string token, string maxLength, bool useMaxLength)
        {
            if (!TryParseLength(token, out var min))
                return I18N.String(I18N.DdeValidationMinLengthMustBePositive);
            if (useMaxLength && TryParseLength(maxLength, out var max) && min > max)
                return I18N.String(I18N.DdeValidationMinLengthCannotOverlapMaxLength);
            return null;
        }

        public static string ValidateMaxLength(string token, string minLength, bool useMinLength)
        {
            if (!TryParseLength(token, out var max))
            {
                // All digits yet no int: the number is too large for a length.
                return token != null && token.Trim().Length > 0 && token.Trim().All(char.IsDigit)
                    ? I18N.String(I18N.DdeValidationMaxLengthTooLarge)
                    : I18N.String(I18N.DdeValidationMaxLengthMustBePositive);
            }
            if (useMinLength && TryParseLength(minLength, out var min) && max < min)
                return I18N.String(I18N.DdeValidationMaxLengthCannotOverlapMinLength);
            return null;
        }

        static bool TryParseInt(string token, out long value)
        {
            return long.TryParse(token?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        static bool TryParseNum(string token, out double value)
        {
            return double.TryParse(token?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                && !double.IsNaN(value) && !double.IsInfinity(value);
        }

        static bool TryParseLength(string token, out int value)
        {
            return int.TryParse(token?.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out value);
        }
    }
}
