/// <summary>Messages of the errors JsonHelpers raises when a hex constant does not decode.</summary>
internal static class Strings
{
    public const string Decoding_Invalid_Hex = "The hex string has an odd number of digits.";
    public const string Constant_not_a_byte_array = "The constant is not a byte array.";
}
