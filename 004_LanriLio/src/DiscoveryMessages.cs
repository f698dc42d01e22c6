/*
 * Turns raw SSDP datagrams into typed message objects. Parse decodes the bytes as UTF-8 and
 * collects every "Name: value" line into one case-insensitive dictionary. It then picks a message
 * class from the start line and, for HTTP lines, from the NTS header. Each result keeps that same
 * dictionary as Headers and copies selected fields into typed properties, converting them to
 * endpoints, URIs, TimeSpans or dates. TryParse wraps Parse so that bad input yields null rather
 * than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using LanriLio.Util;
using System.Text.RegularExpressions;

/// <summary>
/// Standard SSDP multicast group and port; ToIpEndpoint falls back to Port when a HOST value
/// carries no port.
/// </summary>
internal static class SsdpConstants
{
    public static readonly IPAddress MulticastAddress = IPAddress.Parse("239.255.255.250");
    public static readonly int Port = 1900;
    public static readonly IPEndPoint MulticastEndPoint = new IPEndPoint(MulticastAddress, Port);
    public static readonly int TimeToLive = 3;
}

internal class SsdpMessageParser
{
    private readonly Logger logger = Logger.GetInstance(nameof(SsdpMessageParser), "net");

    private Dictionary<string, string> ParseMessage(string response)
    {
        Dictionary<string, string> originHeaderData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (Match match in Regex.Matches(response, "^([^:\r\n]+):(.*)", RegexOptions.Multiline))
        {
            originHeaderData[match.Groups[1].Value] = match.Groups[2].Value.Trim();
        }
        return originHeaderData;
    }

    private IPEndPoint ToIpEndpoint(string addressAndPort)
    {
        int port = SsdpConstants.Port;

        string[] addressPort = addressAndPort.Split(':');
        IPAddress address = IPAddress.Parse(addressPort[0]);

        if (addressPort.Length == 2)
        {
            port = Int32.Parse(addressPort[1]);
        }

        return new IPEndPoint(address, port);
    }

    /// <summary>
    /// Reuses the HTTP header parser of HttpRequestMessage to read the directive. "max-age=120"
    /// gives 2 minutes, and a value with no max-age, or one that will not parse, falls back to 1800
    /// seconds.
    /// </summary>
    private TimeSpan ConvertMaxAgeToTimeSpan(string cacheControl)
    {
        using (var requestMessage = new HttpRequestMessage())
        {
            var added = requestMessage.Headers.TryAddWithoutValidation("Cache-Control", cacheControl);
            var cacheControlValue = requestMessage.Headers.CacheControl;
            return cacheControlValue?.MaxAge ?? TimeSpan.FromSeconds(1800);
        }
    }

    /// <summary>
    /// Stores the raw text without validation, then reads it back through the typed Date property,
    /// which parses the HTTP date format.
    /// </summary>
    private DateTimeOffset? ConvertDateToDateTimeOffset(string headerValue)
    {
        using (var requestMessage = new HttpRequestMessage())
        {
            requestMessage.Headers.TryAddWithoutValidation("Date", headerValue);
            return requestMessage.Headers.Date;
        }
    }

    /// <summary>
    /// Given an UDP response from a device, creates an appropriate message.
    /// Note that if the message is invalid, returns null.
    /// </summary>
    public SsdpMessage TryParse(byte[] rawResponse)
    {
        // UriFormatException and NotImplementedException (from "ssdp:update") return null quietly.
        // Any other failure, such as a missing required header raising KeyNotFoundException or a
        // non-numeric MAXAGE, is logged as hex bytes before null is returned.
        SsdpMessage message = null;

        try
        {
            message = Parse(rawResponse);
        }
        catch (UriFormatException)
        {
            // thrown when location can't be parsed to Uri
        }
        catch (NotImplementedException)
        {
        }
        catch (Exception)
        {
            logger.Info("Received invalid response from " + System.BitConverter.ToString(rawResponse));
        }

        return message;
    }

    /// <summary>
    /// Throws on any unrecognised or incomplete message; callers that want null instead should use
    /// TryParse.
    /// </summary>
    public SsdpMessage Parse(byte[] rawResponse)
    {
        var responseText = System.Text.Encoding.UTF8.GetString(rawResponse);

        // Parse the response and create the appropriate message type

        var originHeaderData = ParseMessage(responseText);

        // This test must run before the later "HTTP/" branch, because it takes every HTTP response
        // that lacks NTS. Such a response, like an M-SEARCH line, becomes a search response, and
        // Cache-Control, LOCATION, ST and USN must all be present.
        if (responseText.StartsWith("M-SEARCH ", StringComparison.OrdinalIgnoreCase)
            || (responseText.StartsWith("HTTP/", StringComparison.OrdinalIgnoreCase) && !originHeaderData.ContainsKey("NTS")))
        {
            SsdpSearchResponse outMessage = new SsdpSearchResponse();
            outMessage.Headers = originHeaderData;

            outMessage.MaxAge = ConvertMaxAgeToTimeSpan(originHeaderData["Cache-Control"]);
            outMessage.IsMediaServerSearch = originHeaderData.ContainsKey("Client-Type");
            // LOCATION and USN must be absolute URIs, or the Uri constructor throws
            // UriFormatException.
            outMessage.Location = new Uri(originHeaderData["LOCATION"]);
            outMessage.NotificationType = originHeaderData["ST"];
            outMessage.Usn = new Uri(originHeaderData["USN"]);

            if (originHeaderData.ContainsKey("Correlation"))
            {
                outMessage.CorrelationId = originHeaderData["Correlation"];
            }

            // Date is optional, and a failed conversion leaves Date null instead of rejecting the
            // whole message.
            if (originHeaderData.ContainsKey("Date"))
            {
                try
                {
                    outMessage.Date = ConvertDateToDateTimeOffset(originHeaderData["Date"]);
                }
                catch (Exception) // not every field has date
                {

                }
            }

            return outMessage;
        }

        else if (responseText.StartsWith("NOTIFY ", StringComparison.OrdinalIgnoreCase))
        {
            SsdpAnnouncement outMessage = new SsdpAnnouncement();
            outMessage.Headers = originHeaderData;

            outMessage.Destination = ToIpEndpoint(originHeaderData["HOST"]);
            outMessage.Protocol = originHeaderData["NTS"];

            outMessage.MaxAge = int.Parse(originHeaderData["MAXAGE"]);
            outMessage.NotificationType = originHeaderData["ST"];

            return outMessage;
        }

        else if (responseText.StartsWith("HTTP/", StringComparison.OrdinalIgnoreCase))
        {
            string protocol;
            if (!originHeaderData.TryGetValue("NTS", out protocol))
            {
                throw new ArgumentException("A NTS field is required in a 200 response");
            }

            // "ssdp:alive" needs HOST, Cache-Control, LOCATION, NT and USN, while "ssdp:byebye"
            // below needs only HOST, NT and USN.
            if (protocol == "ssdp:alive")
            {
                SsdpSearchRequest outMessage = new SsdpSearchRequest();
                outMessage.Headers = originHeaderData;

                outMessage.Destination = ToIpEndpoint(originHeaderData["HOST"]);
                outMessage.MaxAge = ConvertMaxAgeToTimeSpan(originHeaderData["Cache-Control"]);
                outMessage.Location = new Uri(originHeaderData["LOCATION"]);
                outMessage.ServiceType = protocol;
                outMessage.NotificationType = originHeaderData["NT"];
                outMessage.Usn = new Uri(originHeaderData["USN"]);
                if (originHeaderData.ContainsKey("Correlation"))
                {
                    outMessage.CorrelationId = originHeaderData["Correlation"];
                }

                return outMessage;
            }

            else if (protocol == "ssdp:byebye")
            {
                SsdpNotification outMessage = new SsdpNotification();
                outMessage.Headers = originHeaderData;

                outMessage.Destination = ToIpEndpoint(originHeaderData["HOST"]);
                outMessage.ServiceType = protocol;
                outMessage.NotificationType = originHeaderData["NT"];
                outMessage.Usn = new Uri(originHeaderData["USN"]);

                return outMessage;
            }

            else if (protocol == "ssdp:update")
            {
                throw new NotImplementedException("This is an unsupported message !");
            }

            else
            {
                throw new ArgumentException("Invalid protocol for 200 response message :: Message received is not a 200 response !" + protocol);
            }
        }

        else
        {
            throw new ArgumentException("Received unknown UDP message");
        }
    }
}

/// <summary>
/// Base of all parsed messages; Headers is the very dictionary that ParseMessage built, so its
/// lookups stay case-insensitive.
/// </summary>
internal abstract class SsdpMessage
{
    private Dictionary<string, string> m_headers;

    public Dictionary<string, string> Headers { get => m_headers; set => m_headers = value; }
}

/// <summary>
/// Shared fields of the NTS-based messages; the parser sets ServiceType to the NTS value.
/// </summary>
internal abstract class SsdpPacket : SsdpMessage
{
    private IPEndPoint m_destination;
    private string m_notificationType;
    private string m_serviceType;
    private Uri m_usn;

    public IPEndPoint Destination { get => m_destination; set => m_destination = value; }
    public string NotificationType { get => m_notificationType; set => m_notificationType = value; }
    public string ServiceType { get => m_serviceType; set => m_serviceType = value; }
    public Uri Usn { get => m_usn; set => m_usn = value; }
    public string Host => (Destination).ToString().Split(new string[] { ":" }, StringSplitOptions.None)[0];
}

internal class SsdpNotification : SsdpPacket
{
}

internal class SsdpSearchRequest : SsdpPacket
{
    private Uri location;
    private string correlationId;
    private TimeSpan maxAge;

    public Uri Location { get => this.location; set => this.location = value; }
    public string CorrelationId { get => this.correlationId; set => this.correlationId = value; }
    public TimeSpan MaxAge { get => this.maxAge; set => this.maxAge = value; }
}

internal abstract class SsdpResponseBase : SsdpMessage
{
    private string notificationType;

    public string NotificationType { get => this.notificationType; set => this.notificationType = value; }
}

/// <summary>
/// Protocol starts from a resource string and is replaced with the NTS value when Parse builds the
/// object.
/// </summary>
internal class SsdpAnnouncement : SsdpResponseBase
{
    private IPEndPoint destination;
    private string protocol = ResourceStrings.Get(16946);
    private int maxAge;

    public IPEndPoint Destination { get => this.destination; set => this.destination = value; }
    public string Protocol { get => this.protocol; set => this.protocol = value; }
    public int MaxAge { get => this.maxAge; set => this.maxAge = value; }

    /// <summary>
    /// Joins fixed resource fragments with the field values, formatting Destination and MaxAge into
    /// two of the fragments.
    /// </summary>
    public string Describe()
    {
        return string.Concat(new string[]
        {
            ResourceStrings.Get(20468),
            string.Format(ResourceStrings.Get(20462), this.Destination),
            ResourceStrings.Get(16903),
            this.Protocol,
            ResourceStrings.Get(16910),
            string.Format(ResourceStrings.Get(20237), this.MaxAge),
            ResourceStrings.Get(20283),
            base.NotificationType,
            ResourceStrings.Get(20284)
        });
    }
}

internal class SsdpSearchResponse : SsdpResponseBase
{
    private Uri location;
    private System.TimeSpan maxAge;
    private DateTimeOffset? date;
    private bool isMediaServerSearch;
    private string correlationId;
    private Uri usn;

    public Uri Location { get => this.location; set => this.location = value; }
    public TimeSpan MaxAge { get => this.maxAge; set => this.maxAge = value; }
    public DateTimeOffset? Date { get => this.date; set => this.date = value; }
    public bool IsMediaServerSearch { get => this.isMediaServerSearch; set => this.isMediaServerSearch = value; }
    public string CorrelationId { get => this.correlationId; set => this.correlationId = value; }
    public Uri Usn { get => this.usn; set => this.usn = value; }
    /// <summary>
    /// Splits the USN text rather than an endpoint, so it returns whatever comes before the USN's
    /// first colon.
    /// </summary>
    public string Host => (Usn).ToString().Split(new string[] { ":" }, StringSplitOptions.None)[0];
}
