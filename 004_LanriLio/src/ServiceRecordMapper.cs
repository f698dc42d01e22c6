/*
 * Converts an Android NsdServiceInfo into a ServiceRecord. It fixes the domain to "local", trims
 * dots from the type and stores each TXT attribute as a flag, a string or raw bytes.
 */
using System.Net;
using System.Text;

static class ServiceRecordMapper
{
    static string CutLast(string str)
    {
        // Strips at most one dot from each end, so "._http._tcp." becomes "_http._tcp".
        if (str.StartsWith('.')) str = str.Substring(1); //remove first dot
        if (str.EndsWith('.')) str = str.Substring(0, str.Length - 1); //remove last dot

        return str;
    }

    public static ServiceRecord FromServiceInfo(Android.Net.Nsd.NsdServiceInfo nsdService)
    {
        var t = new ServiceRecord();

        t.ServiceName = nsdService.ServiceName;
        t.ServiceType = CutLast(nsdService.ServiceType);
        t.Domain = "local";

        if (nsdService.Host != null) t.Endpoint = new IPEndPoint(AddressConversions.ToIPAddress(nsdService.Host), nsdService.Port);

        if (nsdService.Attributes != null)
        {
            foreach (var attribute in nsdService.Attributes)
            {
                if (attribute.Value == null)
                {
                    t.Txt.AddFlag(attribute.Key);
                }
                else
                {
                    try
                    {
                        // Values that fail to decode are kept as raw bytes.
                        string value = _encodingHelper.GetString(attribute.Value);
                        t.Txt.AddString(attribute.Key, value);
                    }
                    catch (DecoderFallbackException)
                    {
                        t.Txt.AddBytes(attribute.Key, attribute.Value);
                    }
                }
            }
        }

        return t;
    }

    /// <summary>
    /// Passing true as the second argument makes invalid bytes throw instead of becoming
    /// replacement characters; false omits a byte-order mark.
    /// </summary>
    static UTF8Encoding _encodingHelper = new UTF8Encoding(false, true);
}
