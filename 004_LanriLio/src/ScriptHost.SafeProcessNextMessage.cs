/*
 * Bridges script and host code in both directions. When script calls into the host, HandleSyscall
 * reads the syscall name at stack index 1, copies the later arguments into JTokens while a temp
 * callback store exists, runs the handler registered by RegisterSyscall, and pushes its result
 * back. HostCallbackHandler likewise runs a one-time callback created by Subscribe. When the host
 * calls into script, InvokeAsync queues a work item that pushes a stored script function and its
 * converted arguments, calls it under the time limit, and completes a task with the result or a
 * LanriLioException. Handler exceptions become script errors through HandleScriptException.
 */
using LanriLio.Adapters;
using LanriLio.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

partial class ScriptHost
{
    private void SetupSyscallHandler()
    {
        duk.SetSyscallHandler(HandleSyscall);
    }

    private int HandleSyscall()
    {
        // n counts every value on the call stack: index 1 must hold the syscall name and script
        // arguments start at index 2, so fewer than two values is a type error.
        int n = duk.GetTop();
        if (n < 2)
        {
            return duk.SetError(ScriptEngine.ERR_TYPE_ERROR, ResourceStrings.Get(45187));
        }
        if (duk.GetType(1) != ScriptEngine.TYPE_STRING)
        {
            return duk.SetError(ScriptEngine.ERR_TYPE_ERROR, ResourceStrings.Get(45239));
        }
        string func = duk.GetString(1);

        // Created before the arguments are copied because DuktapeCopy saves any function argument
        // in this temp store. The finally block destroys it, so callback tokens in jparams resolve
        // only while the handler runs, unless SetVariable moves them into the lasting store.
        jsCreateUserTempStoreInStack();
        try
        {
            //save user functions from args[2..]
            var jparams = new JToken[n - 2];
            for (int i = 2; i < n; i++)
            {
                // Checked before copying because DuktapeCopy recurses through objects and would
                // not end on a cycle.
                if (HasCircularReference(i))
                    return duk.SetError(ScriptEngine.ERR_TYPE_ERROR, ResourceStrings.Get(45267));

                jparams[i-2] = DuktapeCopy(i);
            }

            SyscallHandler handler = null;
            try
            {
                // An unknown name raises KeyNotFoundException, which becomes a script type error
                // naming the function.
                handler = syscalls[func];
            }
            catch(KeyNotFoundException)
            {
                return duk.SetError(ScriptEngine.ERR_TYPE_ERROR, ResourceStrings.Get(45305) + func);
            }

            try
            {
                // Handlers get no sender. Whatever they return is pushed as the single return
                // value, hence the return of 1.
                var rc = handler(null, jparams);
                DuktapePut_Copy(rc);
                return 1;
            }
            catch (System.Exception e)
            {
                logger.Info(ResourceStrings.Get(45294) + func + ResourceStrings.Get(22170) + e.Message);
                // The exception does not leave the native call; HandleScriptException turns it
                // into an engine error.
                return HandleScriptException(e);
            }
        }
        finally
        {
            jsDestroyUserTempStoreFromStack();
        }
    }

    //invoked from within upcall callback
    private void jsCreateUserTempStoreInStack()
    {
        duk.CreateUserCallbackTempStore();
    }
    private void jsDestroyUserTempStoreFromStack()
    {
        duk.DestroyUserCallbackTempStore();
    }

    private void jsCreateUserStoreInStack()
    {
        duk.CreateUserCallbackStore();
    }

    /// <summary>
    /// True only for a comment token whose text starts with FUNCTION_PREFIX_SYSCALL, the form
    /// DuktapePut_Copy resolves through the lasting callback store. Null and every other token type
    /// give false.
    /// </summary>
    public static bool IsCallbackReference(JToken jobj)
    {
        if (jobj != null && jobj.Type == JTokenType.Comment)
        {
            return ((string)jobj).StartsWith(FUNCTION_PREFIX_SYSCALL);
        }
        return false;
    }

    /// <summary>
    /// Registering an existing name replaces its handler.
    /// </summary>
    public void RegisterSyscall(string name, SyscallHandler handler)
    {
        syscalls[name] = handler;
    }

