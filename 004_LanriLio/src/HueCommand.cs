/*
 * Holds one command read from a JObject and turns it into an HttpRequest. The matching
 * HttpResponse is wrapped back into JSON carrying the status code and the body decoded as UTF-8
 * text.
 */
using System;
using System.Text;
using Newtonsoft.Json.Linq;

internal class HueCommand
{
    private string _RelativeUri;
    private string _Body;
    private string _Id;

    public HueCommand(JObject actionCommand)
    {
        // The Path value becomes Id, which ToRequest uses as the HTTP method.
        Id = (string)actionCommand["Path"];

        // Query and Body are optional; when absent, those properties stay null.
        if (actionCommand["Query"] != null)
            RelativeUri = (string)actionCommand["Query"];

        if (actionCommand["Body"] != null)
            Body = (string)actionCommand["Body"];
    }

    public string RelativeUri
    {
        get { return _RelativeUri; }
        set { _RelativeUri = value; }
    }

    public string Body
    {
        get { return _Body; }
        set { _Body = value; }
    }

    public string Id
    {
        get { return _Id; }
        set { _Id = value; }
    }

    public JObject ToJson(HttpResponse response)
    {
        var actionCommandData = new JObject()
        {
            ["HTTPStatusCode"] = (int)response.Code
        };

        var body = Encoding.UTF8.GetString(response.Body);
        actionCommandData["Body"] = body;

        return actionCommandData;
    }

    public HttpRequest ToRequest(Uri url)
    {
        var request = new HttpRequest();
        request.Method = Id;
        // RelativeUri is resolved against the base url, so a value with a leading slash replaces
        // the base path.
        request.Url = new Uri(url, RelativeUri);

        switch (Body)
        {
            // Default is listed first but only runs for non-empty bodies; null and empty leave
            // request.Body unassigned.
            default:
                request.Body = Encoding.UTF8.GetBytes(Body);
                break;

            case null:
            case "":
                // empty string body means client does not submit body content, so no encoding needed.
                break;
        }

        return request;
    }
}
