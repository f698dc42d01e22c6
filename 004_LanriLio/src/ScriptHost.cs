/*
 * Hosts one script in an engine with a fixed heap size and a per-call time limit, running its
 * source on a background dispatcher once StartAsync has installed the callback store and handlers.
 * DuktapeCopy and DuktapePut_Copy convert between engine stack values and JTokens, with script
 * functions carried as comment tokens that name a stored callback. When an engine call fails,
 * UpdateExecTimeoutState reads which limit was hit into IsRunning (time) or IsPaused (memory) and
 * reports the first such hit to the server; either flag then blocks further InvokeAsync calls.
 * Other failures become ScriptFailure values through CreateScriptFailure, and
 * HandleScriptException maps host exceptions back into engine errors.
 */
#define TALRATIX_LOG_VERBOSE

using LanriLio;
using LanriLio.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanriLio.Adapters;

internal partial class ScriptHost : IAdapterRuntime, IDisposable
{
    /// <summary>
    /// Heap limit in bytes given to the engine; hitting it sets IsPaused through
    /// UpdateExecTimeoutState.
    /// </summary>
    private const int MAX_HEAP_SIZE_BYTES = 2000000;
    /// <summary>
    /// Time limit in milliseconds for each PEval, PCall and PNew; hitting it sets IsRunning.
    /// </summary>
    private const int DUK_TARGET_EXEC_TIMEOUT_MS = 2000;

    /// <summary>
    /// Each of these keys is looked up from ResourceStrings on every access.
    /// </summary>
    private static string ERROR_MESSAGE_KEY => ResourceStrings.Get(5754);
    private static string SCRIPT_GLOBAL_UINT8ARRAY => ResourceStrings.Get(45444);
    private static string SCRIPTJS_CALLBACK_PREFIX => ResourceStrings.Get(45057);
    private static string FUNCTION_PREFIX_SYSCALL => ResourceStrings.Get(45079);
    private static string SCRIPTJS_STRINGIFIED_NATIVE_FUNCTION => ResourceStrings.Get(45524);
    private static string ERR_KEY_UNKNOWN => ResourceStrings.Get(45820);

    /// <summary>
    /// EvaluateSourceAsync and InvokeAsync run their engine work as items queued here.
    /// </summary>
    private BackgroundDispatcher queue;
    private readonly ScriptEngine duk;
    private readonly EdgeClient server;
    /// <summary>
    /// Script source evaluated by EvaluateSourceAsync.
    /// </summary>
    private readonly string prm;
    private LanriLio.Util.Logger logger;

    public bool IsReady { get { return IsRunning || IsPaused; } }
    public bool IsRunning { get; private set; }
    public bool IsPaused { get; private set; }
    public bool IsDisposed { get; private set; }

    private readonly Dictionary<string, SyscallHandler> syscalls = new Dictionary<string, SyscallHandler>();

    /// <summary>
    /// Next Subscribe id, read and advanced under the hostCallbacks lock.
    /// </summary>
    private Int64 nextSafeFnListenerCbId = 0x100000000;

    /// <summary>
    /// One-time host callbacks by id, added by Subscribe and removed by HostCallbackHandler,
    /// guarded by locking the dictionary itself.
    /// </summary>
    private Dictionary<long, CallbackToken> hostCallbacks = new Dictionary<long, CallbackToken>();

    public ScriptHost(EdgeClient aServer, string aPrm)
    {
        logger = Logger.GetInstance(ResourceStrings.Get(48918) + aServer.ClientId, ResourceStrings.Get(47346));

        server = aServer;
        prm = aPrm;

        IsRunning = false;
        IsPaused = false;

        //run thread: custom heap
        duk = new ScriptEngine(MAX_HEAP_SIZE_BYTES);

        //queue thread
        queue = new BackgroundDispatcher();
    }

