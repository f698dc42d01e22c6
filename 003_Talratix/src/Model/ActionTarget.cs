using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Talratix.Model
{
    /// <summary>
    /// What a mapper action reads or writes: an app variable, a device pVar or a device command.
    /// Saved inside the action's JSON under "target".
    /// </summary>
    class ActionTarget
    {
        public enum Type
        {
            AppVar,
            DevicePVar,
            DeviceCommand
        }

        [JsonProperty("targetType")][JsonConverter(typeof(StringEnumConverter))]
        public Type TargetType { get; set; }

        [JsonProperty("appVarName", NullValueHandling = NullValueHandling.Ignore)]
        public string AppVarName { get; set; }

        [JsonProperty("deviceLinkName", NullValueHandling = NullValueHandling.Ignore)]
        public string DeviceLinkName { get; set; }

        [JsonProperty("serviceName", NullValueHandling = NullValueHandling.Ignore)]
        public string ServiceName { get; set; }

        [JsonProperty("pVarName", NullValueHandling = NullValueHandling.Ignore)]
        public string PVarName { get; set; }

        [JsonProperty("commandName", NullValueHandling = NullValueHandling.Ignore)]
        public string CommandName { get; set; }

        [JsonProperty("commandArgs", NullValueHandling = NullValueHandling.Ignore)]
        public PreClearResetObservableCollection<ActionCommandArgument> CommandArgs { get; set; }

        /// <summary>
        /// The name of what is targeted: the app variable, the pVar or the command.
        /// </summary>
        [JsonIgnore]
        public string Name => TargetType == Type.AppVar ? AppVarName : TargetType == Type.DevicePVar ? PVarName : CommandName;

        /// <summary>
        /// Two targets are equal when they name the same variable or command; arguments are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ActionTarget o && o.TargetType == TargetType && o.AppVarName == AppVarName
                && o.DeviceLinkName == DeviceLinkName && o.ServiceName == ServiceName
                && o.PVarName == PVarName && o.CommandName == CommandName;
        }

        public override int GetHashCode()
        {
            return (TargetType, AppVarName, DeviceLinkName, ServiceName, PVarName, CommandName).GetHashCode();
        }
    }
}
