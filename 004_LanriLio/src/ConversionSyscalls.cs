using System.Text;
using Newtonsoft.Json.Linq;
using LanriLio.Adapters;

/// <summary>
/// The script's text conversions (utils): a string to bytes and back in a named text encoding
/// (UTF-8 when none is named), and whether an encoding name is known.
/// </summary>
internal class ConversionSyscalls : TokenValidator
{
    public ConversionSyscalls(EdgeClient client) : base(client)
    {
        client.Transport.RegisterSyscall(ApiNames.UtilsStringToUint8Array, this.StringToBytes);
        client.Transport.RegisterSyscall(ApiNames.UtilsUint8ArrayToString, this.BytesToString);
        client.Transport.RegisterSyscall(ApiNames.UtilsIsValidEncoding, this.IsValidEncoding);
    }

    /// <summary>
    /// An absent or missing encoding argument means UTF-8; a name the platform does not know is a
    /// range failure carrying that name.
    /// </summary>
    private static Encoding GetEncoding(JToken[] args, int index)
    {
        if (args.Length <= index || JsonTokenHelper.IsMissing(args[index]))
            return Encoding.UTF8;
        RequireString(args[index]);
        try
        {
            return Encoding.GetEncoding((string)args[index]);
        }
        catch (System.ArgumentException)
        {
            throw new LanriLioException(new RangeFailure((string)args[index]));
        }
    }

    private JToken StringToBytes(object self, JToken[] args)
    {
        RequireValue(args.Length > 0 ? args[0] : null);
        // The byte[] becomes a bytes token, the only form BytesToString accepts, so the two calls
        // round-trip.
        return GetEncoding(args, 1).GetBytes((string)args[0]);
    }

    private JToken BytesToString(object self, JToken[] args)
    {
        // Only a bytes token is accepted; an array of numbers or a null is a type failure.
        if (args.Length < 1 || args[0] == null || args[0].Type != JTokenType.Bytes)
            throw new LanriLioException(new TypeFailure(ResourceStrings.Lookup(47050)));
        return GetEncoding(args, 1).GetString((byte[])args[0]);
    }

    private JToken IsValidEncoding(object self, JToken[] args)
    {
        // Unknown names give false, but a non-string argument still fails the string check.
        RequireString(args.Length > 0 ? args[0] : null);
        try
        {
            Encoding.GetEncoding((string)args[0]);
            return true;
        }
        catch (System.ArgumentException)
        {
            return false;
        }
    }
}
