/*
 * Models a mapper definition as a list of rules and round-trips it through JSON. Each rule ties an
 * action on a device variable, a device command or an app variable to an optional widget and an
 * optional message. MapperDef owns the rule collection, the highest assigned rule id and a
 * presentation that holds the control panel. On load, its JSON constructor builds each MapperRule,
 * and each rule builds its MapperAction with a value constraint and a target. Saving runs back
 * through the ToJson methods, and the editor's factories create new rules that AddRow numbers.
 * MapperMessageProperties picks a settings subclass for each message kind.
 */
using Talratix.ViewModel;
using Talratix.ViewModel.AppInterface.Editor;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Talratix.Model
{
	#region TOP-LEVEL CLASSES

	/// <summary>
	/// Properties of a MapperAction.
	/// </summary>
	class MapperAction : BaseObservable
	{
		/// <summary>
		/// Written by name with ToString and parsed case-insensitively on load. Missing or
		/// unparseable text falls back to the first member, Get.
		/// </summary>
		public enum OperationType
		{
			Get,                // receive value of external pvar; send to target internal appvar
			Set,                // set value of external pvar
			ExecuteCommand      // devices only
		}

		/// <summary>
		/// Filled from the variable's VarType by the device-variable constructor: Empty becomes
		/// NoSelection and Object becomes Structure.
		/// </summary>
		internal enum ValueDataType
		{
			NoSelection,
			String,
			Number,
			Integer,
			Structure
		}

		/// <summary>
		/// A missing or unparseable value in JSON loads as NoSelection, the first member.
		/// </summary>
		public enum ValueSource
		{
			NoSelection,
			Input,
			Fixed
		}

		/// <summary>
		/// When a definition has both a bound and enum constants, the constructor picks Range and
		/// the enum constants are not copied.
		/// </summary>
		internal enum ConstraintType
		{
			None,
			Range,
			Enum
		}

		/// <summary>
		/// JSON property names shared by ToJson and the deserialization constructor.
		/// MapperRule.ToJson also uses ValueDescriptorKey to inject an initial value into an action
		/// it has already serialized.
		/// </summary>
		public const string OperationTypeKey = "operation";
		public const string ValueDescriptorKey = "valueDescriptor";
		public const string OperandTargetKey = "target";
		public const string ValuationExpressionKey = "valuationExpression";
		public const string ValueSourceKey = "valueSource";
		public const string RowDescriptionKey = "rowDescription";

		// Backing fields
		private ActionTarget target;
		private OperationType operation;
		private ActionValueConstraint valueConstraint;
		private ValueSource valSource;
		private string valuationExpression;
		private string rowDescription;

		public ActionTarget Target { get => target; set { target = value; OnPropertyChanged(); } }
		/// <summary>
		/// Also raises a change for IsCommand, because IsCommand is computed from Operation and has
		/// no notification of its own.
		/// </summary>
		public OperationType Operation { get => operation; set { operation = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsCommand)); } }
		public ActionValueConstraint ValueConstraint { get => valueConstraint; set { valueConstraint = value; OnPropertyChanged(); } }
		public ValueSource ValSource { get => valSource; set { valSource = value; OnPropertyChanged(); } }
		/// <summary>
		/// Also raises a change for UsesValuationExpression, which is derived from this value.
		/// </summary>
		public string ValuationExpression { get => valuationExpression; set { valuationExpression = value; OnPropertyChanged(); OnPropertyChanged(nameof(UsesValuationExpression)); } }
		public string RowDescription { get => rowDescription; set { rowDescription = value; OnPropertyChanged(); } }

		public bool IsCommand { get => Operation == OperationType.ExecuteCommand; }
		/// <summary>
		/// Only null counts as no expression; an empty string still reports true.
		/// </summary>
		public bool UsesValuationExpression { get => ValuationExpression != null; }

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		public MapperAction(JObject json)
		{
			// The TryParse result is ignored. On failure the out value is the enum default, so a
			// bad operation string silently loads as Get.
			Enum.TryParse(json.StringOrEmpty(OperationTypeKey), true, out OperationType deserializedOperation);
			Operation = deserializedOperation;
			// The constraint is built only when the descriptor exists and has children. An empty
			// object leaves ValueConstraint null, and ToJson then omits the descriptor.
			if (json[ValueDescriptorKey] != null  && json[ValueDescriptorKey].HasValues)
				ValueConstraint = new ActionValueConstraint((JObject) json[ValueDescriptorKey]);
			// Target stays null when the key is absent.
			Target = json[OperandTargetKey]?.ToObject<ActionTarget>();
			// A null default keeps UsesValuationExpression false when the key is missing; ToJson
			// writes the key back only when the value is non-null.
			ValuationExpression = json.StringOrDefault(ValuationExpressionKey, null);
            // Defaults to an empty string, so this value is not null after loading.
            RowDescription = json.StringOrDefault(RowDescriptionKey, string.Empty);

            // On failure dSource is the enum default, NoSelection.
            Enum.TryParse(json.StringOrEmpty(ValueSourceKey), true, out ValueSource dSource);
            ValSource = dSource;
		}

        /// <summary>
        /// Construct a Get, or a Set (determined by op) for a device pvar
        /// </summary>
        public MapperAction(string deviceName, string serviceName, string pVarName, VariableDef pVarDef, OperationType op)
        {

            Operation = op;
            ValueConstraint = new ActionValueConstraint();

            // The variable's type chooses both the value data type and the kind of constraint.
            // Only the Integer and Number branches can produce a Range.
            switch (pVarDef.Type)
            {
                case VarType.Integer:
                    var iVarDef = (IntegerVarDef)pVarDef;
                    ValueConstraint.ValueDataType = ValueDataType.Integer;
                    // Either bound alone is enough for a Range, and the missing side widens to the
                    // type's extreme. For example, min 0 with no max gives Range with Min 0 and
                    // Max long.MaxValue.
                    if (iVarDef.min != null || iVarDef.max != null)
                    {
                        ValueConstraint.ConstraintType = ConstraintType.Range;
                        ValueConstraint.Min = iVarDef.min ?? long.MinValue;
                        ValueConstraint.Max = iVarDef.max ?? long.MaxValue;
                    }
                    else if (iVarDef.TypeEnum != null)
                    {
                        ValueConstraint.ConstraintType = ConstraintType.Enum;
                    }
                    else
                    {
                        ValueConstraint.ConstraintType = ConstraintType.None;
                    }
                    break;

                case VarType.Number:
                    var nVarDef = (NumberVarDef)pVarDef;
                    ValueConstraint.ValueDataType = ValueDataType.Number;
                    if(nVarDef.min != null || nVarDef.max != null)
                    {
                        ValueConstraint.ConstraintType = ConstraintType.Range;
                        // double.MinValue is the most negative finite double, not the smallest
                        // positive one, so an open lower bound really is unbounded.
                        ValueConstraint.Min = nVarDef.min ?? double.MinValue;
                        ValueConstraint.Max = nVarDef.max ?? double.MaxValue;
                    }
                    else if (nVarDef.TypeEnum != null)
                    {
                        ValueConstraint.ConstraintType = ConstraintType.Enum;
                    }
                    else
                    {
                        ValueConstraint.ConstraintType = ConstraintType.None;
                    }
                    break;

                case VarType.Object:
                    // No constraint type is set in this branch, so it keeps whatever
                    // ActionValueConstraint starts with.
                    ValueConstraint.ValueDataType = ValueDataType.Structure;
                    break;

                case VarType.String:
                    ValueConstraint.ValueDataType = ValueDataType.String;
                    if (pVarDef.TypeEnum != null)
                    {
                        ValueConstraint.ConstraintType = ConstraintType.Enum;
                    }
                    else
                    {
                        ValueConstraint.ConstraintType = ConstraintType.None;
                    }
                    break;

                case VarType.Empty:
                    ValueConstraint.ValueDataType = ValueDataType.NoSelection;
                    ValueConstraint.ConstraintType = ConstraintType.None;
                    break;

                default:
                    // An unknown type only raises a debug alert. Construction continues with the
                    // constraint's data type and constraint type left at their initial values.
                    DebugAlert.Fail("Unknown pVarDef Type. Did you forget to add a case?");
                    break;
            }

            // Enum constants are copied as strings only when Enum was chosen. A definition that
            // also has bounds therefore keeps its range and drops its constants.
            if(ValueConstraint.ConstraintType == ConstraintType.Enum)
            {
                foreach (object constant in pVarDef.TypeEnum)
                    ValueConstraint.EnumConstants.Add(constant.ToString());
            }

            // The target is always a device variable, for both Get and Set.
            Target = new ActionTarget
            {
                DeviceLinkName = deviceName,
                ServiceName = serviceName,
                PVarName = pVarName,
                TargetType = ActionTarget.Type.DevicePVar
            };
        }

        /// <summary>
        /// Construct a Set, for an app variable
        /// </summary>
        public MapperAction(string appVarName, OperationType op)
        {
            // Only the app variable name is set on the target. The value data type and TargetType
            // keep their initial values.
            Operation = op;
            ValueConstraint = new ActionValueConstraint { ConstraintType = ConstraintType.None };
            Target = new ActionTarget {AppVarName = appVarName};
        }

        /// <summary>
        /// Construct an ExecuteCommand, for a device command
        /// </summary>
        public MapperAction(string deviceLinkName, string serviceName, string cmdName, CommandDef cmdDef)
        {
            // No ValueConstraint is created here, so it stays null. ToJson then omits the
            // descriptor, and GetDataType cannot be used on such an action.
            Operation = OperationType.ExecuteCommand;
            Target = new ActionTarget
            {
                DeviceLinkName = deviceLinkName,
                ServiceName = serviceName,
                CommandName = cmdName,
                CommandArgs = new PreClearResetObservableCollection<ActionCommandArgument>(),
                TargetType = ActionTarget.Type.DeviceCommand
            };
            // Adds one argument per parameter, in the order SortedParams yields them.
            foreach(VariableDef paramDef in cmdDef.SortedParams)
                Target.CommandArgs.Add(new ActionCommandArgument(paramDef));	
        }

        /// <summary>
        /// Serialization method.
        /// </summary>
        public JObject ToJson()
		{
			// Enums are written by name, matching the case-insensitive parse on load. Target is
			// converted with Json.NET's JObject.FromObject.
			JObject json = new JObject
			{
				{OperationTypeKey, Operation.ToString()},
				{OperandTargetKey, JObject.FromObject(Target)},
				{RowDescriptionKey, RowDescription },
                {ValueSourceKey, ValSource.ToString() }
			};
            // Valuation expression is nullable. If null, then we don't add it to output.
            if (ValueConstraint != null)
            {
                // Skipped when the action has no constraint, as with command actions.
                json[ValueDescriptorKey] = ValueConstraint.ToJson();
            }
            if (ValuationExpression != null)
                json[ValuationExpressionKey] = ValuationExpression;

            return json;
		}

		/// <summary>
		/// Requires a non-null ValueConstraint.
		/// </summary>
		public ValueDataType GetDataType() => ValueConstraint.ValueDataType;
	}

    class MapperDef : BaseObservable
    {
        public const string MappingsKey        = "mappings";
        public const string HighestMappingIdKey = "highestMappingId";
        public const string PresentationKey    = "presentation";
        public const string SchemaVersionKey   = "schemaVersion";

        public const string MapperDefKey           = "mapperDef";
        public const string MapperInterfaceIdentifier = "mapper-interface";

        /// <summary>
        /// The only schema version the deserialization constructor accepts.
        /// </summary>
        public const string SCHEMA_VERSION_1 = "1.0";

        // backing fields
        private string schemaVersion;
        private MapperPresentation presentation;

        public string SchemaVersion { get => schemaVersion; set { schemaVersion = value; OnPropertyChanged(); } }
        public ObservableCollection<MapperRule> Mappings { get; } = new ObservableCollection<MapperRule>();
        /// <summary>
        /// The largest id handed out so far. AddRow raises it; RemoveRow never lowers it, so ids
        /// freed by removing a rule are not handed out again.
        /// </summary>
        public int HighestMappingId;
		public MapperPresentation Presentation { get => presentation; set { presentation = value; OnPropertyChanged(); } }

        public MapperDef()
        {
            // A new definition starts at the current schema with an empty presentation.
            SchemaVersion = SCHEMA_VERSION_1;
            Presentation = new MapperPresentation();
        }

        /// <summary>
        /// Deserialization constructor
        /// </summary>
        internal MapperDef(JObject json)
        {
            // With null input, SchemaVersion and Presentation stay null and Mappings stays empty.
            if (json == null) return;
            SchemaVersion = json.StringOrDefault(SchemaVersionKey, "None");
            // Any other version, including a missing one read as "None", stops here. The result
            // has no mappings, HighestMappingId 0 and a null Presentation.
            if (SchemaVersion != SCHEMA_VERSION_1) return;

            // A rule whose action failed to build keeps a null Action and is dropped rather than
            // added.
            foreach (JToken token in (JArray) json[MappingsKey])
            {
                var m = new MapperRule((JObject)token);
                if (m.Action != null)
                    Mappings.Add(m);
            }
            // The explicit cast needs the key to exist and hold a number.
            HighestMappingId = (int) json[HighestMappingIdKey];
            Presentation = new MapperPresentation((JObject) json[PresentationKey]);
        }

        /// <summary>
        /// Serialization method.
        /// </summary>
        /// <returns></returns>
        public JObject ToJson()
        {
            var mappingsJson = new JArray();
            foreach (var model in Mappings)
            {
                mappingsJson.Add(model.ToJson());
            }
            // A null Presentation is written as a JSON null value.
            return new JObject
            {
                {SchemaVersionKey, SchemaVersion},
                {MappingsKey, mappingsJson},
                {HighestMappingIdKey, HighestMappingId},
                {PresentationKey,
                    Presentation?.ToJson()}
            };
        }

        /// <summary>
        /// Create a copy of this object using the serialization methods
        /// </summary>
        public MapperDef Copy() => new MapperDef(ToJson());

        /// <summary>
        /// Validate the overall container.
        /// </summary>
        private bool Validate()
        {
            return false;
        }

        /// <summary>
        /// Ids come from the counter and replace any id already on the rule. For example, with
        /// HighestMappingId 4 the new rule gets 5, and the counter becomes 5.
        /// </summary>
        public void AddRow(MapperRule model)
        {
            model.MappingId = GetNextMappingId();
            Mappings.Add(model);
            HighestMappingId = model.MappingId;
        }

        public void RemoveRow(MapperRule model)
        {
            // Removes the first equal instance and leaves HighestMappingId unchanged.
            Mappings.Remove(model);
        }

        private int GetNextMappingId() => HighestMappingId + 1;
    }

    /// <summary>
    /// One row of the mapper: an action plus an optional widget and message. It also holds validity
    /// flags that decide whether the row is written as enabled.
    /// </summary>
    class MapperRule : BaseObservable
    {
        public const string MappingIdKey = "mappingId";
        public const string EnabledKey = "enabled";
        private const string ActionKey = "action";
        private const string WidgetKey = "widget";
        public const string MessageKey = "message";
        private const string FollowKey = "follow";
        private const string PersistKey = "persist";

        /// <summary>
        /// A unique identifier for a particular <i>widget</i> or <i>notification</i>.
        /// </summary>
        private int mappingId;
        private bool enabled;
        private MapperAction action;
        private InterfaceElement widget;
        private InterfaceElement message;

        public int MappingId { get => mappingId; set { mappingId = value; OnPropertyChanged(); } }
        public bool Enabled { get => enabled; set { enabled = value; OnPropertyChanged(); } }
        public MapperAction Action { get => action; set { action = value; OnPropertyChanged(); } }
        public InterfaceElement Widget { get => widget; set { widget = value; OnPropertyChanged(); } }
        public InterfaceElement Message { get => message; set { message = value; OnPropertyChanged(); } }

        /// <summary>
        /// Command rows only trigger a debug alert here; the value is still read or stored. Action
        /// must already be set, because both accessors read Action.IsCommand.
        /// </summary>
        public string AccessLevel
        {
            get
            {
                if(Action.IsCommand) DebugAlert.Fail("AccessLevel is an invalid property for Commands.");
                return accessLevel;
            }
            set
            {
                if (Action.IsCommand) DebugAlert.Fail("AccessLevel is an invalid property for Commands.");
                accessLevel = value;
            }
        }

        /// <summary>
        /// Only enabled rows with a message of a real kind appear in the home mapper editor.
        /// </summary>
        public bool ShowInHomeMapperEditor => Enabled && Message!=null && Message.MessageType != InterfaceElement.MessageKind.None;
        /// <summary>
        /// A row is valid only if every check flag is true and it is not deprecated. The flags are
        /// public fields that start true.
        /// </summary>
        public bool RowIsValid => DataRangeMinValid && DataRangeMaxValid && DataRangeValid && ValExprValid && !IsDeprecated;
        /// <summary>
        /// The default access level, kept by rules from FromAppVar and FromCommand.
        /// </summary>
        private string accessLevel = "rw";
        public bool DataRangeMinValid = true;
        public bool DataRangeMaxValid = true;
        public bool DataRangeValid = true;
        public bool ValExprValid = true;

        /// <summary>
        /// Set only by the deserialization constructor. ToJson recomputes the written follow value
        /// instead of reading this field.
        /// </summary>
        public readonly bool Follow;
        public bool IsDeprecated;

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        /// <param name="json"></param>
        public MapperRule(JObject json)
        {
            // Only JsonSerializationException is caught. Values assigned before the failure stay,
            // later steps are skipped, and Action stays null if its constructor threw.
            try
            {
                // A missing id loads as -1.
                MappingId = json.IntOrDefault(MappingIdKey, -1);
                Enabled = json.BoolOrDefault(EnabledKey, false);
                Action = new MapperAction((JObject) json[ActionKey]);
                if (json[WidgetKey] != null)
                Widget = new InterfaceElement((JObject)json[WidgetKey], MappingId);
                if(json[MessageKey] != null)
                Message = new InterfaceElement((JObject)json[MessageKey], MappingId);
                Follow = json.BoolOrDefault(FollowKey, false);
            }
            catch (JsonSerializationException e)
            {
                Log.Error(e.Message);
            }
        }

        /// <summary>
        /// Null object constructor
        /// </summary>
        private MapperRule() { }

        /// <summary>
        /// Serialization Method.
        /// </summary>
        public JObject ToJson()
        {
            // Looks up the widget kind, or None when there is no widget; the result may be null,
            // and every later use checks for that.
            var widgetInfo = WidgetInfo.Get(Widget?.WidgetType ?? InterfaceElement.WidgetKind.None);
            // Enabled is recomputed rather than taken from the property: true only if the row is
            // valid and has a widget or message of a real kind. Follow is true for a Get with a
            // message, or when the widget needs following.
            var json = new JObject
            {
                {MappingIdKey, MappingId},
                {EnabledKey, RowIsValid && (
                    (Widget != null && Widget.WidgetType != InterfaceElement.WidgetKind.None ) ||
                    (Message != null && Message.MessageType != InterfaceElement.MessageKind.None)
                    )
                },
                {ActionKey, Action.ToJson()},
                {FollowKey, Action.Operation == MapperAction.OperationType.Get && Message != null ||
                            widgetInfo != null && widgetInfo.NeedsFollow },
                {PersistKey, !Action.IsCommand && widgetInfo != null && widgetInfo.NeedsPersist }
            };
            if (Widget != null)
            {
                json[WidgetKey] = Widget.ToJson();
                // For persisted widgets on non-command rows, an initial value is seeded into the
                // action's already-serialized value descriptor.
                if (!Action.IsCommand && widgetInfo != null && widgetInfo.NeedsPersist)
                {
                    switch (Action.ValueConstraint.ConstraintType)
                    {
                        case MapperAction.ConstraintType.None:
                            // nothing to do
                            break;
                        case MapperAction.ConstraintType.Range:
                            // The midpoint of the range, as a double. For example, Min 0 and Max
                            // 100 give an initial value of 50.0.
                            var avg = (Action.ValueConstraint.Min + Action.ValueConstraint.Max) / 2.0;
                            json[ActionKey][MapperAction.ValueDescriptorKey]["initialValue"] = new JValue(avg);
                            break;
                        case MapperAction.ConstraintType.Enum:
                            // An enum with no constants gets no initial value; otherwise the first
                            // constant is used.
                            if (Action.ValueConstraint.EnumConstants.Count > 0)
                            {
                                json[ActionKey][MapperAction.ValueDescriptorKey]["initialValue"] =
                                    new JValue(Action.ValueConstraint.EnumConstants[0]);
                            }
                            break;
                        default:
                            // Reached only for a constraint type that has no case above.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            if (Message != null)
                json[MessageKey] = Message.ToJson();
            return json;
        }
        
        public static MapperRule FromPVar(string deviceName, string serviceName, string pVarName, VariableDef pVarDef, MapperAction.OperationType op)
        {
            // Action is listed before AccessLevel in the initializer on purpose, because the
            // AccessLevel setter reads Action.IsCommand. The access string comes from the
            // variable's decorator cast to PVar.
            return new MapperRule
            {
                Enabled = true,
                Action = new MapperAction(deviceName, serviceName, pVarName, pVarDef, op),
                AccessLevel = ((PVar)pVarDef.TypeDecorator).access
            };
        }

        public static MapperRule FromAppVar(string appVarName, MapperAction.OperationType op)
        {
            // AccessLevel is not assigned here and keeps its default "rw".
            return new MapperRule
            {
                Enabled = true,
                Action = new MapperAction(appVarName, op)
            };
        }

        public static MapperRule FromCommand(string deviceName, string serviceName, string cmdName, CommandDef cmdDef)
        {
            return new MapperRule
            {
                Enabled = true,
                Action = new MapperAction(deviceName, serviceName, cmdName, cmdDef)
            };
        }
    }

    /// <summary>
    /// Wraps the control panel definition kept with a mapper and serializes it under a single key.
    /// </summary>
    class MapperPresentation
    {
        public ControlPanelDef ControlPanel { get; }

        public MapperPresentation()
        {
            ControlPanel = new ControlPanelDef();
        }

        /// <summary>
        /// Deserialization constructor
        /// </summary>
        public MapperPresentation(JObject json)
        {
            // Expects a controlPanel object in the input.
            ControlPanel = new ControlPanelDef((JObject)json[ControlPanelKey]);
        }

        public JObject ToJson()
        {
            var json = new JObject
            {
                { ControlPanelKey, ControlPanel.ToJson()}
            };
            return json;
        }

        public const string ControlPanelKey = "controlPanel";
    }

    /// <summary>
    /// Used solely for serialization to output client and mapper peer-message-related states.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true)]
    class MapperMessageProperties : BaseObservable
    {
        /// <summary>
        /// JSON names shared through the JsonProperty attributes on the subclasses. Email and SMS
        /// settings both use "to" and the message body key.
        /// </summary>
        public const string CircleTargetKey = "to";
        public const string AppNameKey = "appName";
        public const string AppTitleKey = "notificationTitle";
        public const string AppBodyKey = "notificationBody";
        public const string MessageSubjectKey = "messageSubject";
        public const string MessageBodyKey = "messageBody";

        /// <summary>
        /// Deserialization Constructor
        /// </summary>
        [JsonConstructor]
        public MapperMessageProperties() { }

        /// <summary>
        /// Null data throws ArgumentNullException, and MessageKind None returns null. Any other
        /// kind without a case gets the base class, which carries no fields.
        /// </summary>
        public static MapperMessageProperties Build(InterfaceElement.MessageKind type, JObject data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            switch (type)
            {
                case InterfaceElement.MessageKind.None:
                    return null;
                case InterfaceElement.MessageKind.AndroidNotificationIn:
                    // Json.NET matches properties by their JsonProperty names, so input keys must
                    // match the constants above.
                    return data.ToObject<AndroidNotifInProperties>();
                case InterfaceElement.MessageKind.EmailOut:
                    return data.ToObject<EmailOutProperties>();
                case InterfaceElement.MessageKind.SmsOut:
                    return data.ToObject<SMSOutProperties>();
                default:
                    return data.ToObject<MapperMessageProperties>();
            }
        }

        /// <summary>
        /// Creates a default instance of the MapperMessageProperties-derived class that corresponds
        /// to the given Kind of message.
        /// </summary>
        public static MapperMessageProperties GetDefault(InterfaceElement.MessageKind type)
        {
            // Uses the same kind-to-class mapping as Build, but returns empty instances instead of
            // reading data.
            switch (type)
            {
                case InterfaceElement.MessageKind.None:
                    return null;
                case InterfaceElement.MessageKind.AndroidNotificationIn:
                    return new AndroidNotifInProperties();
                case InterfaceElement.MessageKind.EmailOut:
                    return new EmailOutProperties();
                case InterfaceElement.MessageKind.SmsOut:
                    return new SMSOutProperties();
                default:
                    return new MapperMessageProperties();
            }
        }
        
        /// <summary>
        /// Settings for an incoming Android notification: the app name and the notification title
        /// and body.
        /// </summary>
        internal class AndroidNotifInProperties : MapperMessageProperties
        {
            // backing fields
            private string appName, appTitle, appBody;

            [JsonProperty(AppNameKey)]
            public string AppName{ get => appName; set { appName = value; OnPropertyChanged(); } }
            [JsonProperty(AppTitleKey)]
            public string AppTitle{ get => appTitle; set { appTitle = value; OnPropertyChanged(); } }
            [JsonProperty(AppBodyKey)]
            public string AppBody{ get => appBody; set { appBody = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// Settings for an outgoing email: the recipient under "to", a subject and a body.
        /// </summary>
        internal class EmailOutProperties : MapperMessageProperties
        {
            // backing fields
            private string circleTarget, messageSubject, messageBody;

            [JsonProperty(CircleTargetKey)]
            public string CircleTarget { get => circleTarget; set { circleTarget = value; OnPropertyChanged(); } }
            [JsonProperty(MessageSubjectKey)]
            public string MessageSubject { get => messageSubject; set { messageSubject = value; OnPropertyChanged(); } }
            [JsonProperty(MessageBodyKey)]
            public string MessageBody { get => messageBody; set { messageBody = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// Settings for an outgoing SMS: the same "to" and body keys as email, with no subject.
        /// </summary>
        internal class SMSOutProperties : MapperMessageProperties
        {
            // backing fields
            private string circleTarget, messageBody;

            [JsonProperty(CircleTargetKey)]
            public string CircleTarget { get => circleTarget; set { circleTarget = value; OnPropertyChanged(); } }
            [JsonProperty(MessageBodyKey)]
            public string MessageBody { get => messageBody; set { messageBody = value; OnPropertyChanged(); } }
        }
    }

    #endregion
}
