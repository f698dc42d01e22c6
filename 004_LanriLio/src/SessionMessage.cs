/*
 * Base for session messages. New messages pass the fixed id "rtsp", the reply-to "dynamic" and the
 * port argument as the type; the other constructors wrap an existing message or its JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LanriLio;

internal class SessionMessage : Message
{
    public SessionMessage(string port) : 
    base(1, "rtsp", "dynamic", port)
    {

    }

    public SessionMessage(Message m) :
    base(m)
    {

    }

    public SessionMessage(JObject jObject) :
    base(jObject)
    {

    }
}
