/*
 * Tracks an adapter's lifecycle flags and forwards panel variable, command and policy requests
 * through the client. InitializeAsync and ShutdownAsync toggle IsStarted and IsBusy around
 * transport invocations, adding id-suffixed calls when the client's Name matches one resource
 * string. SetActiveAsync toggles IsPaused and IsClosing. The four request methods run their
 * permission checks on the caller's thread, then build a command inside Task.Run, await
 * Client.RequestAsync and report through an optional CompletionHandler. Transport failures in the
 * lifecycle methods are caught and dropped, so their callers never see them.
 */
using System;

using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

using LanriLio;

internal class ConnectionHandler : AdapterBase
{
    public bool IsStarted { get => _isStarted; private set => _isStarted = value; }
    public bool IsBusy { get => _isBusy; private set => _isBusy = value; }
    public bool IsPaused { get => _isPaused; private set => _isPaused = value; }
    public bool IsClosing { get => _isClosing; private set => _isClosing = value; }
    /// <summary>
    /// The setters are private, so only the methods below change these flags.
    /// </summary>
    private bool _isStarted;
    private bool _isBusy;
    private bool _isPaused;
    private bool _isClosing;

    public ConnectionHandler(EdgeClient client) : base(client, ResourceStrings.Lookup(21004)) { }

    public async Task InitializeAsync(JObject request)
    {
        // IsStarted is set before the first await, so a second call made while this one is
        // awaiting returns here instead of sending the invocations again.
        if (IsStarted)
            return;

        IsStarted = true;
        IsBusy = true;
        Client.RestartTimeout();

        // Any failure is swallowed, and IsStarted and IsBusy stay true even when an invocation
        // fails.
        try
        {
            // In this branch the first call always gets an empty object and ignores request. A
            // null request throws at the indexer below, the catch swallows it, and the id-suffixed
            // call is skipped.
            if (Client.Name == ResourceStrings.Lookup(4570))
            {
                await Client.Transport.InvokeAsync(ResourceStrings.Lookup(48280), new JToken[] { new JObject() });
                var id = (string)request[ResourceStrings.Lookup(21902)];
                await Client.Transport.InvokeAsync(ResourceStrings.Lookup(48264) + id, Array.Empty<JToken>());
            }
            else
            {
                await Client.Transport.InvokeAsync(ResourceStrings.Lookup(48280), new JToken[] { request ?? new JObject() });
            }
        }
        catch {}
    }

