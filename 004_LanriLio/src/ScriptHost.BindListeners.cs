/*
 * Moves a script function from the temporary callback store into the lasting store under a
 * host-chosen key, or removes it, so InvokeAsync can later call it by that key. SetVariable
 * accepts only a comment token carrying SCRIPTJS_CALLBACK_PREFIX, and only while a syscall's temp
 * store exists.
 */
using Newtonsoft.Json.Linq;
using System;

partial class ScriptHost
{
    public void SetVariable(string key, JToken param)
    {
        if (param.Type != JTokenType.Comment)
            throw new System.Exception();

        var sparam = (String)param;
        if (!sparam.StartsWith(SCRIPTJS_CALLBACK_PREFIX))
            throw new System.Exception();

        // The id is the text after the callback prefix.
        var id = sparam.Substring(SCRIPTJS_CALLBACK_PREFIX.Length);
        if (!duk.PushUserCallbackFromTempStore(id))
        {
            // id. not found in the temp store
            duk.Pop();
            throw new System.Exception();
        }

        duk.SaveUserCallbackInStore(-1, key);
        duk.Pop();
    }

    public void RemoveVariable(string key)
    {
        duk.RemoveUserCallbackFromStore(key);
    }

    private bool IsUserCallbackPushOk(string userCallbackName)
    {
        return duk.PushUserCallbackFromStore(userCallbackName);
    }
}
