/*
 * Builds typed definitions for command parameters, command results and variables from JSON, plus a
 * session record that is read from and written back to JSON. CommandDef and VarDefFactory choose a
 * VariableDef subclass from the JSON "type" string. Each subclass constructor first lets
 * VariableDef read the shared fields and ask a TypeDecoratorFactory for a decorator, then parses
 * its own limits and default. The decorator holds data that depends on the role: Param for command
 * parameters, PVar with an access string for variables and results. Equality is structural over
 * the parsed fields, and Session maps a fixed set of JSON keys to properties and back.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;
using Serilog;

namespace Talratix.Model
{
    /// <summary>
    /// Parses one command definition. The "params" object fills CmdParams by name and SortedParams
    /// in AscendingSorter order, and the optional "result" object fills Result. Parameters are
    /// built with ParamFactory, so their decorator is a Param. The result is built with
    /// ResultFactory, so its decorator is a read-only PVar.
    /// </summary>
    class CommandDef : BaseSoftPanelElement
    {
        /// <summary>
        /// Backing store for CmdParams, keyed by the JSON property name of each parameter. It is
        /// exposed to callers only as a read-only view.
        /// </summary>
        private Dictionary<string, VariableDef> cmdParams;
        public IReadOnlyDictionary<string, VariableDef> CmdParams => cmdParams;
        /// <summary>
        /// Holds the same objects as the CmdParams values, ordered by the sorter rather than by
        /// their order in the JSON.
        /// </summary>
        public List<VariableDef> SortedParams { get; }
        public VariableDef Result { get; }
        /// <summary>
        /// False when "result" is missing, is not a JSON object, or has a type outside the four
        /// handled below.
        /// </summary>
        public bool HasResult => Result != null;

        public CommandDef(JObject def, string cmdName, string serviceName) : base(def, cmdName, serviceName)
        {
            SortedParams = new List<VariableDef>();
            Desc = def.StringOrEmpty("desc");
            JObject cmdParam = def["params"] as JObject;
            cmdParams = new Dictionary<string, VariableDef>();
            if (cmdParam != null)
            {
                foreach (var param in cmdParam)
                {
                    // A missing "type" key casts to null and falls into the default branch.
                    // Parameters accept only string, integer and number. The object type is
                    // accepted only for the result. Parameters get a null service name.
                    var type = (string)param.Value["type"];
                    VariableDef varParam = null;
                    switch (type)
                    {
                        case "string":
                            varParam = new StringVarDef(param.Value as JObject,
                                                        new ParamFactory(), param.Key, null);
                            break;
                        case "integer":
                            varParam = new IntegerVarDef(param.Value as JObject,
                                                      new ParamFactory(), param.Key, null);
                            break;
                        case "number":
                            varParam = new NumberVarDef(param.Value as JObject,
                                                        new ParamFactory(), param.Key, null);
                            break;
                        default:
                            Log.Error("Unkown param type: " + type);
                            break;
                    }
                    // An unknown param type is logged and left out of CmdParams and SortedParams.
                    // A duplicate key would throw here, but JObject iteration yields each property
                    // name once.
                    if (varParam != null)
                    {
                        cmdParams.Add(param.Key, varParam);
                        SortedParams.Add(varParam);
                    }
                }
                // The sort runs once, after all parameters are added. When "params" is absent,
                // CmdParams and SortedParams both stay empty.
                SortedParams.Sort(new AscendingSorter());
            }

            // The result definition takes the command's own Name, not a key from the JSON.
            JObject result = def["result"] as JObject;
            if (result != null)
            {
                var resultType = (string) result["type"];

                switch (resultType)
                {
                    case "string":
                        Result = new StringVarDef(result, new ResultFactory(), Name, null);
                        break;
                    case "integer":
                        Result = new IntegerVarDef(result, new ResultFactory(), Name, null);
                        break;
                    case "number":
                        Result = new NumberVarDef(result, new ResultFactory(), Name, null);
                        break;
                    // ObjectVarDef builds its children with the factory it is given. Each child of
                    // an object result therefore also gets a read-only PVar.
                    case "object":
                        Result = new ObjectVarDef(result, new ResultFactory(), Name, null);
                        break;
                    default:
                        Log.Error("Unkown param type: " + resultType);

                        break;
                }
            }            
        }

        /// <summary>
        /// Two commands are equal when their name, description, Advanced flag, service and Result
        /// match. The parameter dictionaries must also have the same count, and each key must map
        /// to an equal definition. SortedParams is not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is CommandDef && obj != null)
            {
                var commandDef = obj as CommandDef;

                if (this.Name == commandDef.Name &&
                    this.Desc == commandDef.Desc &&
                    this.Advanced == commandDef.Advanced &&
                    this.ServiceName == commandDef.ServiceName &&
                    object.Equals(this.Result, commandDef.Result) &&
                    this.CmdParams.Count == commandDef.CmdParams.Count)
                {
                    foreach (var keyValuePair in this.CmdParams)
                    {
                        if (!commandDef.CmdParams.ContainsKey(keyValuePair.Key))
                        {
                            return false;
                        }
                        var param = keyValuePair.Value;
                        if (!param.Equals(commandDef.CmdParams[keyValuePair.Key]))
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            var hashCode = -1531144906;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Desc);
            hashCode = hashCode * -1521134295 + EqualityComparer<IReadOnlyDictionary<string, VariableDef>>.Default.GetHashCode(CmdParams);
            hashCode = hashCode * -1521134295 + EqualityComparer<Dictionary<string, VariableDef>>.Default.GetHashCode(cmdParams);
            hashCode = hashCode * -1521134295 + EqualityComparer<VariableDef>.Default.GetHashCode(Result);
            hashCode = hashCode * -1521134295 + Advanced.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ServiceName);
            return hashCode;
        }

        /// <summary>
        /// Decorator for command parameters. DefaultValue is the raw "suggest" token converted to
        /// an object. Optional and LiteralOnly are false when their keys are absent, because the
        /// null-conditional access yields a null bool that Util.BoolOrFalse receives.
        /// </summary>
        internal class Param : TypeDecorator
        {
            public object DefaultValue { get; }
            public bool Optional { get; }
            public bool LiteralOnly { get; }

            public Param(JObject def, VarType type)
            {
                // The null-conditional access leaves DefaultValue null when "suggest" is missing,
                // instead of throwing.
                DefaultValue = def["suggest"]?.ToObject<object>();
                Optional = Util.BoolOrFalse(def["optional"]?.ToObject<bool>());
                LiteralOnly = Util.BoolOrFalse(def["literalOnly"]?.ToObject<bool>());
            }

            /// <summary>
            /// VariableDef calls this to set Desc. An optional parameter has its description
            /// wrapped in the localized optional-label format, and any other parameter keeps its
            /// text unchanged.
            /// </summary>
            public string GetDesc(string origDesc)
            {
                if (Optional)
                {
                    return I18N.Format(I18N.SplOptionalFormatLabel, origDesc);
                }
                return origDesc;
            }

            /// <summary>
            /// Equal when the default value, Optional and LiteralOnly all match. The default is
            /// compared with object.Equals, so two missing defaults count as equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is Param &&
                    obj != null)
                {
                    var typeDecorator = obj as Param;

                    if (object.Equals(DefaultValue, typeDecorator.DefaultValue) &&
                        Optional == typeDecorator.Optional &&
                        LiteralOnly == typeDecorator.LiteralOnly)
                    {
                        return true;
                    }
                }
                return false;
            }
            public override int GetHashCode()
            {
                unchecked // Overflow is fine, just wrap
                {
                    int hashCode = 17;
                    // A missing default adds 0, so a parameter without "suggest" still hashes.
                    hashCode = hashCode * 29 + (DefaultValue == null ? 0 : DefaultValue.GetHashCode());
                    hashCode = hashCode * 29 + Optional.GetHashCode();
                    hashCode = hashCode * 29 + LiteralOnly.GetHashCode();
                    return hashCode;
                }
            }
        }

        /// <summary>
        /// CommandDef uses this factory for every parameter, so each parameter's TypeDecorator is a
        /// Param.
        /// </summary>
        internal class ParamFactory : TypeDecoratorFactory
        {
            public TypeDecorator Build(JObject def, VarType type)
            {
                return new Param(def, type);
            }
        }

        /// <summary>
        /// Always builds a PVar with ACCESS_READ. Because the override is passed, any "access" key
        /// in the result JSON is never read.
        /// </summary>
        internal class ResultFactory : TypeDecoratorFactory
        {
            public TypeDecorator Build(JObject def, VarType type)
            {
                return new PVar(def, PVar.ACCESS_READ);
            }
        }
    }
    
    /// <summary>
    /// Base for all typed definitions. It holds the VarType, unit, format, enum list and decorator.
    /// Subclasses pass their own VarType and read their limits after this constructor returns.
    /// </summary>
    abstract class VariableDef : BaseSoftPanelElement
    {
        public VarType Type { get; }
        public string Unit { get; }
        /// <summary>
        /// Null here. The integer and number subclasses render their parsed default with ToString,
        /// the string subclass returns its default as is, and ObjectVarDef keeps null.
        /// </summary>
        public virtual string StringDefaultValue => null;
        public object[] TypeEnum { get; }
        public string Format { get; }
        public TypeDecorator TypeDecorator { get; }

        /// <summary>
        /// The base BaseSoftPanelElement constructor runs first, then Type is set. Only when the
        /// JSON has content are the enum, unit, decorator, Desc and format read, in that order.
        /// </summary>
        public VariableDef(JObject var, TypeDecoratorFactory factory, VarType type, string name, string serviceName) : base(var, name, serviceName)
        {
            Type = type;
            // With a null or empty JSON object only Type is set. Unit, Format, TypeEnum and
            // TypeDecorator stay null.
            if (var == null || !var.HasValues)
            {
                return;
            }

            // An "enum" value that is not a JSON array makes this explicit cast throw. A missing
            // one leaves TypeEnum null.
            JArray arr = (JArray)var["enum"];
            if (arr != null)
            {
                TypeEnum = arr.ToObject<object[]>();
            }

            Unit = var.StringOrEmpty("unit");
            // The decorator must exist before Desc, because Desc is produced by its GetDesc.
            // NumberVarDef's JSON-free constructor passes a null factory with an empty JObject,
            // which returns at the HasValues check before this call is reached.
            TypeDecorator = factory.Build(var, type);

            Desc = TypeDecorator.GetDesc(var.StringOrEmpty("desc"));
            Format = var.StringOrEmpty("format");
        }

        /// <summary>
        /// Compares the shared scalar fields, then the enum lists element by element. Lists [1, 2]
        /// and [1, 2] are equal, and [1, 2] and [1, 3] are not. When exactly one side has a null
        /// list, neither branch returns true, so the result is false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is VariableDef && obj != null)
            {
                var varDef = obj as VariableDef;

                if (this.Desc == varDef.Desc &&
                    this.Format == varDef.Format && 
                    object.Equals(this.TypeDecorator, varDef.TypeDecorator) &&
                    this.Advanced == varDef.Advanced &&
                    this.Type == varDef.Type &&
                    this.Name == varDef.Name &&
                    this.Unit == varDef.Unit &&
                    this.ServiceName == varDef.ServiceName)
                {
                    if (this.TypeEnum != null && varDef.TypeEnum != null)
                    {
                        if (this.TypeEnum.Length == varDef.TypeEnum.Length)
                        {
                            for (var i = 0; i < this.TypeEnum.Length; i++)
                            {
                                if (!this.TypeEnum[i].Equals(varDef.TypeEnum[i]))
                                {
                                    return false;
                                }
                            }
                        }
                        else 
                        {
                            return false;
                        }
                        return true;
                    } 
                    else if (this.TypeEnum == null && varDef.TypeEnum == null)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                int hashCode = 17;
                hashCode = hashCode * 29 + (Desc?.GetHashCode() ?? 0);
                hashCode = hashCode * 29 + (Format?.GetHashCode() ?? 0);
                hashCode = hashCode * 29 + (TypeDecorator?.GetHashCode() ?? 0);
                hashCode = hashCode * 29 + Advanced.GetHashCode();
                hashCode = hashCode * 29 + Type.GetHashCode();
                hashCode = hashCode * 29 + (Name?.GetHashCode() ?? 0);
                hashCode = hashCode * 29 + (Unit?.GetHashCode() ?? 0);
                hashCode = hashCode * 29 + (ServiceName?.GetHashCode() ?? 0);
                if (TypeEnum != null)
                {
                    hashCode = hashCode * 29 + TypeEnum.GetHashCode();
                }
                return hashCode;
            }
        }
    }
    /// <summary>
    /// Holds a runtime value for a definition. Value is untyped, and callers set Timestamp and
    /// ConnectionId. The definition is reachable internally through the property and publicly
    /// through GetVariableDef.
    /// </summary>
    class Variable
    {
        public object Value { get; set; }      
        public long Timestamp { get; set; }
        public long ConnectionId { get; set; }

        internal VariableDef VariableDef { get; set; }
        public VariableDef GetVariableDef()
        {
            return VariableDef;
        }

        public Variable(VariableDef defBase)
        {
            VariableDef = defBase;
        }
    }
    /// <summary>
    /// Decorator that carries an access string, "r" or "w" as given by the constants. When
    /// overrideAccess is given, the JSON is not touched. Otherwise the access string comes from the
    /// "access" key and is null if that key is missing.
    /// </summary>
    class PVar : TypeDecorator
    {
        public const string ACCESS_READ = "r";
        public const string ACCESS_WRITE = "w";
        public string access { get; private set; }

        public PVar(JObject pvar, string overrideAccess = null)
        {
            if (overrideAccess != null)
            {
                access = overrideAccess;
                return;
            }

            access = (string)pvar["access"];
        }
		
        /// <summary>
        /// The only way to change access after construction.
        /// </summary>
        public void SetAccess(string newAccess)
        {
            access = newAccess;
        }

        /// <summary>
        /// Variables have no optional marker, so the description passes through unchanged.
        /// </summary>
        public string GetDesc(string origDesc)
        {
            return origDesc;
        }

        /// <summary>
        /// Two PVars are equal exactly when their access strings are equal by ordinal string
        /// equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is PVar &&
                obj != null)
            {
                var pVar = obj as PVar;

                if (access == pVar.access)
                {
                    return true;
                }
            }
            return false;
        }
        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                int hashCode = 17;
                hashCode = hashCode * 29 + access.GetHashCode();
                return hashCode;
            }
        }
    }
    /// <summary>
    /// VarDefFactory uses this factory, so each variable definition reads its own "access" value
    /// from its JSON.
    /// </summary>
    class PVarFactory : TypeDecoratorFactory
    {
        public TypeDecorator Build(JObject def, VarType type)
        {
            return new PVar(def);
        }
    }
    /// <summary>
    /// Reads "minimum", "maximum" and "suggest" as strings and parses each one to a long. A value
    /// that is missing or cannot be parsed leaves its field null. For example, "suggest": "12"
    /// gives 12, while "suggest": "1.5" fails to parse and stays null.
    /// </summary>
    class IntegerVarDef : VariableDef
    {
        public long? min;
        public long? max;
        public long? defaultValue;

        public override string StringDefaultValue => defaultValue?.ToString();

        public IntegerVarDef(JObject pvar, TypeDecoratorFactory factory, string name, string serviceName) : base(pvar, factory, VarType.Integer, name, serviceName)
        {
            String minString = (String)pvar["minimum"];
            String maxString = (String)pvar["maximum"];
            String defaultString = (String)pvar["suggest"];
            // One buffer is reused for all three parses. Each field is assigned only inside its
            // own successful TryParse branch, so a failed parse never copies an earlier value.
            long longBuf = 0;
            if (long.TryParse(defaultString, out longBuf))
            {
                defaultValue = longBuf;
            }
            if (Int64.TryParse(minString, out longBuf))
            {
                min = longBuf;
            }
            if (Int64.TryParse(maxString, out longBuf))
            {
                max = longBuf;
            }
        }

        /// <summary>
        /// The subclass fields are checked first, then base.Equals compares the shared ones. The
        /// type test keeps an integer definition from ever equaling a number definition that has
        /// the same limits.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is IntegerVarDef && obj != null)
            {
                var varDef = obj as IntegerVarDef;
                if (this.defaultValue == varDef.defaultValue &&
                    this.min == varDef.min &&
                    this.max == varDef.max)
                {
                    return base.Equals(obj);
                }
            }
            return false;
        }

        /// <summary>
        /// The hash of the limits and default is added to the base hash, which covers the shared
        /// fields.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                int hashCode = -241494265;
                hashCode = hashCode * -1521134295 + EqualityComparer<long?>.Default.GetHashCode(min);
                hashCode = hashCode * -1521134295 + EqualityComparer<long?>.Default.GetHashCode(max);
                hashCode = hashCode * -1521134295 + EqualityComparer<long?>.Default.GetHashCode(defaultValue);
                return hashCode + base.GetHashCode();
            }
        }
    }

    /// <summary>
    /// Same scheme as IntegerVarDef, but each value is parsed to a double. For example, "1,000.5"
    /// gives 1000.5 because thousands separators are allowed, and "1e3" gives 1000 because
    /// exponents are allowed.
    /// </summary>
    class NumberVarDef : VariableDef
    {
        public double? min;
        public double? max;
        public double? defaultValue;

        public override string StringDefaultValue => defaultValue?.ToString();

        public NumberVarDef(JObject pvar, TypeDecoratorFactory factory, string name, string serviceName) : base(pvar, factory, VarType.Number, name, serviceName)
        {
            String minString = (String)pvar["minimum"];
            String maxString = (String)pvar["maximum"];
            String defaultString = (String)pvar["suggest"];
            double doubleBuf = 0.0;
            // Parsing uses the invariant culture, matching the JSON number format.
            if (double.TryParse(defaultString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out doubleBuf))
            {
                defaultValue = doubleBuf;
            }
            if (Double.TryParse(minString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out doubleBuf))
            {
                min = doubleBuf;
            }
            if (Double.TryParse(maxString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out doubleBuf))
            {
                max = doubleBuf;
            }
        }

        /// <summary>
        /// Builds a definition without JSON. The empty JObject makes the base constructor return
        /// early, so Unit, Format, TypeEnum and TypeDecorator stay null, Name and ServiceName are
        /// null, and only the given limits and default are set.
        /// </summary>
        public NumberVarDef(double? min = null, double? max = null, double? defaultValue = null) : base(new JObject(), null, VarType.Number, null, null)
        {
            this.min = min;
            this.max = max;
            this.defaultValue = defaultValue;
        }

        public override bool Equals(object obj)
        {
            if (obj is NumberVarDef && obj != null)
            {
                var varDef = obj as NumberVarDef;
                if (this.defaultValue == varDef.defaultValue &&
                    this.min == varDef.min &&
                    this.max == varDef.max)
                {
                    return base.Equals(obj);
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                int hashCode = -241494265;
                hashCode = hashCode * -1521134295 + EqualityComparer<double?>.Default.GetHashCode(min);
                hashCode = hashCode * -1521134295 + EqualityComparer<double?>.Default.GetHashCode(max);
                hashCode = hashCode * -1521134295 + EqualityComparer<double?>.Default.GetHashCode(defaultValue);
                return hashCode + base.GetHashCode();
            }
        }
    }

    /// <summary>
    /// The default is taken directly from "suggest" as text, with no parsing. minLength keeps any
    /// parsed int, including 0 or a negative value. maxLength is kept only when it is above 0, so
    /// "maxLength": 0 leaves it null.
    /// </summary>
    class StringVarDef : VariableDef
    {
        public int? maxLength;
        public int? minLength;
        public string defaultValue;

        public override string StringDefaultValue => defaultValue;

        public StringVarDef(JObject pvar, TypeDecoratorFactory factory, string name, string serviceName) : base(pvar, factory,  VarType.String, name, serviceName)
        {
            String minString = (String)pvar["minLength"];
            String maxString = (String)pvar["maxLength"];
            defaultValue = (String)pvar["suggest"];
            int longBuf = 0;
            if (int.TryParse(minString, out longBuf))
            {
                minLength = longBuf;
            }
            if (Int32.TryParse(maxString, out longBuf) && longBuf > 0)
            {
                maxLength = longBuf;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is StringVarDef && obj != null)
            {
                var varDef = obj as StringVarDef;
                if (this.defaultValue == varDef.defaultValue &&
                    this.minLength == varDef.minLength &&
                    this.maxLength == varDef.maxLength)
                {
                    return base.Equals(obj);
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                int hashCode = 1175599007;
                hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(maxLength);
                hashCode = hashCode * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(minLength);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(defaultValue);
                return hashCode + base.GetHashCode();
            }
        }
    }

    /// <summary>
    /// Builds its children from the required "elements" object, passing each child the parent's
    /// factory. Children with a type other than integer, number or string are dropped without any
    /// log entry, so objects cannot nest. The children are sorted once after all of them are added.
    /// </summary>
    class ObjectVarDef : VariableDef
    {
        public Dictionary<string, VariableDef> elements { get; }
        public List<VariableDef> sortedElements { get; }
        public ObjectVarDef(JObject pvar, TypeDecoratorFactory factory, string name, string serviceName) : base(pvar, factory, VarType.Object, name, serviceName)
        {
            elements = new Dictionary<string, VariableDef>();
            sortedElements = new List<VariableDef>();
            // When DebugAlert.Fail returns, the constructor stops with elements and sortedElements
            // left empty.
            if (pvar["elements"] == null)
            {
                DebugAlert.Fail("Elements is required to be non-null");
                return;
            }
            foreach (var objChild in (JObject)pvar["elements"])
            {
                string innerName = objChild.Key;
                // An element whose value is not a JSON object makes this cast throw.
                JObject varJContainer = (JObject)objChild.Value;
                string type = (string)varJContainer["type"];
                VariableDef varDef = null;
                switch (type)
                {
                    case "integer":
                        varDef = new IntegerVarDef(varJContainer, factory, innerName, null);
                        break;
                    case "number":
                        varDef = new NumberVarDef(varJContainer, factory, innerName, null);
                        break;
                    case "string":
                        varDef = new StringVarDef(varJContainer, factory, innerName, null);
                        break;
                }
                if (varDef != null)
                {
                    // Dictionary.Add would throw on a duplicate key, but iterating a JObject
                    // yields each property name only once.
                    elements.Add(innerName, varDef);
                    sortedElements.Add(varDef);
                }
            }
            sortedElements.Sort(new AscendingSorter());
        }

        /// <summary>
        /// Every element of this definition must exist in obj with an equal definition. base.Equals
        /// then compares the shared fields.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ObjectVarDef && obj != null)
            {
                var varDef = obj as ObjectVarDef;
                foreach (var keyValuePair in this.elements)
                {
                    if (!varDef.elements.ContainsKey(keyValuePair.Key))
                    {
                        return false;
                    }
                    var innerVarDef = keyValuePair.Value;
                    if (!innerVarDef.Equals(varDef.elements[keyValuePair.Key]))
                    {
                        return false;
                    }
                }

                return base.Equals(obj);
            }
            return false;
        }
        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                int hashCode = 272633004;
                hashCode = hashCode + EqualityComparer<Dictionary<string, VariableDef>>.Default.GetHashCode(elements);
                return hashCode + base.GetHashCode();
            }
        }
    }
    /// <summary>
    /// Maps a JSON type string to a variable definition that uses a PVarFactory and keeps the given
    /// service name. An unknown type returns null, so callers must check the result before using
    /// it.
    /// </summary>
    static class VarDefFactory
    {
        public static VariableDef CreateVariableDef(string type, JObject def, string varName, string serviceName)
        {
            switch (type)
            {
                case "string":
                    return new StringVarDef(def, new PVarFactory(), varName, serviceName);
                case "integer":
                    return new IntegerVarDef(def, new PVarFactory(), varName, serviceName);
                case "number":
                    return new NumberVarDef(def, new PVarFactory(), varName, serviceName);
                case "object":
                    return new ObjectVarDef(def, new PVarFactory(), varName, serviceName);
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Session record backed by JSON. The key constants are shared by the JSON constructor and
    /// ToJsonString. UserEmail, LoggedIn, EdgeHost, CentralUri and Invalid are never read from or
    /// written to JSON.
    /// </summary>
    class Session
    {
        private const string IdKey = "id";
        private const string UsernameKey = "username";
        private const string UserAccessTokenKey = "userAccessToken";
        private const string PfxKey = "pfx";
        private const string CrtChainKey = "crtChain";
        private const string NameKey = "name";
        private const string HwIdKey = "hwId";
        private const string StatusKey = "status";
        private const string LastActivityAtKey = "lastActivityAt";
        private const string PlatformKey = "platform";
        private const string BridgeApiVersionKey = "bridgeApiVersion";

        public long Id { get; set; }
        public string Username { get; set; }
        public string UserAccessToken { get; set; }
        public string Pfx { get; set; }
        public string CrtChain { get; set; }
        public string SessionName { get; }
        /// <summary>
        /// Evaluated on every read against the current value of AppContext.CurrentSessionId.
        /// </summary>
        public bool Current => Id == AppContext.CurrentSessionId;
        public string BridgeName => SessionName;
        public JObject HwId { get; }
        private string Status { get; }
        /// <summary>
        /// True only for the exact, case-sensitive status "connected". A missing status reads as
        /// empty, which gives false.
        /// </summary>
        public bool Active => Status.Equals("connected");
        private long lastActivityAt { get; }
        public string LastActivityString
        {
            get
            {
                // A value of 0 shows the localized "unknown" text. Any other value is treated as
                // milliseconds since the epoch. An inactive session uses one localized format and
                // an active session uses the other.
                var lastActivityString = lastActivityAt == 0 ? I18N.String(I18N.LspTimestampUnknown) : UnixTimeStampToDateTime(lastActivityAt) + "";
                if (!Active)
                {
                    return I18N.Format(I18N.LspLastSeen, lastActivityString);
                }
                return I18N.Format(I18N.LspLoginStartAt, lastActivityString);
            }
        }
        public string Platform { get; }
        public string UserEmail { get; set; }

        public bool LoggedIn { get; set; }
        public string EdgeHost { get; set; }
        public Uri CentralUri { get; set; }
        public bool Invalid { get; set; }

        public int BridgeApiVersion { get; }

        public Session(JObject json)
        {
            this.Id = json.LongOrZero(IdKey);
            this.Username = json.StringOrEmpty(UsernameKey);
            this.UserAccessToken = json.StringOrEmpty(UserAccessTokenKey);
            this.Pfx = json.StringOrEmpty(PfxKey);
            this.CrtChain = json.StringOrEmpty(CrtChainKey);
            this.SessionName = json.StringOrEmpty(NameKey);
            // A missing hwId becomes an empty JObject. A present hwId that is not a JSON object
            // makes the cast throw.
            this.HwId = (json[HwIdKey] != null) ? (JObject) json[HwIdKey] : new JObject();
            this.Status = json.StringOrEmpty(StatusKey);
            this.lastActivityAt = json.LongOrZero(LastActivityAtKey);
            this.Platform = json.StringOrEmpty(PlatformKey);
            this.BridgeApiVersion = json.IntOrZero(BridgeApiVersionKey);
        }

        public Session(string jsonString) : this(JObject.Parse(jsonString)) { }

        public Session() { }

        /// <summary>
        /// The input is added as milliseconds, not seconds. For example, 86400000 gives 1970-01-02
        /// 00:00 UTC, which is then converted to local time.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dtDateTime = dtDateTime.AddMilliseconds(unixTimeStamp).ToLocalTime();
            return dtDateTime;
        }

        /// <summary>
        /// Writes the same keys the JSON constructor reads, except bridgeApiVersion. A round trip
        /// through Session(string) therefore restores every other field but leaves BridgeApiVersion
        /// at 0.
        /// </summary>
        public string ToJsonString()
        {
            var json = new JObject
            {
                [IdKey] = Id,
                [UsernameKey] = Username,
                [UserAccessTokenKey] = UserAccessToken,
                [PfxKey] = Pfx,
                [CrtChainKey] = CrtChain,
                [NameKey] = SessionName,
                [HwIdKey] = HwId,
                [StatusKey] = Status,
                [LastActivityAtKey] = lastActivityAt,
                [PlatformKey] = Platform
            };
            return json.ToString();
        }
    }
}