    /// <summary>
    /// The lasting callback store and both handlers are installed before the source runs, so code
    /// evaluated at load can already make syscalls and call host callbacks.
    /// </summary>
    public async Task StartAsync()
    {
        jsCreateUserStoreInStack();
        SetupSyscallHandler();
        SetupHostCallbackHandler();

        // Completes when the queued evaluation finishes, or faults with its exception.
        await EvaluateSourceAsync();
    }

    public async Task StopAsync()
    {
        await queue.RunAsync();
    }

    public void Dispose()
    {
        queue.Dispose();
        duk.Dispose();
    }

    private void UpdateExecTimeoutState()
    {
        // Captures whether a limit had already been hit, so the fatal event is sent only on the
        // first transition.
        bool wasExecTimedOut = IsReady;
        int reason = duk.GetExecTimeoutReason();
        // Example: a reason with only the time bit gives IsRunning true and IsPaused false, and
        // the event carries the time message. A reason with both bits sets both flags, and the
        // time message is chosen.
        IsRunning = (reason & ScriptEngine.EXEC_TIMEOUT_REASON_MASK_TIME) == ScriptEngine.EXEC_TIMEOUT_REASON_MASK_TIME;
        IsPaused = (reason & ScriptEngine.EXEC_TIMEOUT_REASON_MASK_MEM) == ScriptEngine.EXEC_TIMEOUT_REASON_MASK_MEM;

        if (wasExecTimedOut == false && IsReady)
        {
            var fatalEvent = new AdapterFatalErrorEvent(server.TopicRoot, server.Prefix);
            fatalEvent.FatalError = IsRunning ? ResourceStrings.Get(48952) : ResourceStrings.Get(48902);
            // Sent on a separate task without awaiting; ObserveExceptions keeps a failed send from
            // going unobserved.
            TaskExtensions2.ObserveExceptions(Task.Run(() => server.SendAsync(fatalEvent)), true);
        }
    }

    public void Reset()
    {
        duk.ForceExecTimeout();
        IsDisposed = true;
    }

    private Task<int> EvaluateSourceAsync()
    {
        var tcs = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);

