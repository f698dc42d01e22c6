using System.Collections.Generic;
using Talratix;
using Xunit;

namespace Talratix.Tests.Core
{
    // Input rules the editors and forms rest on. Error texts are compared through the test
    // host's lookup, which gives the resource id.
    [Collection("AppContext")]
    public class ValidationTests
    {
        public ValidationTests()
        {
            // A host from an earlier test is reused. Msg only needs PlatformApp.String, which
            // returns the id.
            if (AppContext.PlatformApp == null)
                new Cloud.TestHost("http://127.0.0.1:9/");
        }

        static string Msg(object id) => AppContext.PlatformApp.String(id);

        [Fact]
        public void NamesCompareNormalizedAndWithoutCase()
        {
            // Leading and trailing spaces are trimmed, inner runs collapse to one space, and case
            // is ignored.
            Assert.True(Validation.IsSameName("  My   Lamp ", "my lamp"));
            Assert.False(Validation.IsSameName("Lamp", "Lamp 2"));
            Assert.Equal("My Lamp", Validation.NormalizeWhitespace("  My   Lamp "));
        }

        [Fact]
        public void DeviceDefinitionNamesAreUniqueIdentifiers()
        {
            var taken = new HashSet<string> { "power" };
            Assert.Equal(Msg(I18N.DdeValidationNameMustNotBeEmpty), Validation.ValidateName(" ", taken));
            // A name may not start with a digit.
            Assert.Equal(Msg(I18N.DdeValidationNameIncorrectFormat), Validation.ValidateName("1st", taken));
            Assert.Equal(Msg(I18N.DdeValidationNameMustBeUnique), Validation.ValidateName("power", taken));
            Assert.Null(Validation.ValidateName("power_2", taken));
            // A null set of taken names skips the uniqueness check.
            Assert.Null(Validation.ValidateName("power", null));
        }

        [Fact]
        public void RangeLimitsParseAndDoNotCross()
        {
            // The last argument turns on the check against the other limit. "2.5" fails earlier,
            // as not an int.
            Assert.Equal(Msg(I18N.DdeValidationIntNotValid), Validation.ValidateMinimumInt("2.5", "10", true));
            Assert.Equal(Msg(I18N.DdeValidationRangeMinCannotOverlapMax), Validation.ValidateMinimumInt("11", "10", true));
            // Minimum 11 over maximum 10 is accepted when the cross check is off.
            Assert.Null(Validation.ValidateMinimumInt("11", "10", false));
            Assert.Equal(Msg(I18N.DdeValidationRangeMaxCannotOverlapMin), Validation.ValidateMaximumNum("0.5", "1.5", true));
            // Equal limits do not count as crossing.
            Assert.Null(Validation.ValidateMaximumNum("1.5", "1.5", true));
        }

        [Fact]
        public void LengthLimitsAreWholeNumbersThatFitAndDoNotCross()
        {
            Assert.Equal(Msg(I18N.DdeValidationMinLengthMustBePositive), Validation.ValidateMinLength("-1", null, false));
            // 99999999999 is above int's maximum of 2147483647.
            Assert.Equal(Msg(I18N.DdeValidationMaxLengthTooLarge), Validation.ValidateMaxLength("99999999999", null, false));
            // Maximum 3 is below minimum 4.
            Assert.Equal(Msg(I18N.DdeValidationMaxLengthCannotOverlapMinLength), Validation.ValidateMaxLength("3", "4", true));
            Assert.Null(Validation.ValidateMaxLength("4", "4", true));
        }

        [Fact]
        public void EnumValuesMatchTheirType()
        {
            var taken = new HashSet<string> { "1" };
            Assert.Equal(Msg(I18N.DdeValidationEnumItemMustBeUnique), Validation.ValidateEnumInt("1", taken));
            // "1.5" is rejected as an int item but accepted as a number item.
            Assert.Equal(Msg(I18N.DdeValidationEnumItemIncorrectFormat), Validation.ValidateEnumInt("1.5", taken));
            Assert.Null(Validation.ValidateEnumNum("1.5", taken));
            Assert.Equal(Msg(I18N.DdeValidationEnumItemMustNotBeEmpty), Validation.ValidateEnumString("", taken));
        }

        [Fact]
        public void SoftDeviceNameChecksEachPart()
        {
            // An empty manufacturer and a whitespace-only model give the combined error.
            var both = Validation.ValidateSoftDeviceName("", " ", null);
            Assert.Equal(Msg(I18N.ValSoftDeviceNameErrorBothEmpty), both.NameError);
            Assert.False(both.IsManufacturerValid);

            // "~" in the model fails only the model. The name then reports the generic error.
            var sep = Validation.ValidateSoftDeviceName("Acme", "Lamp~2", null);
            Assert.True(sep.IsManufacturerValid);
            Assert.Equal(Msg(I18N.ValSoftDeviceModelForbidden), sep.ModelError);
            Assert.Equal(Msg(I18N.ValSoftDeviceNameErrorGeneric), sep.NameError);

            // Padding and doubled inner spaces do not make a part invalid.
            var ok = Validation.ValidateSoftDeviceName(" Acme ", "Lamp  2", null);
            Assert.True(ok.IsNameValid && ok.IsManufacturerValid && ok.IsModelValid);
        }

        [Fact]
        public void EmailFormat()
        {
            Assert.True(Validation.ValidateEmail("a@b.co", 255));
            // A domain without a dot fails.
            Assert.False(Validation.ValidateEmail("a@b", 255));
            Assert.False(Validation.ValidateEmail("a b@c.de", 255));
        }

        [Fact]
        public void PhoneNumbersAreE164()
        {
            Assert.True(Validation.ValidatePhoneNumber("+4915112345678"));
            Assert.False(Validation.ValidatePhoneNumber("015112345678"));
            // E.164 requires "+" and then a country code that does not start with 0.
            Assert.False(Validation.ValidatePhoneNumber("+0123456789"));
        }
    }
}
