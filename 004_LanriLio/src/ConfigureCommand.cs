using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LanriLio;

/// <summary>Represents the Configure command.</summary>
internal sealed class ConfigureCommand : RequestBase
{
    /// <summary>
    /// Holds the adapter object exactly as received; it is read without a null check, so a command
    /// missing that field leaves this null.
    /// </summary>
    private JObject adapter;
    private JObject extraConfiguration;
    private Dictionary<String, SortedJsonObject> state;

    /// <summary>
    /// Names the reply type this command produces; it must stay paired with ConfigureResponse.
    /// </summary>
    protected override Type ResponseType {
        get { return (typeof(ConfigureResponse)); }
    }

    /// <summary>
    /// Represents the adapter serialization.
    /// </summary>
    public JObject Adapter {
        get { return (adapter); }
        private set { adapter = value; }
    }

    /// <summary>
    /// Represents the extra configuration serialization.
    /// </summary>
    public JObject ExtraConfiguration {
        get { return (extraConfiguration); }
        private set { extraConfiguration = value; }
    }

    /// <summary>
    /// Represents the state serialization.
    /// </summary>
    public Dictionary<String, SortedJsonObject> State {
        get { return (state); }
        private set { state = value; }
    }

    /// <summary>Holds the name of this message.</summary>
    public const String CommandName = "configureCommand";

    /// <summary>This is the constructor for all command messages.</summary>
    /// <param name="message">Represents the command message.</param>
    public ConfigureCommand(Message message)
        : base(message)
    {
        // The direct cast throws if the adapter field holds a non-object token such as a string or
        // array.
        Adapter = (JObject)message.Data[ResourceStrings.Lookup(6857)];
        // A missing extra-configuration field becomes an empty object, so readers never need to
        // test ExtraConfiguration for null.
        if (message.Data[ResourceStrings.Lookup(6107)] == null)
            ExtraConfiguration = new JObject();
        else
            ExtraConfiguration = (JObject)message.Data[ResourceStrings.Lookup(6107)];
        // The state map goes through a serializer carrying AxJsonConverter so each value is built
        // as a SortedJsonObject by that converter rather than by default binding.
        JsonSerializer serializer = new JsonSerializer();
        serializer.Converters.Add(new AxJsonConverter());
        // A missing state field makes the indexer return null, and calling ToObject on it throws,
        // so state is required here.
        State = message.Data[ResourceStrings.Lookup(6087)].ToObject<Dictionary<String, SortedJsonObject>>(serializer);
    }
}
