using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    /// <summary>
    /// The data type of a mapper action's value and what limits it: a range (Min, Max, Interval),
    /// a list of enumeration constants, or nothing. Saved under the action's "valueDescriptor".
    /// </summary>
    class ActionValueConstraint : BaseObservable
    {
        public const string DataTypeKey = "dataType";
        public const string ConstraintTypeKey = "constraintType";
        public const string MinKey = "min";
        public const string MaxKey = "max";
        public const string IntervalKey = "interval";
        public const string EnumConstantsKey = "enumConstants";

        private MapperAction.ValueDataType valueDataType;
        private MapperAction.ConstraintType constraintType;
        private double min;
        private double max;
        private double interval;

        public MapperAction.ValueDataType ValueDataType { get => valueDataType; set { valueDataType = value; OnPropertyChanged(); } }
        public MapperAction.ConstraintType ConstraintType { get => constraintType; set { constraintType = value; OnPropertyChanged(); } }
        public double Min { get => min; set { min = value; OnPropertyChanged(); } }
        public double Max { get => max; set { max = value; OnPropertyChanged(); } }
        public double Interval { get => interval; set { interval = value; OnPropertyChanged(); } }
        public ObservableCollection<string> EnumConstants { get; } = new ObservableCollection<string>();

        public ActionValueConstraint()
        {
        }

        /// <summary>
        /// Reads a saved descriptor; absent keys keep their defaults (no constraint, no data type).
        /// </summary>
        public ActionValueConstraint(JObject json)
        {
            // Enum.TryParse ignores case here; a missing or unknown name leaves the enum's zero
            // value, not an error.
            System.Enum.TryParse(json.StringOrEmpty(DataTypeKey), true, out valueDataType);
            System.Enum.TryParse(json.StringOrEmpty(ConstraintTypeKey), true, out constraintType);
            // An absent key gives 0, but a present value that is not a number throws from
            // Value<double>().
            min = json[MinKey]?.Value<double>() ?? 0;
            max = json[MaxKey]?.Value<double>() ?? 0;
            interval = json[IntervalKey]?.Value<double>() ?? 0;
            // An enumConstants entry that is not an array is skipped without error; each element
            // is cast to string.
            if (json[EnumConstantsKey] is JArray constants)
                foreach (var c in constants)
                    EnumConstants.Add((string)c);
        }

        public JObject ToJson()
        {
            var json = new JObject
            {
                { DataTypeKey, ValueDataType.ToString() },
                { ConstraintTypeKey, ConstraintType.ToString() }
            };
            // Range keys are written only for Range, and the list only for Enum. Values kept in
            // memory for the other constraint type are never saved.
            if (ConstraintType == MapperAction.ConstraintType.Range)
            {
                json[MinKey] = Min;
                json[MaxKey] = Max;
                json[IntervalKey] = Interval;
            }
            if (ConstraintType == MapperAction.ConstraintType.Enum)
                json[EnumConstantsKey] = new JArray(EnumConstants.Cast<object>().ToArray());
            return json;
        }
    }
}