    public async Task ShutdownAsync(JObject request)
    {
        if (!IsStarted)
            return;

        // IsStarted is cleared before any await, so an overlapping shutdown returns early.
        IsStarted = false;
        Client.CancelTimeout();

        // This call has its own catch so that its failure does not stop the second stage from
        // running.
        try
        {
            await Client.Transport.InvokeAsync(ResourceStrings.Lookup(48294), Array.Empty<JToken>());
        }
        catch {}

        try
        {
            // The inner catch swallows failures while the outer finally clears IsBusy. IsBusy is
            // only cleared after both stages have finished or failed.
            try
            {
                await Client.Transport.InvokeAsync(ResourceStrings.Lookup(48351), Array.Empty<JToken>());

                if (Client.Name == ResourceStrings.Lookup(4570))
                {
                    var id = (string)request[ResourceStrings.Lookup(21902)];
                    var data = request[ResourceStrings.Lookup(5712)];

                    // Only a data token of type Object picks the first call. A missing field, a
                    // JSON null, an array or a string all pick the argument-less call, so data =
                    // {} goes first and data = [] goes second.
                    if (data != null && data.Type == JTokenType.Object)
                        await Client.Transport.InvokeAsync(ResourceStrings.Lookup(48370) + id, new JToken[] { (JObject)request[ResourceStrings.Lookup(5712)] });
                    else
                        await Client.Transport.InvokeAsync(ResourceStrings.Lookup(48361) + id, Array.Empty<JToken>());
                }
            }
            catch {}
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// True pauses by setting IsPaused and IsClosing before its invocation. False resumes by
    /// clearing IsPaused first and IsClosing last. Each direction returns at once if the state is
    /// already set that way.
    /// </summary>
    public async Task SetActiveAsync(bool subscribed)
    {
        if (subscribed)
        {
            if (IsPaused)
                return;

            IsPaused = true;
            IsClosing = true;

            try
            {
                await Client.Transport.InvokeAsync(ResourceStrings.Lookup(48132), Array.Empty<JToken>());
            }
            catch {}
            return;
        }

        if (!IsPaused)
            return;

        IsPaused = false;

        try
        {
            try
            {
                await Client.Transport.InvokeAsync(ResourceStrings.Lookup(48186), Array.Empty<JToken>());
            }
            catch {}
        }
        finally
        {
            // IsClosing stays true until the resume invocation has finished or failed.
            IsClosing = false;
        }
    }

    /// <summary>
    /// Most callers pass null as result. The only non-null result comes from PublishObject on
    /// success, with a null error.
    /// </summary>
    public delegate global::System.Threading.Tasks.Task CompletionHandler(global::LanriLio.LanriLioError error, global::Newtonsoft.Json.Linq.JToken result);

    /// <summary>
    /// A null panelId skips every permission check. A null pvarName sends null PVarNames and checks
    /// only that panelId holds an object. The checks run before the background task starts, so
    /// anything they throw reaches the caller.
    /// </summary>
    public void RemoveSubscription(string panelId, string pvarName, CompletionHandler callback = null)
    {
        var pvarNames = pvarName == null ? null : new [] { pvarName };

        if (panelId != null)
        {
            if (pvarNames == null)
                JsonPathValidator.RequireObject(GetPermissions(), panelId);
            else
                JsonPathValidator.RequireStringContaining(GetPermissions(), panelId, pvarName, 'r');
        }

        // The method returns before the request completes, and its outcome is seen only through
        // callback.
        TaskExtensions2.ObserveExceptions(Task.Run(
            async () =>
            {
                var command = new RefreshPanelPVarsCommand(this.Client.TopicRoot, ResourceStrings.Lookup(6178))
                {
                    PanelId = this.Client.ClientId,
                    HwPanelId = panelId,
                    PVarNames = pvarNames,
                };
                // A response of another type would throw InvalidCastException inside the task, not
                // in the caller.
                var response = (RefreshPanelPVarsResponse)await this.Client.RequestAsync(command);

                if (callback != null)
                    await callback.Invoke(response.Error, null);
            }), true);
    }

    public void PublishValue(string panelId, string pvarName, JToken value, CompletionHandler callback = null)
    {
        // Conversion happens first, then the write permission check. The converted value is then
        // stored in the permissions object before any request is sent.
        var converted = TokenConverter.ValueFromClPar(this.Client.Metadata, panelId, pvarName, value, true);
        JsonPathValidator.RequireStringContaining(GetPermissions(), panelId, pvarName, 'w');

        try
        {
            JsonPathValidator.SetValueAt(GetPermissions(), panelId, pvarName, converted);
        }
        catch (LanriLioException e)
        {
            // The original, unconverted value is logged, and a bare throw keeps the stack trace.
            ErrorLogger.LogError(e.Error, value);
            throw;
        }

        TaskExtensions2.ObserveExceptions(Task.Run(
            async () =>
            {
                var command = new SetPanelPVarCommand(this.Client.TopicRoot, ResourceStrings.Lookup(6178))
                {
                    PanelId = this.Client.ClientId,
                    HwPanelId = panelId,
                    PVarName = pvarName,
                    PVarValue = converted,
                };
                var response = (SetPanelPVarResponse)(await this.Client.RequestAsync(command));

                // The response error is logged only when a callback was supplied.
                if (callback != null)
                {
                    ErrorLogger.LogError(response.Error, value);
                    await callback.Invoke(response.Error, null);
                }
            }), true);
    }

    public void PublishObject(string panelId, string cmdName, JObject parameters, CompletionHandler callback = null)
    {
        // The substituted empty object is also what gets logged on failure.
        parameters = parameters ?? new JObject();
        var converted = TokenConverter.ValueFromPar(this.Client.Metadata, panelId, cmdName, parameters);

        try
        {
            JsonPathValidator.SetObjectAt(GetPermissions(), panelId, cmdName, converted);
        }
        catch (LanriLioException e)
        {
            ErrorLogger.LogError(e.Error, parameters);
            throw;
        }

        TaskExtensions2.ObserveExceptions(Task.Run(
            async () =>
            {
                var command = new ExecPanelCmdCommand(this.Client.TopicRoot, ResourceStrings.Lookup(6178))
                {
                    PanelId = this.Client.ClientId,
                    HwPanelId = panelId,
                    CmdName = cmdName,
                    CmdParams = converted,
                };
                var response = (ExecPanelCmdResponse)(await this.Client.RequestAsync(command));

                // Without a callback the response, including any error, is discarded unlogged.
                if (callback == null)
                    return;

                if (response.Error == null)
                {
                    try
                    {
                        // On success the raw result is stored, then converted with ValueFrom
                        // before it is handed over. If storing, converting or the callback itself
                        // throws, the callback is invoked again with the error. A
                        // LanriLioException keeps its own error, and any other exception becomes a
                        // new LanriLioError built from its message.
                        JsonPathValidator.SetValueIfTyped(GetPermissions(), panelId, cmdName, response.Result);
                        response.Result = TokenConverter.ValueFrom(this.Client.Metadata, panelId, cmdName, response.Result);
                        await callback.Invoke(null, response.Result);
                    }
                    catch (Exception e)
                    {
                        var error = e is LanriLioException vex ? vex.Error : new LanriLioError(e.Message, false);
                        ErrorLogger.LogError(error, parameters);
                        await callback.Invoke(error, null);
                    }
                }
                else
                {
                    ErrorLogger.LogError(response.Error, parameters);
                    await callback.Invoke(response.Error, null);
                }
            }), true);
    }

    /// <summary>
    /// Mirrors RemoveSubscription, except that a named pvarName must be a nested object rather than
    /// a readable string.
    /// </summary>
    public void ApplyPolicy(string panelId, string pvarName, HwPanelPVarPolicy policy, CompletionHandler callback = null)
    {
        if (panelId != null)
        {
            if (pvarName == null)
                JsonPathValidator.RequireObject(GetPermissions(), panelId);
            else
                JsonPathValidator.RequireNestedObject(GetPermissions(), panelId, pvarName);
        }

        TaskExtensions2.ObserveExceptions(Task.Run(
            async () =>
            {
                var command = new UpdatePanelPVarPolicyCommand(this.Client.TopicRoot, ResourceStrings.Lookup(6178))
                {
                    PanelId = this.Client.ClientId,
                    HwPanelId = panelId,
                    PVarNames = pvarName == null ? null : new [] { pvarName },
                    Policy = policy,
                };
                var response = (UpdatePanelPVarPolicyResponse)(await this.Client.RequestAsync(command));

                if (callback != null)
                    await callback.Invoke(response.Error, null);
            }), true);
    }
}
