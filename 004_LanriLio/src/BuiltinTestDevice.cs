/*
 * Simulates a device with one "Test Interface" panel whose commands and process variables (PVars)
 * store and echo JSON values of several types. The constructor builds the DeviceDesc that binds
 * each command and PVar to a private handler. Each value type has one JToken field, which the
 * writable and readonly PVars of that type share. Each Func_Set* stores its token and publishes a
 * PanelPVarUpdateEvent under the matching readonly PVar name, and each Func_Get* republishes the
 * stored token through that setter. PopulateSampleValuesAsync seeds random values and then
 * refreshes; until a seed or a write, the fields are null.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using LanriLio.Bridge.Protocols.Builtin;


/// <summary>
/// Each command and PVar in the description points to a private method of this instance, so every
/// handler reads and writes this instance's value fields.
/// </summary>
internal class BuiltinTestDevice : PanelDevice {
    /// <summary>
    /// Built once in the constructor and returned unchanged by Description, so the command and PVar
    /// layout stays fixed for the device's lifetime.
    /// </summary>
    private readonly DeviceDesc def;
    private const string BuiltinName = "Builtin";
    /// <summary>
    /// Holds a JObject with BoolVal, IntVal, FloatVal, StringVal and HexStringVal keys once seeded
    /// or set; "Writable Complex", "Readonly Complex" and the complex command all use this field.
    /// </summary>
    private JToken complexValue;
    private JToken byteArrayValue;
    private JToken stringValue;
    private JToken doubleValue;
    private JToken counterValue;
    private JToken boolValue;
    private JToken intValue;
    public override DeviceDesc Description => def;
    public override string DeviceName => "Builtin";

    private const string TestDeviceName = "Test Device";

    /// <summary>
    /// One Random instance serves all sample generation; GenerateRandomString and
    /// PopulateSampleValuesAsync both draw from it.
    /// </summary>
    private System.Random randomValues = new System.Random();

    /// <summary>
    /// Turns hex text into bytes two characters at a time, with an optional case-insensitive "0x"
    /// prefix. For example, "0x1A2B" becomes "1A2B", positions 0 and 2 are read, and the bytes are
    /// 26 and 43. The byte conversion is deferred until the result is enumerated, so bad digits
    /// only throw when a caller such as JArray.FromObject walks the sequence.
    /// </summary>
    public static IEnumerable<byte> ParseHex(string hexString)
    {
        // The prefix check runs as soon as ParseHex is called, so a null string throws at this
        // point rather than during enumeration.
        var hex = hexString;
        if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            hex = hex.Substring(2);

        // Only even positions start a pair; with odd-length input such as "abc", the last pair
        // starts at position 2 and Substring(2, 2) throws.
        return Enumerable.Range(0,
                hex.Length)
            .Where(x => x % 2 == 0)
            .Select(x => Convert.ToByte(hex.Substring(x, 2), 16));
    }

    /// <summary>
    /// The base receives the manufacturer and device name as literals that match TestDeviceName and
    /// DeviceName.
    /// </summary>
    public BuiltinTestDevice(ProtocolBase protocol)
    : base(protocol, "Test Device", "Builtin")
    {
        // Commands run through ExecAsync with a JObject of named parameters. Readable PVars get
        // RefreshAsync and writable ones get Set. "Writable X" and "Readonly X" of the same type
        // share handlers, so a write to one shows up in the other.
        def = new DeviceDesc()
        {
            Manufacturer = "Test Device",
            Model = Model,
            Category = DeviceCategory.Others,
            HwPanel = new Dictionary<string, Service>()
            {
                { "Test Interface",
                    new Service()
                    {
                        Commands = new Dictionary<string, Command>()
                        {
                            { "Call Test Command",
                                new Command()
                                {
                                    ExecAsync = Func_Call,
                                    Parameters = new Dictionary<string, object>()
                                    {
                                    }
                                }
                            },
                            { "Parameterized Test Command",
                                new Command()
                                {
                                    ExecAsync = Func_Parameterized,
                                    Parameters = new Dictionary<string, object>()
                                    {
                                        {"The Parameter", new BooleanParam()},
                                    },
                                    Result = new BooleanResult()
                                }
                            },
                            { "Numeric Call Test Command",
                                new Command()
                                {
                                    ExecAsync = Func_NumericCall,
                                    Parameters = new Dictionary<string, object>()
                                    {
                                        {"The Parameter", new IntegerParam()},
                                    },
                                    Result = new IntegerResult()
                                }
                            },
                            { "Float Call Test Command",
                                new Command()
                                {
                                    ExecAsync = Func_FloatCall,
                                    Parameters = new Dictionary<string, object>()
                                    {
                                        {"The Parameter", new NumberParam()},
                                    },
                                    Result = new NumberResult()
                                }
                            },
                            { "String Call Test Command",
                                new Command()
                                {
                                    ExecAsync =Func_StringCall,
                                    Parameters = new Dictionary<string, object>()
                                    {
                                        {"The Parameter", new StringParam()},
                                    },
                                    Result = new StringResult()
                                }
                            },
                            { "Byte Array Call Test Command",

                                new Command()
                                {
                                    ExecAsync = Func_ByteArrayCall,
                                    Parameters = new Dictionary<string, object>()
                                    {
                                        {"The Parameter", new StringParam()},
                                    },
                                    Result = new ByteArrayResult()
                                }
                            },
                            { "Complex Call Test Command",

                                new Command()
                                {
                                    ExecAsync = Func_ComplexCall,
                                    Parameters = new Dictionary<string, object>()
                                    {
                                        {"BoolVal", new BooleanParam()},
                                        {"IntVal", new IntegerParam()},
                                        {"FloatVal", new NumberParam()},
                                        {"StringVal", new StringParam()},
                                        {"HexStringVal", new StringParam()},
                                    },
                                    Result = new ObjectResult()
                                    {
                                        Elements = new Dictionary<string, Result>()
                                        {
                                            {"BoolVal", new BooleanResult()},
                                            {"IntVal", new IntegerResult()},
                                            {"FloatVal", new NumberResult()},
                                            {"StringVal", new StringResult()},
                                            {"HexStringVal", new ByteArrayResult()},
                                        }
                                    }
                                }
                            },
                        },
                        PVars = new Dictionary<string, PVar>()
                        {
                            { ResourceStrings.Lookup(25513),
                                new IntegerPVar()
                                {
                                    Access = AccessMode.Read,
                                    RefreshAsync = Func_GetCounter,
                                }
                            },
                            { ResourceStrings.Lookup(25562),
                                new IntegerPVar()
                                {
                                    Access = AccessMode.Write,
                                    Set = Func_WriteCounter,
                                }
                            },
                            { "Writable Bool",
                                new BasicPVar()
                                {
                                    Access = AccessMode.ReadWrite,
                                    RefreshAsync = Func_GetBool,
                                    Set = Func_SetBool,
                                }
                            },
                            { "Writable Int",
                                new IntegerPVar()
                                {
                                    Access = AccessMode.ReadWrite,
                                    RefreshAsync = Func_GetInt,
                                    Set = Func_SetInt,
                                }
                            },
                            { "Writable Float",
                                new DoublePVar()
                                {
                                    Access = AccessMode.ReadWrite,
                                    RefreshAsync = Func_GetDouble,
                                    Set = Func_SetDouble,
                                }
                            },
                            { "Writable String",
                                new StringPVar()
                                {
                                    Access = AccessMode.ReadWrite,
                                    RefreshAsync = Func_GetString,
                                    Set = Func_SetString,
                                }
                            },
                            { "Writable Byte Array",
                                new ByteArrayPVar()
                                {
                                    Access = AccessMode.ReadWrite,
                                    RefreshAsync = Func_GetByteArray,
                                    Set = Func_SetByteArray,
                                }
                            },
                            { "Writable Complex",
                                new ObjectPVar()
                                {
                                    Access = AccessMode.ReadWrite,
                                    RefreshAsync = Func_GetComplex,
                                    Set = Func_SetComplex,
                                    Elements = new Dictionary<string, PVar>()
                                    {
                                        {"BoolVal", new BasicPVar()},
                                        {"IntVal", new IntegerPVar()},
                                        {"FloatVal", new DoublePVar()},
                                        {"StringVal", new StringPVar()},
                                        {"HexStringVal", new ByteArrayPVar()},
                                    }
                                }
                            },
                            { "Readonly Bool",
                                new BasicPVar()
                                {
                                    Access = AccessMode.Read,
                                    RefreshAsync = Func_GetBool,
                                }
                            },
                            { "Readonly Int",
                                new IntegerPVar()

                                {
                                    Access = AccessMode.Read,
                                    RefreshAsync = Func_GetInt,
                                }
                            },
                            { "Readonly Float",
                                new DoublePVar()

                                {
                                    Access = AccessMode.Read,
                                    RefreshAsync = Func_GetDouble,
                                }
                            },
                            { "Readonly String",
                                new StringPVar()

                                {
                                    Access = AccessMode.Read,
                                    RefreshAsync = Func_GetString,
                                }
                            },
                            { "Readonly Byte Array",
                                new ByteArrayPVar()

                                {
                                    Access = AccessMode.Read,
                                    RefreshAsync = Func_GetByteArray,
                                }
                            },
                            { "Readonly Complex",
                                new ObjectPVar()
                                {
                                    Access = AccessMode.Read,
                                    RefreshAsync = Func_GetComplex,
                                    Elements = new Dictionary<string, PVar>()
                                    {
                                        {"BoolVal", new BasicPVar()},
                                        {"IntVal", new IntegerPVar()},
                                        {"FloatVal", new DoublePVar()},
                                        {"StringVal", new StringPVar()},
                                        {"HexStringVal", new ByteArrayPVar()},
                                    }
                                }
                            },
                        },
                    }
                }
            }
        };
    }

    /// <summary>
    /// Takes no parameters and does nothing; the undefined JValue gives callers a token, not null,
    /// as its result.
    /// </summary>
    private Task<JToken> Func_Call(JObject param)
    {
        return Task.FromResult<JToken>(JValue.CreateUndefined());
    }

    /// <summary>
    /// Stores the boolean parameter, publishes it as "Readonly Bool", then returns the same token,
    /// so the result equals the input.
    /// </summary>
    private async Task<JToken> Func_Parameterized(JObject param)
    {
        // This must run before the return so that "Readonly Bool" already reflects the call by the
        // time the caller gets the echo.
        await Func_SetBool(param["The Parameter"]);
        return param["The Parameter"];
    }

    /// <summary>
    /// Like the bool command, this stores the integer parameter in intValue, publishes "Readonly
    /// Int" and returns the input token unchanged.
    /// </summary>
    private async Task<JToken> Func_NumericCall(JObject param)
    {
        await Func_SetInt(param["The Parameter"]);
        return param["The Parameter"];
    }

    /// <summary>
    /// Stores the number in doubleValue, publishes "Readonly Float" and returns the parameter
    /// unchanged.
    /// </summary>
    private async Task<JToken> Func_FloatCall(JObject param)
    {
        await Func_SetDouble(param["The Parameter"]);
        return param["The Parameter"];
    }

    /// <summary>
    /// Stores the string in stringValue, publishes "Readonly String" and returns the parameter
    /// unchanged.
    /// </summary>
    private async Task<JToken> Func_StringCall(JObject param)
    {
        await Func_SetString(param["The Parameter"]);
        return param["The Parameter"];
    }

    /// <summary>
    /// Accepts hex text and returns and stores the parsed bytes as a JSON array, not the original
    /// string.
    /// </summary>
    private async Task<JToken> Func_ByteArrayCall(JObject param)
    {
        try
        {
            // JArray.FromObject enumerates ParseHex inside the try, so bad digits, odd length and
            // a null parameter are all caught below.
            var bytes = JArray.FromObject(ParseHex((string) param["The Parameter"]));
            await Func_SetByteArray(bytes);
            return bytes;
        }
        catch
        {
            // Any failure in parsing or in the setter is rethrown as the same LanriLioException,
            // whose message names HexStringVal even though this command's parameter is "The
            // Parameter".
            throw new LanriLioException(new TimeoutError("parameter \"HexStringVal\" contains invalid hex string", true));
        }
    }

    /// <summary>
    /// Converts HexStringVal from hex text to a byte array in the incoming param object, stores
    /// that object as the complex value and returns it.
    /// </summary>
    private async Task<JToken> Func_ComplexCall(JObject param)
    {
        // This read comes before the try, so a failure converting the token to a string here is
        // not wrapped in LanriLioException.
        var value = (string) param["HexStringVal"];
        try
        {
            // This replaces the entry in the caller's param object itself, so the returned object
            // and the stored complexValue are that same object with the bytes in it.
            param["HexStringVal"] = JArray.FromObject(ParseHex(value));
            // The other four fields are stored as passed; only HexStringVal is changed.
            await Func_SetComplex(param);
        }
        catch
        {
            throw new LanriLioException(new TimeoutError("parameter \"HexStringVal\" contains invalid hex string", true));
        }

        // Returns the changed param, so the result's HexStringVal is an array of numbers, in line
        // with the ByteArrayResult element in the description.
        return param;
    }

    /// <summary>
    /// Set handler for "Writable Complex" and the store step of the complex command. The token
    /// reference is kept as given, so later changes to that object change the stored value.
    /// </summary>
    private async Task Func_SetComplex(JToken value)
    {
        complexValue = value;
        // Publishing under "Readonly Complex" is what makes a write through the writable PVar show
        // up in the readonly one.
        await DeliverMessage(new PanelPVarUpdateEvent(DeviceId)
        {
            PanelId = "Test Interface",
            PVarName = "Readonly Complex",
            PVarValue = complexValue
        });
    }

    /// <summary>
    /// Refresh handler for both complex PVars; it publishes the current value again through the
    /// setter and so always reports it as "Readonly Complex".
    /// </summary>
    private async Task Func_GetComplex()
    {
        await Func_SetComplex(complexValue);
    }

    /// <summary>
    /// Stores the byte-array token and publishes it as "Readonly Byte Array"; used by the writable
    /// PVar and the byte array command.
    /// </summary>
    private async Task Func_SetByteArray(JToken value)
    {
        byteArrayValue = value;
        await DeliverMessage(new PanelPVarUpdateEvent(DeviceId)
        {
            PanelId = "Test Interface",
            PVarName = "Readonly Byte Array",
            PVarValue = byteArrayValue
        });
    }

    /// <summary>
    /// Republishes the stored bytes; before seeding or a write this sends a null value.
    /// </summary>
    private async Task Func_GetByteArray()
    {
        await Func_SetByteArray(byteArrayValue);
    }

    /// <summary>
    /// Stores the string token and publishes it as "Readonly String"; both string PVars and the
    /// string command pass through here.
    /// </summary>
    private async Task Func_SetString(JToken value)
    {
        stringValue = value;
        await DeliverMessage(new PanelPVarUpdateEvent(DeviceId)
        {
            PanelId = "Test Interface",
            PVarName = "Readonly String",
            PVarValue = stringValue
        });
    }

    private async Task Func_GetString()
    {
        await Func_SetString(stringValue);
    }

    /// <summary>
    /// Stores the number token and publishes it as "Readonly Float" for the float PVars and the
    /// float command.
    /// </summary>
    private async Task Func_SetDouble(JToken value)
    {
        doubleValue = value;
        await DeliverMessage(new PanelPVarUpdateEvent(DeviceId)
        {
            PanelId = "Test Interface",
            PVarName = "Readonly Float",
            PVarValue = doubleValue
        });
    }

    private async Task Func_GetDouble()
    {
        await Func_SetDouble(doubleValue);
    }

    /// <summary>
    /// Counter store shared by the read-only and write-only counter PVars, whose names come from
    /// ResourceStrings.Lookup.
    /// </summary>
    private async Task Func_SetCounter(JToken value)
    {
        counterValue = value;
        // The update always uses the name of the read-only counter PVar, so a value written
        // through the write-only PVar is reported under the readable one.
        await DeliverMessage(new PanelPVarUpdateEvent(DeviceId)
        {
            PanelId = "Test Interface",
            PVarName = ResourceStrings.Lookup(25513),
            PVarValue = counterValue
        });
    }

    /// <summary>
    /// Refresh for the readable counter; it republishes counterValue without changing it.
    /// </summary>
    private async Task Func_GetCounter()
    {
        await Func_SetCounter(counterValue);
    }

    /// <summary>
    /// The write-only counter's Set handler. It only forwards to Func_SetCounter, so the readable
    /// counter shows the value that was written.
    /// </summary>
    private async Task Func_WriteCounter(JToken value)
    {
        await Func_SetCounter(value);
    }

    /// <summary>
    /// Stores the bool token and publishes "Readonly Bool"; shared by both bool PVars and the
    /// parameterized command.
    /// </summary>
    private async Task Func_SetBool(JToken value)
    {
        boolValue = value;
        await DeliverMessage(new PanelPVarUpdateEvent(DeviceId)
        {
            PanelId = "Test Interface",
            PVarName = "Readonly Bool",
            PVarValue = boolValue
        });
    }

    /// <summary>
    /// Refresh for both bool PVars; it republishes boolValue as "Readonly Bool".
    /// </summary>
    private async Task Func_GetBool()
    {
        await Func_SetBool(boolValue);
    }

    /// <summary>
    /// Stores the integer token and publishes "Readonly Int"; shared by both int PVars and the
    /// numeric command.
    /// </summary>
    private async Task Func_SetInt(JToken value)
    {
        intValue = value;
        await DeliverMessage(new PanelPVarUpdateEvent(DeviceId)
        {
            PanelId = "Test Interface",
            PVarName = "Readonly Int",
            PVarValue = intValue
        });
    }

    private async Task Func_GetInt()
    {
        await Func_SetInt(intValue);
    }

    /// <summary>
    /// Builds a 10-character string from the 62 letters and digits.
    /// </summary>
    private string GenerateRandomString()
    {
        // Repeat yields the alphabet 10 times, and each copy gives one character at a random index
        // from 0 to 61.
        return new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789",
                10)
            .Select(s => s[randomValues.Next(s.Length)]).ToArray());
    }

    /// <summary>
    /// Gives every value field a random sample and then refreshes the PVars, so readers see values
    /// instead of null.
    /// </summary>
    protected override async Task PopulateSampleValuesAsync()
    {
        // The complex sample is built as a new JObject with the same keys that the complex command
        // and PVars use.
        complexValue = new JObject();
        complexValue["StringVal"] = GenerateRandomString();
        // Next() is never negative, so % 2 gives 0 or 1 and the flag is true on 1.
        complexValue["BoolVal"] = randomValues.Next() % 2 > 0 ? true : false;
        complexValue["IntVal"] = randomValues.Next();
        complexValue["FloatVal"] = randomValues.NextDouble();
        // Next() % 256 lies in 0..255, so the cast to byte never truncates; the sample is a
        // one-byte array.
        complexValue["HexStringVal"] = JArray.FromObject(new List<byte>() {(byte) (randomValues.Next() % 256)});

        // counterValue starts at a random non-negative int, not zero.
        counterValue = new JValue(randomValues.Next());
        stringValue = new JValue(GenerateRandomString());
        boolValue = new JValue(randomValues.Next() % 2 > 0 ? true : false);
        intValue = new JValue(randomValues.Next());
        doubleValue = new JValue(randomValues.NextDouble());
        byteArrayValue = JArray.FromObject(new List<byte>() { (byte)(randomValues.Next() % 256) });

        // Called only after every field is assigned, so any Func_Get* run during this refresh
        // publishes the seeded values.
        await RefreshPVarsAsync(null);
    }

    /// <summary>
    /// The device holds no resources and runs no background work, so shutdown finishes at once.
    /// </summary>
    protected override Task ShutdownAsync()
    {
        return Task.CompletedTask;
    }
}
