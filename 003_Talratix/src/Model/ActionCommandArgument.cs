using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Talratix.Model
{
    /// <summary>
    /// One argument of a device command that a mapper action executes: the parameter's name and
    /// data type (from its definition) and the value to send.
    /// </summary>
    class ActionCommandArgument : BaseObservable
    {
        private object value;

        [JsonProperty("paramName")]
        public string ParamName { get; set; }

        [JsonProperty("dataType")][JsonConverter(typeof(StringEnumConverter))]
        public MapperAction.ValueDataType ValueDataType { get; set; }

        [JsonProperty("value")]
        public object Value { get => value; set { this.value = value; OnPropertyChanged(); } }

        /// <summary>
        /// The parameter definition the argument was made from; not saved, so null after loading.
        /// </summary>
        [JsonIgnore]
        public VariableDef Model { get; private set; }

        [JsonConstructor]
        public ActionCommandArgument()
        {
        }

        public ActionCommandArgument(VariableDef paramDef)
        {
            Init(paramDef);
        }

        /// <summary>
        /// Takes name and data type from a parameter definition; a null definition changes nothing.
        /// </summary>
        public void Init(VariableDef paramDef)
        {
            Model = paramDef;
            if (paramDef == null)
                return;
            ParamName = paramDef.Name;
            switch (paramDef.Type)
            {
                case VarType.Integer: ValueDataType = MapperAction.ValueDataType.Integer; break;
                case VarType.Number: ValueDataType = MapperAction.ValueDataType.Number; break;
                case VarType.String: ValueDataType = MapperAction.ValueDataType.String; break;
                case VarType.Object: ValueDataType = MapperAction.ValueDataType.Structure; break;
                default: ValueDataType = MapperAction.ValueDataType.NoSelection; break;
            }
        }
    }
}
