/*
 * Links an app's mapping rules to on-screen widgets in both directions. Get keeps one Mapper per
 * app address in a static dictionary and replaces it only when the rule set's JSON text changes.
 * Widgets then Register under their mapping id and are seeded from the app's cached mapper
 * messages. A UI event passes through HandleUIEventAsync, which finds the rule's action, builds a
 * JSON command in GetUiMessage and sends it on the Switcher client. Incoming parsed messages pass
 * through HandleMessage, which pushes values to registered widgets whose followed rule matches.
 * StartObserving and StopObserving register and deregister this instance with the Switcher client.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Talratix.Message;
using Talratix.ViewModel.AppInterface.ControlPanel;
using System.Threading;
using Talratix.ViewModel.AppInterface;

namespace Talratix.Model
{
    /// <summary>
    /// One mapper per each DApp.  This class models the UIMapperMessageDef, but adds functional methods for responding 
    /// to its actions.
    /// </summary>
    class Mapper
    {
        #region Instance Fields

        /// <summary>
        /// Source of the rule table. Its JSON text also defines equality and the hash code.
        /// </summary>
        private readonly MapperDef MapperDef;
        /// <summary>
        /// Maps a mapping id to the widget currently shown for it. Each id holds one widget, and a
        /// later registration replaces an earlier one.
        /// </summary>
        private Dictionary<int, WidgetVM> MappingIdsToWidgetVms { get; } = new Dictionary<int, WidgetVM>();

        #endregion Instance Fields

        #region Properties

        /// <summary>
        /// Returns the definition's own collection, not a copy. Each rule pairs a mapping id with
        /// an action and a Follow flag.
        /// </summary>
        public ObservableCollection<MapperRule> MapperTable
        {
            get => MapperDef.Mappings;
        }

        public string DAppAddress { get; }

        /// <summary>
        /// The Switcher connection to use.
        /// </summary>
        private SwitcherClient Switcher
        {
            // Read on every use, so a replaced AppContext.AsyncClient is picked up without
            // rebuilding the mapper.
            get => AppContext.AsyncClient;
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Private, so instances come only from Get, which decides whether the new one replaces the
        /// cached one.
        /// </summary>
        private Mapper(MapperDef mapperDef, string dAppAddr)
        {
            MapperDef                       = mapperDef;
            DAppAddress                     = dAppAddr;
        }

        #endregion Constructors

        #region Instance Methods

        public void StartObserving()
        {
            Switcher.Register(this);
        }

        public void StopObserving()
        {
            Switcher.Deregister(this);
        }

        /// <summary>
        /// Stores the widget, then seeds it from the app's mapper cache so it shows the current
        /// value at once. Single throws if no rule, or more than one rule, has the widget's mapping
        /// id, so mapping ids must be unique in the table. Unlike HandleMessage, this path does not
        /// check the Follow flag.
        /// </summary>
        public void Register(WidgetVM vm)
        {
            MappingIdsToWidgetVms[vm.MappingId] = vm;
            GetAction(vm.MappingId);

            // Now, send a faked message to the widget, in case the mapped value changed while the widget was gone, to reinitialize it.
            var mapping = MapperTable.Single(r => r.MappingId == vm.MappingId);

            foreach(ParsedMapperMessage pmm in AppContext.DataModel.GetAppMapperCache(DAppAddress))
            {
                if (MappingMatches(mapping, pmm))
                {
                    vm.MapperSetValue(pmm.Value);
                    // Stops at the first match in the cache's enumeration order, so any later
                    // matching entries are not applied.
                    return;
                }
            }
        }

        /// <summary>
        /// Removes by mapping id only while this widget still holds it, so another widget that took over the same id stays.
        /// </summary>
        public void Deregister(WidgetVM vm)
        {
            // The check uses reference identity, not Equals. For example, if widget A registered
            // id 5 and widget B then registered id 5, A's Deregister finds B and leaves it in
            // place.
            if (MappingIdsToWidgetVms.TryGetValue(vm.MappingId, out WidgetVM current) && ReferenceEquals(current, vm))
                MappingIdsToWidgetVms.Remove(vm.MappingId);
        }

        /// <summary>
        /// Two mappers are equal when their addresses match and their definitions serialize to the
        /// same JSON text, so a reloaded but identical definition counts as equal. DAppAddress must
        /// not be null here, because Equals is called on it directly.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is Mapper mapper)
                   && (DAppAddress.Equals(mapper.DAppAddress))
                   && (MapperDef.ToJson().ToString().Equals(mapper.MapperDef.ToJson().ToString()));
        }

        /// <summary>
        /// Built from the same two values as Equals, so equal mappers get the same hash. If both
        /// parts hash to 0, the result is 17 * 29 = 493, then 493 * 29 = 14297. The unchecked block
        /// lets larger values wrap around instead of throwing, even in a checked build.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 29 + (DAppAddress == null ? 0 : DAppAddress.GetHashCode());
                hash = hash * 29 + (MapperDef == null ? 0 : MapperDef.ToJson().ToString().GetHashCode());
                return hash;
            }
        }

        /* Handling of UI Event to cause Switcher Message Send */
        public async Task<JObject> HandleUIEventAsync(int mappingId, object value, CancellationToken ctoken)
        {
            // Every path that does not send returns an empty JObject rather than null. That covers
            // an app that is not Started, a rule whose action is null, and GetUiMessage returning
            // null (device offline, Get operation, or a command target under Set). Otherwise the
            // Switcher's reply is returned as it is, and ctoken is used only for the send.
            if (IsAppRunning())
            {
                // GetAction throws InvalidOperationException if no rule has this mapping id. Only
                // a rule whose Action is null reaches the empty result just below.
                var action = GetAction(mappingId);

                if (action == null)
                    return new JObject();

                var msg = GetUiMessage(action, value);

                return msg == null 
                    ? new JObject() 
                    : await Switcher.SendMessageAsync(msg, ctoken);
            }
            Serilog.Log.Debug($"{nameof(Mapper)}.{nameof(HandleUIEventAsync)} - DApp not running, not sending message");

            return new JObject();
        }

        /// <summary>
        /// Returns false when the app is missing from the data model: the null-conditional yields a
        /// null status, which never equals Started.
        /// </summary>
        private bool IsAppRunning()
        {
            return AppContext.DataModel.GetHomeApp(DAppAddress)?.Status == AppStatus.Started;
        }

        private bool IsDeviceConnected(string addr)
        {
            var device = AppContext.DataModel.GetHomeDevice(addr);

            // A device the data model does not know counts as not connected.
            return device == null ? false : device.Connected;
        }

        /// <summary>
        /// Builds the Switcher command for one action, or returns null when nothing should be sent.
        /// For Set, the value comes from the rule's valuation expression when the source is Fixed,
        /// and from the widget otherwise. For ExecuteCommand, the widget value is ignored and the
        /// arguments come from the rule's command definition. Each non-null result carries dst and
        /// data.type.
        /// </summary>
        private JObject GetUiMessage(MapperAction action, object value)
        {
            JObject msg = null;
            string deviceAddr;

            switch (action.Operation)
            {
                case MapperAction.OperationType.Set:
                    object setValue = null;

                    switch (action.ValSource)
                    {
                        case MapperAction.ValueSource.Fixed:
                            if (action.UsesValuationExpression)
                            {
                                setValue = action.ValuationExpression;
                            }
                            else
                            {
                                // this is an invalid state, we might crash if this actually happens but that's otherwise as good as any other error path.
                                // not actually sure why valuation expression is optional when the value source is fixed.
                                DebugAlert.Fail("Invalid State: Null Valuation Expression. A fixed value source should always have a valuation expression.");
                                // After the alert, the widget's value is used in place of the
                                // missing expression.
                                setValue = value;
                            }
                            break;

                        case MapperAction.ValueSource.Input:
                        default:
                            setValue = value;

                            break;
                    }

                    // Example: a null value for an Integer or Number rule is sent as the number 1.
                    // For any other type, such as String, it is sent as the string "1".
                    if (setValue == null) // Should never happen unless there's a bug in the widget that causes this method to send a null value. If that were the case, we don't want to crash, we just want to send 1 for booleans.
                    {
                        if (action.ValueConstraint.ValueDataType == MapperAction.ValueDataType.Integer
                            || action.ValueConstraint.ValueDataType == MapperAction.ValueDataType.Number)
                        {
                            setValue = 1;
                        }
                        else
                        {
                            setValue = "1"; // If booleans are converted to integers, 0 is false, 1 is true.
                        }
                    }

                    switch (action.Target.TargetType)
                    {
                        case ActionTarget.Type.AppVar:
                            // The app receives {dst: app address, data: {type: setAppVarsCommand,
                            // appVarValues: [[name, value]]}}, which is a list holding one pair.
                            msg = new JObject
                            {
                                ["dst"] = DAppAddress,
                                ["data"] = new JObject
                                {
                                    ["type"] = "setAppVarsCommand",
                                    ["appVarValues"] = new JArray()
                                    {
                                        new JArray()
                                        {
                                            action.Target.AppVarName,
                                            setValue
                                        }
                                    }
                                }
                            };
                            break;

                        case ActionTarget.Type.DevicePVar:
                            // This can be null when the link or the linked device is not found.
                            // The connection check below then decides whether anything is sent.
                            deviceAddr = GetDeviceAddr(action);

                            if (!IsDeviceConnected(deviceAddr))
                            {
                                Serilog.Log.Debug($"Device {deviceAddr} not connected for link {action.Target.DeviceLinkName}");
                                // Returning null here makes HandleUIEventAsync return an empty
                                // JObject without sending.
                                return null;
                            }
                            // Addressed to the device rather than the app. Each entry is a triple
                            // of service name, PVar name and value.
                            msg = new JObject
                            {
                                ["dst"] = deviceAddr,
                                ["data"] = new JObject
                                {
                                    ["type"] = "setSoftPanelPVarsCommand",
                                    ["pVarValues"] = new JArray()
                                    {
                                        new JArray()
                                        {
                                            action.Target.ServiceName,
                                            action.Target.PVarName,
                                            setValue
                                        }
                                    }

                                }
                            };
                            break;

                        // This is done at a higher level of logic, since a command shouldn't have a setValue.
                        case ActionTarget.Type.DeviceCommand:
                            // msg stays null, so nothing is sent for this combination.
                            DebugAlert.Fail("Target Type is Command, but operation is not ExecCommand. Failing.");
                            break;

                        default:
                            // Any other target type throws.
                            throw new ArgumentOutOfRangeException();
                    }
                    break;

                case MapperAction.OperationType.ExecuteCommand:
                    deviceAddr = GetDeviceAddr(action);

                    if (!IsDeviceConnected(deviceAddr))
                    {
                        Serilog.Log.Debug($"Device {deviceAddr} not connected for link {action.Target.DeviceLinkName}");
                        return null;
                    }
                    // Unlike Set, this path does not use the widget's value. The service, the
                    // command and the arguments all come from the rule.
                    msg = new JObject
                    {
                        ["dst"] = deviceAddr,
                        ["data"] = new JObject
                        {
                            ["type"] = "execSoftPanelCmdCommand",
                            ["serviceId"] = action.Target.ServiceName,
                            ["commandId"] = action.Target.CommandName
                        }
                    };
                    var commandArgs = new JArray();

                    // Each argument becomes a [ParamName, value] pair, with the stored value
                    // converted to its declared type by DataValueVM.GetValueByType. An argument of
                    // any type other than String, Integer or Number is skipped after the alert,
                    // and the command is still sent with the remaining arguments.
                    foreach (var arg in action.Target.CommandArgs)
                    {
                        if (arg.ValueDataType != MapperAction.ValueDataType.String &&
                            arg.ValueDataType != MapperAction.ValueDataType.Integer &&
                            arg.ValueDataType != MapperAction.ValueDataType.Number)
                        {
                            DebugAlert.Fail("Command Argument has invalid data type. Invalid mapper.");
                            continue;
                        }
                        var valToSend = DataValueVM.GetValueByType(arg.Value, arg.ValueDataType);

                        commandArgs.Add(new JArray()
                        {
                            arg.ParamName,
                            valToSend
                        });
                    }
                    msg["data"]["commandArgs"] = commandArgs;
                    break;

                case MapperAction.OperationType.Get:
                    // A Get rule produces no command; msg stays null, so nothing is sent.
                    DebugAlert.Fail("Attempt to handle a UI Event for a widget of operation type Get. How is this possible.");
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            return msg;
        }

        /// <summary>
        /// Resolves a rule's device link to a device address, using the app's DeviceLinks and the
        /// data model. Returns null for a target that is not a device, for an unknown link name, or
        /// for a missing device. The app must exist in the data model, because GetHomeApp's result
        /// is dereferenced directly. SingleOrDefault throws if two links share the same name.
        /// </summary>
        public string GetDeviceAddr(MapperAction action)
        {
            if (action.Target.TargetType == ActionTarget.Type.DevicePVar
                || action.Target.TargetType == ActionTarget.Type.DeviceCommand)
            {
                var devLink = AppContext.DataModel.GetHomeApp(DAppAddress).DeviceLinks
                    .SingleOrDefault(l => l.LinkName == action.Target.DeviceLinkName);

                if (devLink != null)
                {
                    return AppContext.DataModel.GetHomeDevice(devLink.LinkedDeviceName, devLink.LinkedDeviceOwnerName)?.Addr;
                }
            }
            return null;
        }

        // Handling of Incoming Events and Pvar Messages to cause UI Changes
        public void HandleMessage(ParsedMapperMessage parsedMessage)
        {
            // A null message is ignored rather than treated as an error.
            if (parsedMessage == null)
                return;

            // Several rules can match one message, so a single update can reach several widgets.
            // Rules without Follow are skipped, and so are mapping ids with no registered widget.
            foreach (var mapping in MapperTable)
            {
                if (mapping.Follow)
                {
                    if (MappingMatches(mapping, parsedMessage) && MappingIdsToWidgetVms.ContainsKey(mapping.MappingId))
                    {
                        MappingIdsToWidgetVms[mapping.MappingId].MapperSetValue(parsedMessage.Value);
                    }
                }
            }
        }

        internal MapperAction GetAction(int mappingId)
        {
            return MapperTable.First(x => x.MappingId == mappingId).Action;
        }

        /// <summary>
        /// Example: a DevicePVar rule with link L, service S and PVar P matches a DevicePVar
        /// message whose service and PVar are S and P. The message can list several link names, and
        /// it is enough for any one of them to be L.
        /// </summary>
        private bool MappingMatches(MapperRule mapping, ParsedMapperMessage message)
        {
            var target          = mapping.Action.Target;
            var mappingTargetType    = mapping.Action.Target.TargetType;

            // Different kinds never match; for example, an AppVar rule is never matched against a
            // PVar update.
            if (mappingTargetType != message.UpdateSourceType) // AppVar, PVar
                return false;

            switch (mappingTargetType)
            {
                case ActionTarget.Type.AppVar:
                    if (target.AppVarName != message.SourceAppVarName)
                        return false;
                    break;

                case ActionTarget.Type.DevicePVar:
                    if (!message.SourceDeviceLinkNames.Contains(target.DeviceLinkName)
                        || target.ServiceName != message.SourceDeviceServiceName
                        || target.PVarName != message.SourceDevicePVarName)
                        return false;
                    break;

                default:
                    // DeviceCommand and any other target type never match, so command rules never
                    // receive incoming values.
                    return false;
            }

            return true;
        }
        #endregion Instance Methods

        #region Static Methods

        // static cache since App UIs are recreated when re-navigating to them.
        // DAppAddress -> Mapper
        private static Dictionary<string, Mapper> MapperDictionary = new Dictionary<string, Mapper>();

        /* This is the only point of entry into a Mapper*/
        public static Mapper Get(MapperDef mapperDef, string dAppAddress)
        {
            // A new instance is built on every call but kept only when the address is new or the
            // definition's JSON differs from the cached one. When nothing has changed, the cached
            // instance is returned, so widgets registered on it stay in place. When the definition
            // has changed, the new mapper starts with no registered widgets. The dictionary is
            // static and shared by every caller.
            var mapper = new Mapper(mapperDef, dAppAddress);

            if (!MapperDictionary.ContainsKey(dAppAddress)
                || !MapperDictionary[dAppAddress].Equals(mapper))
            {
                MapperDictionary[dAppAddress] = mapper;
            }
            return MapperDictionary[dAppAddress];
        }

        public static Mapper GetCached(string dAppAddress)
        {
            // Throws KeyNotFoundException unless Get has already been called for this address.
            if (!MapperDictionary.TryGetValue(dAppAddress, out Mapper mapper))
            {
                throw new KeyNotFoundException("You tried to get a cached mapper for an app before caching the initial mapper.  Don't do that.");
            }
            return mapper;
        }
        #endregion Static Methods
    }
}