        queue.Enqueue(new WorkItem(
                () => {
                    try
                    {
                        // PEval evaluates the pushed source and leaves one value on the stack,
                        // either the result or the error.
                        duk.PushString(prm);
                        int rc = duk.PEval(DUK_TARGET_EXEC_TIMEOUT_MS);
                        if (rc == 0)
                        {
                            tcs.SetResult(0);
                        }
                        else
                        {
                            //prepare the sync primitives ...
                            string logmsg = null;
                            System.Exception ex = null;
                            UpdateExecTimeoutState();
                            // A time hit takes precedence over memory when both flags are set.
                            if (IsRunning)
                            {
                                logmsg = ResourceStrings.Get(45782);
                                ex = new LanriLioException(new ResourceLimitFailure(ResourceLimitFailure.ResourceLimitKind.Time));
                            }
                            else
                            if (IsPaused)
                            {
                                logmsg = ResourceStrings.Get(45770);
                                ex = new LanriLioException(new ResourceLimitFailure(ResourceLimitFailure.ResourceLimitKind.Memory));
                            }
                            else
                            {
                                string jsError = null;
                                // The message property is read and then popped, leaving the error
                                // at -1. Without a message, the log falls back to the error's
                                // string form and the failure to ERR_KEY_UNKNOWN.
                                if (duk.GetPropString(-1, ERROR_MESSAGE_KEY))
                                {
                                    jsError = duk.GetString(-1);
                                }
                                duk.Pop();
                                logmsg ??= jsError ?? duk.SafeToString(-1);
                                ex = new LanriLioException(CreateScriptFailure(-1, jsError ?? ERR_KEY_UNKNOWN));
                            }
                            logger.Error(ResourceStrings.Get(45801) + logmsg);

                            // ... and throw an exception
                            tcs.SetException(ex);
                        }
                        // Removes the value PEval left, on success and on script failure alike.
                        duk.Pop();
                    }
                    catch (System.Exception e)
                    {
                        // Host exceptions from the engine calls fail the task unchanged.
                        tcs.SetException(e);
                    }
                },
                () => tcs.SetCanceled()
            )
        );
        return tcs.Task;
    }

    private int HandleScriptException(System.Exception e)
    {
        var lex = e as LanriLioException;
        // Non-LanriLio exceptions, and those not marked Safe, reach the script only as a fixed
        // generic message, never with their own text.
        if (lex == null || !lex.Error.Safe)
        {
            return duk.SetError(ScriptEngine.ERR_ERROR, ResourceStrings.Get(45203));
        }

        string name = null;
        if (lex.Error is ScriptFailure)
        {
            name = ((ScriptFailure)lex.Error).Name;
        }

        // Default code used when the error is not a ScriptFailure or its name matches none of the
        // names below.
        int code = ScriptEngine.ERR_ERROR;
        if (name != null)
        {
            // These names use the same resource keys that CreateScriptFailure checks with
            // instanceof, plus one more key mapped to eval errors.
            if (name == ResourceStrings.Get(48940))
                code = ScriptEngine.ERR_EVAL_ERROR;
            else if (name == ResourceStrings.Get(48986))
                code = ScriptEngine.ERR_RANGE_ERROR;
            else if (name == ResourceStrings.Get(48961))
                code = ScriptEngine.ERR_REFERENCE_ERROR;
            else if (name == ResourceStrings.Get(49008))
                code = ScriptEngine.ERR_SYNTAX_ERROR;
            else if (name == ResourceStrings.Get(49020))
                code = ScriptEngine.ERR_TYPE_ERROR;
            else if (name == ResourceStrings.Get(49002))
                code = ScriptEngine.ERR_URI_ERROR;
        }

        // Only a Safe exception's own message is passed on to the script.
        return duk.SetError(code, e.Message);
    }

    private bool IsInstanceOfGlobal(int idx, string globalName)
    {
        bool isInstance = false;
        // Normalized before pushing the global, since pushing shifts negative indexes such as -1.
        int normIdx = duk.NormalizeIndex(idx);
        if (duk.GetGlobalString(globalName))
        {
            isInstance = duk.InstanceOf(normIdx, -1);
        }
        // Pops on both branches to balance the value the global lookup leaves.
        duk.Pop();
        return isInstance;
    }

    private ScriptFailure CreateScriptFailure(int idx, string message = null)
    {
        // When the caller gives no message, the error's message property is read; if it is absent,
        // message stays null.
        if (message == null)
        {
            if (duk.GetPropString(idx, ERROR_MESSAGE_KEY))
            {
                message = duk.GetString(-1);
            }
            duk.Pop();
        }

        ScriptFailure failure = null;
        // The first match wins; a value matching none of the six globals yields null.
        if (IsInstanceOfGlobal(idx, ResourceStrings.Get(48986)))
            failure = new RangeFailure(message);
        else if (IsInstanceOfGlobal(idx, ResourceStrings.Get(48961)))
            failure = new ReferenceFailure(message);
        else if (IsInstanceOfGlobal(idx, ResourceStrings.Get(49008)))
            failure = new SyntaxFailure(message);
        else if (IsInstanceOfGlobal(idx, ResourceStrings.Get(49020)))
            failure = new TypeFailure(message);
        else if (IsInstanceOfGlobal(idx, ResourceStrings.Get(49002)))
            failure = new UriFailure(message);
        else if (IsInstanceOfGlobal(idx, ResourceStrings.Get(7648)))
            failure = new ScriptFailure(message);
        return failure;
    }

    /// <summary>
    /// Copies the value at srcIdx into a JToken and leaves the stack as it was. Functions become
    /// comment tokens with a key of their own, saved in the temp store, so they are valid only
    /// while that store exists.
    /// </summary>
    private JToken DuktapeCopy(int srcIdx)
    {
        // Each branch returns with the stack at its entry height: nested values are pushed, copied
        // at -1 and popped.
        int type = duk.GetType(srcIdx);
        if (type == ScriptEngine.TYPE_UNDEFINED)
        {
            return JValue.CreateUndefined();
        }

        if (type == ScriptEngine.TYPE_NULL)
        {
            return JValue.CreateNull();
        }

        if (type == ScriptEngine.TYPE_BOOLEAN)
        {
            return new JValue(duk.GetBoolean(srcIdx));
        }

        if (type == ScriptEngine.TYPE_NUMBER)
        {
            var n = duk.GetNumber(srcIdx);
            // Numbers the helper accepts become long so they come back as Integer tokens; the rest
            // stay double and give Float tokens.
            if (JsonTokenHelper.IsSafeInteger(n))
            {
                return new JValue((long)n);
            }
            return new JValue(n);
        }

        if (type == ScriptEngine.TYPE_STRING)
        {
            return new JValue(duk.GetString(srcIdx));
        }

        if (type != ScriptEngine.TYPE_OBJECT)
        {
            logger.Error(string.Format(ResourceStrings.Get(45491), type));
            throw new System.Exception();
        }

        if (duk.IsFunction(srcIdx))
        {
            // Keyed by a fresh id, not the index: functions nested in an object or array are all
            // copied at -1 and would share one key.
            string key = Guid.NewGuid().ToString();
            duk.SaveUserCallbackInTempStore(srcIdx, key);
            return JValue.CreateComment(SCRIPTJS_CALLBACK_PREFIX + key);
        }
        // Checked after IsFunction and before the Uint8Array and plain-object cases; this order
        // decides which form an object takes.
        if (duk.IsArray(srcIdx))
        {
            // Normalized because each GetPropIndex pushes a value and would shift a negative
            // srcIdx.
            int arr_idx = duk.NormalizeIndex(srcIdx);
            var jarray = new JArray();
            // Example: [1, [2]] gives a length of 2, and element 1 is copied recursively at -1
            // into a nested JArray.
            for (int i = 0, n = duk.GetLength(arr_idx); i < n; ++i)
            {
                duk.GetPropIndex(arr_idx, i);
                jarray.Add(DuktapeCopy(-1));
                duk.Pop();
            }
            return jarray;
        }
        if (IsUint8Array(srcIdx))
        {
            int u_idx = duk.NormalizeIndex(srcIdx);
            int n = duk.GetLength(u_idx);
            var data = new byte[n];
            for (int i = 0; i < n; ++i)
            {
                duk.GetPropIndex(u_idx, i);
                // Each element is read as a number and cast to byte; the byte[] converts
                // implicitly to a Bytes token.
                data[i] = (byte)duk.GetNumber(-1);
                duk.Pop();
            }
            return data;
        }

        var jobj = new JObject();

        duk.Enum(srcIdx, 0);
        int enum_idx = duk.NormalizeIndex(-1);
        // Next with true pushes each key and its value above the enumerator, which stays at
        // enum_idx.
        while (duk.Next(enum_idx, true))
        {
            // [... enum key value]
            string k = duk.GetString(-2);
            JToken v = DuktapeCopy(-1);
            // Undefined values are left out; a function-valued property is kept as a callback
            // comment token.
            if (v.Type != JTokenType.Undefined)
            {
                jobj[k] = v;
            }
            // Pops the value and then the key; the enumerator itself is popped after the loop.
            duk.Pop();
            duk.Pop();
        }
        duk.Pop();
        return jobj;
    }

    /// <summary>
    /// Pushes one engine value built from srcToken, the reverse of DuktapeCopy. Objects and arrays
    /// are filled recursively: each child is pushed and then consumed by the property put.
    /// </summary>
    private void DuktapePut_Copy(JToken srcToken)
    {
        switch (srcToken.Type)
        {
            case JTokenType.Object:
                duk.PushObject();
                int obj_idx = duk.NormalizeIndex(-1);
                foreach (KeyValuePair<string, JToken> item in ((JObject)srcToken))
                {
                    string key = item.Key;
                    var val = item.Value;
                    DuktapePut_Copy(val);
                    duk.PutPropString(obj_idx, key);
                }
                break;

            case JTokenType.Array:
                int arr_idx = duk.PushArray();
                int j = 0;
                foreach (JToken i in ((JArray)srcToken))
                {
                    DuktapePut_Copy(i);
                    duk.PutPropIndex(arr_idx, j++);
                }
                break;

            case JTokenType.Comment:
                string hnd = ((string)srcToken);
                // Comment tokens stand for functions. One prefix carries a host callback id parsed
                // as Int64, the other a key in the lasting callback store; any other text is only
                // logged.
                if (hnd.StartsWith(SCRIPTJS_STRINGIFIED_NATIVE_FUNCTION))
                {
                    // Example: the prefix followed by 4294967296 pushes host callback 4294967296.
                    // A non-numeric rest makes Int64.Parse throw.
                    Int64 cbId = Int64.Parse(hnd.Substring(SCRIPTJS_STRINGIFIED_NATIVE_FUNCTION.Length));
                    duk.PushHostCallback(cbId);
                }
                else if (hnd.StartsWith(FUNCTION_PREFIX_SYSCALL))
                {
                    string cbKey = hnd.Substring(FUNCTION_PREFIX_SYSCALL.Length);
                    // A key missing from the store is logged and thrown, so a stale reference
                    // fails the whole conversion.
                    if (duk.PushUserCallbackFromStore(cbKey) == false)
                    {
                        logger.Error(ResourceStrings.Get(45510));
                        throw new System.Exception();
                    }
                }
                else
                {
                    logger.Error(ResourceStrings.Get(45560) + hnd);
                }
                break;

            case JTokenType.Integer:
                // Integers are pushed as doubles, since script numbers are doubles.
                duk.PushNumber((double)srcToken);
                break;

            case JTokenType.Float:
                duk.PushNumber((double)srcToken);
                break;

            case JTokenType.String:
                duk.PushString((string)srcToken);
                break;

            case JTokenType.Boolean:
                duk.PushBoolean((bool)srcToken);
                break;

            case JTokenType.Null:
                duk.PushNull();
                break;

            case JTokenType.Undefined:
                duk.PushUndefined();
                break;

            case JTokenType.Bytes:
                byte[] data = (byte[])srcToken;
                // Fails early if the Uint8Array global is missing; on success the constructor sits
                // at -1.
                if (duk.GetGlobalString(SCRIPT_GLOBAL_UINT8ARRAY) == false)
                {
                    logger.Error(ResourceStrings.Get(45328));
                    throw new System.Exception(ResourceStrings.Get(45328));
                }
                // push length to the stack
                duk.PushInt(data.Length);

                // invoke the constructor with new operator
                if (duk.PNew(1, DUK_TARGET_EXEC_TIMEOUT_MS) != 0)
                {
                    logger.Error(ResourceStrings.Get(45347));
                    throw new System.Exception(ResourceStrings.Get(45347));
                }

                // PNew has replaced the constructor and length with the new array at -1. Each byte
                // is pushed above the array, hence index -2 for the put.
                for (int i = 0; i < data.Length; ++i)
                {
                    duk.PushInt(data[i]);
                    bool isOk = duk.PutPropIndex(-2, i);
                    if (isOk == false)
                    {
                        logger.Error(ResourceStrings.Get(45428));
                        throw new System.Exception(ResourceStrings.Get(45428));
                    }
                }

                break;

            default:
                logger.Error(string.Format(ResourceStrings.Get(45747), srcToken.Type));
                // Any other token type, such as a date or raw token, is logged and rejected.
                throw new System.Exception();
        }
    }

    /// <summary>
    /// Engine-called helper for HasCircularReference: it encodes the value at the top in place and
    /// reports one return value. A cyclic object makes the encoding throw.
    /// </summary>
    private int SafeToJson()
    {
        duk.JsonEncode(-1);
        return 1;
    }
}