    public async Task<JToken> InvokeAsync(string functionName, params JToken[] p)
    {
        // Once either limit flag is set, every call is refused up front: a time hit reports Time,
        // otherwise Memory is reported.
        if (IsReady)
            throw new LanriLioException(new ResourceLimitFailure(IsRunning ? ResourceLimitFailure.ResourceLimitKind.Time : ResourceLimitFailure.ResourceLimitKind.Memory));

        // Continuations run asynchronously so the awaiting caller does not resume on the
        // dispatcher inside the work item.
        var tcs = new TaskCompletionSource<JToken>(TaskCreationOptions.RunContinuationsAsynchronously);

        queue.Enqueue( new WorkItem(
                () => {
                    // Every exit path restores the stack to this height, dropping the function,
                    // arguments, result or error.
                    int saved = duk.GetTop();
                    try
                    {
                        // A name missing from the store completes with undefined instead of
                        // failing.
                        if (IsUserCallbackPushOk(functionName))
                        {
                            if (p != null)
                            {
                                for (int i = 0; i < p.Length; ++i)
                                {
                                    // Null entries are logged and passed as undefined so argument
                                    // positions stay in order.
                                    if (p[i] != null)
                                    {
                                        DuktapePut_Copy(p[i]);
                                    }
                                    else
                                    {
                                        logger.Error(String.Format(ResourceStrings.Get(45621), functionName, i));
                                        duk.PushUndefined();
                                    }
                                }
                            }

                            // PCall consumes the function and its arguments and leaves one result
                            // or error at -1.
                            if (duk.PCall(p != null ? p.Length : 0, DUK_TARGET_EXEC_TIMEOUT_MS) == 0)
                            {
                                JToken retToken = DuktapeCopy(-1);
                                duk.SetTop(saved);

                                tcs.SetResult(retToken);
                            }
                            else
                            {
                                //prepare the sync primitives ...
                                string logmsg = null;
                                System.Exception ex = null;
                                // Must run first: it refreshes IsRunning and IsPaused from the
                                // engine's timeout reason, and those flags decide the branch
                                // below.
                                UpdateExecTimeoutState();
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
                                    // Reads the error's message property. The following pop
                                    // removes it whether or not it was found, leaving the error
                                    // value at -1 for SafeToString and CreateScriptFailure.
                                    if (duk.GetPropString(-1, ERROR_MESSAGE_KEY))
                                    {
                                        jsError = duk.GetString(-1);
                                    }
                                    duk.Pop();
                                    logmsg ??= jsError ?? duk.SafeToString(-1);
                                    ex = new LanriLioException(CreateScriptFailure(-1, jsError ?? ERR_KEY_UNKNOWN));
                                }
                                logger.Info(ResourceStrings.Get(45657) + logmsg);

                                duk.SetTop(saved);
                                // ... and throw an exception
                                tcs.SetException(ex);
                            }
                        }
                        else
                        {
                            duk.SetTop(saved);
                            tcs.SetResult(JValue.CreateUndefined());
                        }
                    }
                    catch (System.Exception)
                    {
                        duk.SetTop(saved);
                        // Any host exception here fails the task with a plain exception, after the
                        // stack is restored.
                        tcs.SetException(new System.Exception());
                    }
                },
                () => tcs.SetCanceled()
            )
        );
        return await tcs.Task;
    }

    private void SetupHostCallbackHandler()
    {
        duk.SetHostCallbackHandler(HostCallbackHandler);
    }

    private int HostCallbackHandler()
    {
        // The engine reports which host callback is being invoked; the ids come from Subscribe.
        Int64 cbId = duk.GetCurrentHostCallbackId();

        CallbackToken hcb = null;
        lock (hostCallbacks)
        {
            try
            {
                // move hcb instance from the list with one-time callbacks
                hcb = hostCallbacks[cbId];
                // Removed on first call, so each subscribed callback fires once. A second call
                // with the same id is logged and returns a type error.
                hostCallbacks.Remove(cbId);
            }
            catch (KeyNotFoundException)
            {
                logger.Warning(string.Format(ResourceStrings.Get(45092), cbId));

                return ScriptEngine.RET_TYPE_ERROR;
            }
        }

        //copy the data (push input args to the js stack)
        int argc = duk.GetTop();
        // Every stack value is a callback argument, copied from index 0 up.
        var jtokens = new JToken[argc];
        for (int i = 0; i < argc; ++i)
        {
            jtokens[i] = DuktapeCopy(i);
        }

        try
        {
            hcb.Handler(jtokens);
        }
        catch (System.Exception e)
        {
            logger.Info(string.Format(ResourceStrings.Get(45129), cbId, e.Message));

            return HandleScriptException(e);
        }

        // Returning 0 means no return value is pushed.
        return 0;
    }

    private bool HasCircularReference(int idx)
    {
        bool isCircular = false;
        if (duk.GetType(idx) == ScriptEngine.TYPE_OBJECT)
        {
            // SafeCall consumes this copy, so the original argument stays in place.
            duk.Dup(idx);
            if (duk.SafeCall(new LanriLio.Adapters.LibWrapper.SafeCallFunction(SafeToJson), 1, 1) != 0 && duk.IsTypeError(-1))
            {
                // Only a type error whose message equals the resource text counts as circular;
                // other encode failures give false.
                if (duk.GetPropString(-1, ERROR_MESSAGE_KEY) && duk.GetString(-1) == ResourceStrings.Get(45467))
                {
                    isCircular = true;
                }
                // Pops the message lookup. The next pop removes the call's result or error,
                // leaving the stack as it was.
                duk.Pop();
            }
            duk.Pop();
        }
        return isCircular;
    }

    private bool IsUint8Array(int idx)
    {
        // Normalized first because pushing the global shifts negative indexes.
        int u_idx = duk.NormalizeIndex(idx);
        bool isUint8Array = false;
        if (duk.GetGlobalString(SCRIPT_GLOBAL_UINT8ARRAY))
        {
            isUint8Array = duk.InstanceOf(u_idx, -1);
        }
        duk.Pop();
        return isUint8Array;
    }

    public CallbackToken Subscribe(Action<JToken[]> cb)
    {
        Int64 id;
        lock (hostCallbacks)
        {
            // Ids start at 4294967296 and only grow. The token's comment text is built from the
            // id.
            id = nextSafeFnListenerCbId++;
            hostCallbacks[id] = new CallbackToken(cb, JValue.CreateComment(String.Format(ResourceStrings.Get(45111), id)));
        }
        return hostCallbacks[id];
    }
}
