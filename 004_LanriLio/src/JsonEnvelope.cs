/*
 * Holds a message string together with its header dictionary and turns both into a JSON object. It
 * also defines ServiceDescriptor, an immutable set of five strings that is fixed in its
 * constructor. Both classes only store what they are given; neither checks or copies its
 * arguments.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

internal class JsonEnvelope
{
    private readonly string soapMessage;
    private readonly Dictionary<string, string> responseMessageHeaders;
    public JsonEnvelope(string xmlMessage, Dictionary<string, string> headers)
    {
        this.soapMessage = xmlMessage;
        this.responseMessageHeaders = headers;
    }

    public string SOAPMessage
    {
        get
        {
            return this.soapMessage;
        }
    }

    public Dictionary<string, string> ResponseMessageHeaders
    {
        get
        {
            return this.responseMessageHeaders;
        }
    }

    /// <summary>
    /// Builds {"soapMessage": text, "responseMessageHeaders": {name: value, ...}} with one property
    /// per header. The header dictionary must not be null, or the foreach throws.
    /// </summary>
    public JObject ToJson()
    {
        JObject retObj = new JObject();
        retObj["soapMessage"] = new JValue(this.SOAPMessage);
        retObj["responseMessageHeaders"] = new JObject();
        foreach (var header in this.ResponseMessageHeaders)
        {
            // Writing each entry through the indexer adds it to the nested object created just
            // above.
            retObj["responseMessageHeaders"][header.Key] = new JValue(header.Value);
        }

        return retObj;
    }
}


/// <summary>
/// Every field is readonly and set only in the constructor, so a descriptor cannot change after
/// creation.
/// </summary>
internal sealed class ServiceDescriptor
{
    private readonly string identifier;
    private readonly string name;
    private readonly string category;
    private readonly string version;
    private readonly string path;

    public ServiceDescriptor(string identifier, string name, string category, string version, string path)
    {
        this.identifier = identifier;
        this.name = name;
        this.category = category;
        this.version = version;
        this.path = path;
    }

    public string Identifier
    {
        get
        {
            return this.identifier;
        }
    }

    public string Name
    {
        get
        {
            return this.name;
        }
    }

    public string Category
    {
        get
        {
            return this.category;
        }
    }

    public string Version
    {
        get
        {
            return this.version;
        }
    }

    public string Path
    {
        get
        {
            return this.path;
        }
    }

}
