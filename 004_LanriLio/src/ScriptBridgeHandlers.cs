/*
 * Registers nine syscall handlers on the client's transport so that a script can drive the
 * client's command layer: publishing, removing subscriptions, changing policies and querying
 * status. Each handler checks its JSON arguments, either by hand or through one of two positional
 * parsers, and then passes plain strings, options and a policy object to context.Commands. When a
 * script passes a Comment-typed token as a callback handle, the handler stores it under a fresh
 * GUID variable on the transport. A local completion function later invokes that variable with the
 * outcome and then removes it. The command handlers return undefined at once, and outcomes reach
 * the script only through that callback.
 */
using System;
using LanriLio;
using LanriLio.Adapters;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

/// <summary>
/// Inherits argument checks such as RequireString and RequireComment from TokenValidator, and uses
/// the inherited context for the transport and the commands.
/// </summary>
internal class ScriptBridgeHandlers : TokenValidator
{
	/// <summary>
	/// Registration happens in the constructor, so the handlers are live as soon as the object is
	/// built. Each syscall name is fetched from ResourceStrings by its numeric key.
	/// </summary>
	public ScriptBridgeHandlers(EdgeClient context) : base(context)
	{
		context.Transport.RegisterSyscall(ResourceStrings.Lookup(43471), new SyscallHandler(publishObject));
		context.Transport.RegisterSyscall(ResourceStrings.Lookup(43492), new SyscallHandler(getStatus));
		context.Transport.RegisterSyscall(ResourceStrings.Lookup(43285), new SyscallHandler(removeSubscription));
		context.Transport.RegisterSyscall(ResourceStrings.Lookup(43318), new SyscallHandler(isStarted));
		context.Transport.RegisterSyscall(ResourceStrings.Lookup(43311), new SyscallHandler(isPaused));
		context.Transport.RegisterSyscall(ResourceStrings.Lookup(43332), new SyscallHandler(publishValue));
		context.Transport.RegisterSyscall(ResourceStrings.Lookup(43389), new SyscallHandler(enablePolicy));
		context.Transport.RegisterSyscall(ResourceStrings.Lookup(43654), new SyscallHandler(disablePolicy));
		context.Transport.RegisterSyscall(ResourceStrings.Lookup(43689), new SyscallHandler(getCodecName));
	}

	/// <summary>
	/// Treats null and undefined as string-like, so a script can pass a placeholder for an optional
	/// text argument. Such placeholders end up as null in ParsedArguments.
	/// </summary>
	static bool IsString(JToken token) =>
		token.Type == JTokenType.String || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined;

	/// <summary>
	/// Accepts up to three positional arguments in the shapes (handle), (text), (text, text),
	/// (text, handle) and (text, text, handle), where a handle is a Comment-typed token. Each
	/// accepted shape jumps to case 0 for the shared checks. Any other mix of types raises a
	/// TypeFailure, and more than three arguments raise a RangeFailure. An empty array goes
	/// straight to case 0 and yields all-null fields.
	/// </summary>
	private ParsedArguments ParseArguments(JToken[] args)
	{
		JToken arg1 = null, arg2 = null, arg4 = null;
		switch (args.Length) {
		case 1:
			// The handle test comes before IsString because a lone argument may be either a handle
			// or a text.
			if (args[0].Type == JTokenType.Comment) {
				arg4 = args[0];
				goto case 0;
			}
			if (IsString(args[0])) {
				arg1 = args[0];
				goto case 0;
			}
			throw new LanriLioException(new TypeFailure(ResourceStrings.Lookup(43739)));
		case 2:
			if (IsString(args[0]) && IsString(args[1])) {
				arg1 = args[0];
				arg2 = args[1];
				goto case 0;
			}
			if (IsString(args[0]) && args[1].Type == JTokenType.Comment) {
				arg1 = args[0];
				arg4 = args[1];
				goto case 0;
			}
			throw new LanriLioException(new TypeFailure(ResourceStrings.Lookup(43739)));
		case 3:
			if (IsString(args[0]) && IsString(args[1]) && args[2].Type == JTokenType.Comment) {
				arg1 = args[0];
				arg2 = args[1];
				arg4 = args[2];
				goto case 0;
			}
			throw new LanriLioException(new TypeFailure(ResourceStrings.Lookup(43739)));
		default:
			throw new LanriLioException(new RangeFailure(ResourceStrings.Lookup(43721)));

		// Reached by goto from the cases above, or directly when no arguments are given. The
		// second text is checked together with the first.
		case 0:
			if (!JsonTokenHelper.IsMissing(arg1)) RequireString(arg1);
			if (!JsonTokenHelper.IsMissing(arg2)) RequireStringAndKey(arg1, arg2);
			if (!JsonTokenHelper.IsMissing(arg4)) RequireComment(arg4);

			// Only real String tokens become text, so null or undefined placeholders become null
			// here.
			return new ParsedArguments {
				PrimaryText = (arg1?.Type == JTokenType.String) ? (string)arg1 : null,
				SecondaryText = (arg2?.Type == JTokenType.String) ? (string)arg2 : null,
				Payload = (arg4?.Type == JTokenType.Comment) ? arg4 : null
			};
		}
	}

	/// <summary>
	/// Extends ParseArguments with an optional options object that sits between the texts and the
	/// handle, allowing up to four arguments. For example, (text, {…}, handle) fills PrimaryText,
	/// Options and Payload, while (text, text, handle) leaves Options null. The shapes are tested
	/// in order and the first match wins.
	/// </summary>
	private ParsedArguments ParseArgumentsWithOptions(JToken[] args)
	{
		JToken arg1 = null, arg2 = null, arg3 = null, arg4 = null;
		switch (args.Length) {
		case 1:
			if (args[0].Type == JTokenType.Comment) {
				arg4 = args[0];
				goto case 0;
			}
			if (args[0].Type == JTokenType.Object) {
				arg3 = args[0];
				goto case 0;
			}
			if (IsString(args[0])) {
				arg1 = args[0];
				goto case 0;
			}
			throw new LanriLioException(new TypeFailure(ResourceStrings.Lookup(43739)));
		case 2:
			if (IsString(args[0]) && IsString(args[1])) {
				arg1 = args[0];
				arg2 = args[1];
				goto case 0;
			}
			if (IsString(args[0]) && args[1].Type == JTokenType.Object) {
				arg1 = args[0];
				arg3 = args[1];
				goto case 0;
			}
			if (IsString(args[0]) && args[1].Type == JTokenType.Comment) {
				arg1 = args[0];
				arg4 = args[1];
				goto case 0;
			}
			if (args[0].Type == JTokenType.Object && args[1].Type == JTokenType.Comment) {
				arg3 = args[0];
				arg4 = args[1];
				goto case 0;
			}
			throw new LanriLioException(new TypeFailure(ResourceStrings.Lookup(43739)));
		case 3:
			if (IsString(args[0]) && IsString(args[1]) && args[2].Type == JTokenType.Object) {
				arg1 = args[0];
				arg2 = args[1];
				arg3 = args[2];
				goto case 0;
			}
			if (IsString(args[0]) && IsString(args[1]) && args[2].Type == JTokenType.Comment) {
				arg1 = args[0];
				arg2 = args[1];
				arg4 = args[2];
				goto case 0;
			}
			if (IsString(args[0]) && args[1].Type == JTokenType.Object && args[2].Type == JTokenType.Comment) {
				arg1 = args[0];
				arg3 = args[1];
				arg4 = args[2];
				goto case 0;
			}
			throw new LanriLioException(new TypeFailure(ResourceStrings.Lookup(43739)));
		case 4:
			if (IsString(args[0]) && IsString(args[1]) && args[2].Type == JTokenType.Object && args[3].Type == JTokenType.Comment) {
				arg1 = args[0];
				arg2 = args[1];
				arg3 = args[2];
				arg4 = args[3];
				goto case 0;
			}
			throw new LanriLioException(new TypeFailure(ResourceStrings.Lookup(43739)));
		default:
			throw new LanriLioException(new RangeFailure(ResourceStrings.Lookup(43721)));

		case 0:
			if (!JsonTokenHelper.IsMissing(arg1)) RequireString(arg1);
			if (!JsonTokenHelper.IsMissing(arg2)) RequireStringAndKey(arg1, arg2);
			if (!JsonTokenHelper.IsMissing(arg4)) RequireComment(arg4);
			if (!JsonTokenHelper.IsMissing(arg3)) RequireObject(arg3);

			return new ParsedArguments {
				PrimaryText = (arg1?.Type == JTokenType.String) ? (string)arg1 : null,
				SecondaryText = (arg2?.Type == JTokenType.String) ? (string)arg2 : null,
				Options = (arg3?.Type == JTokenType.Object) ? (JObject)arg3 : null,
				Payload = (arg4?.Type == JTokenType.Comment) ? arg4 : null
			};
		}
	}

	/// <summary>
	/// Requires a key and a value in the first two slots. A third argument is taken as the options
	/// object if it is a JSON object, and as the handle otherwise. A fourth argument is read as the
	/// handle only when the third was not the handle. So (a, b, h) and (a, b, {…}, h) both yield
	/// handle h, while in (a, b, h, x) the x is ignored.
	/// </summary>
	private JToken publishObject(object data, params JToken[] args)
	{
		string callbackId = null;
		// Sends either the error as JSON, or null followed by the result, with undefined standing
		// in for a missing result. callbackId is read when the callback runs, and by then it has
		// been set below.
		async Task cb(LanriLioError err, JToken result)
		{
			try {
				if (err != null) {
					await context.Transport.InvokeAsync(callbackId, new JToken[] { ErrorResponseBuilder.ErrorToJson(err) });
				} else {
					var resultDto = result ?? JValue.CreateUndefined();
					await context.Transport.InvokeAsync(callbackId, new JToken[] { JValue.CreateNull(), resultDto });
				}
			} catch (LanriLioException e) when (e.Error is ScriptFailure) {
			}
			// A ScriptFailure raised by the script's callback is swallowed, so the variable is
			// still removed afterwards.
			context.Transport.RemoveVariable(callbackId);
		}

		RequireKeyAndValue(args.Length != 0 ? args[0] : null, args.Length > 1 ? args[1] : null);
		string first = (string)args[0];
		string second = (string)args[1];
		JObject value = null;
		JToken handle = null;
		if (args.Length > 2) {
			var arg = args[2];
			if (arg != null && arg.Type == JTokenType.Object) value = (JObject)args[2];
			else handle = args[2];
		}

		if (args.Length > 3 && handle == null) handle = args[3];

		// The handle is stored before the command is issued, so the variable already exists when
		// the completion fires.
		if (!JsonTokenHelper.IsMissing(handle)) {
			RequireComment(handle);
			callbackId = Guid.NewGuid().ToString();
			context.Transport.SetVariable(callbackId, handle);
			context.Commands.PublishObject(first, second, value, new ConnectionHandler.CompletionHandler(cb));
		} else {
			context.Commands.PublishObject(first, second, value, null);
		}

		return JValue.CreateUndefined();
	}

	/// <summary>
	/// Returns the command layer's permissions token as the status.
	/// </summary>
	private JToken getStatus(object data, params JToken[] args)
	{
		return context.Commands.GetPermissions();
	}

	private JToken removeSubscription(object data, params JToken[] args)
	{
		string callbackId = null;
		// Reports only the error, converted to JSON, as the single callback argument. The result
		// is ignored.
		async Task cb(LanriLioError err, JToken result)
		{
			try {
				await context.Transport.InvokeAsync(callbackId, new JToken[] { ErrorResponseBuilder.ErrorToJson(err) });
			} catch (LanriLioException e) when (e.Error is ScriptFailure) {
			}
			context.Transport.RemoveVariable(callbackId);
		}

		var parsed = ParseArguments(args);
		if (!JsonTokenHelper.IsMissing(parsed.Payload)) {
			callbackId = Guid.NewGuid().ToString();
			context.Transport.SetVariable(callbackId, parsed.Payload);
			context.Commands.RemoveSubscription(parsed.PrimaryText, parsed.SecondaryText, new ConnectionHandler.CompletionHandler(cb));
		} else {
			context.Commands.RemoveSubscription(parsed.PrimaryText, parsed.SecondaryText, null);
		}

		return JValue.CreateUndefined();
	}

	private JToken isStarted(object data, params JToken[] args)
	{
		return new JValue(context.Commands.IsStarted);
	}

	private JToken isPaused(object data, params JToken[] args)
	{
		return new JValue(context.Commands.IsPaused);
	}

	private JToken publishValue(object data, params JToken[] args)
	{
		string callbackId = null;
		async Task cb(LanriLioError err, JToken result)
		{
			try {
				await context.Transport.InvokeAsync(callbackId, new JToken[] { ErrorResponseBuilder.ErrorToJson(err) });
			} catch (LanriLioException e) when (e.Error is ScriptFailure) {
			}
			context.Transport.RemoveVariable(callbackId);
		}

		// Unlike publishObject, this passes the third argument as the value whatever its type, and
		// reads the handle only from the fourth slot.
		RequireStringAndKey(args.Length != 0 ? args[0] : null, args.Length > 1 ? args[1] : null);
		string first = (string)args[0];
		string second = (string)args[1];
		JToken value = null;
		if (args.Length > 2) value = args[2];
		JToken handle = null;
		if (args.Length > 3) handle = args[3];

		if (!JsonTokenHelper.IsMissing(handle)) {
			RequireComment(handle);
			callbackId = Guid.NewGuid().ToString();
			context.Transport.SetVariable(callbackId, handle);
			context.Commands.PublishValue(first, second, value, new ConnectionHandler.CompletionHandler(cb));
		} else {
			context.Commands.PublishValue(first, second, value, null);
		}

		return JValue.CreateUndefined();
	}

	private JToken enablePolicy(object data, params JToken[] args)
	{
		string callbackId = null;
		async Task cb(LanriLioError err, JToken result)
		{
			try {
				await context.Transport.InvokeAsync(callbackId, new JToken[] { ErrorResponseBuilder.ErrorToJson(err) });
			} catch (LanriLioException e) when (e.Error is ScriptFailure) {
			}
			context.Transport.RemoveVariable(callbackId);
		}

		var parsed = ParseArgumentsWithOptions(args);
		string intervalKey = ResourceStrings.Lookup(43750);

		// The interval option, whose key is looked up above, must be an integer when present. Any
		// other type raises a TypeFailure.
		if (!JsonTokenHelper.IsMissing(parsed.Options)) {
			if (parsed.Options[intervalKey] != null && parsed.Options[intervalKey].Type != JTokenType.Integer) throw new LanriLioException(new TypeFailure(ResourceStrings.Lookup(43757)));
		}

		// IntervalMs stays null when there are no options or the key is absent. For example,
		// options holding 250 under that key give IntervalMs 250.
		HwPanelPVarPolicy policy = new HwPanelPVarPolicy {
			Enable = true, IntervalMs = (uint?)parsed.Options?[intervalKey]};

		if (!JsonTokenHelper.IsMissing(parsed.Payload)) {
			callbackId = Guid.NewGuid().ToString();
			context.Transport.SetVariable(callbackId, parsed.Payload);
			context.Commands.ApplyPolicy(parsed.PrimaryText, parsed.SecondaryText, policy, new ConnectionHandler.CompletionHandler(cb));
		} else {
			context.Commands.ApplyPolicy(parsed.PrimaryText, parsed.SecondaryText, policy, null);
		}

		return JValue.CreateUndefined();
	}

	private JToken disablePolicy(object data, params JToken[] args)
	{
		string callbackId = null;
		async Task cb(LanriLioError err, JToken result)
		{
			try {
				await context.Transport.InvokeAsync(callbackId, new JToken[] { ErrorResponseBuilder.ErrorToJson(err) });
			} catch (LanriLioException e) when (e.Error is ScriptFailure) {
			}
			context.Transport.RemoveVariable(callbackId);
		}

		var parsed = ParseArguments(args);

		// Disabling sends a policy with only Enable set to false. No options are accepted, because
		// ParseArguments is used here.
		HwPanelPVarPolicy policy = new HwPanelPVarPolicy() {Enable = false};

		if (!JsonTokenHelper.IsMissing(parsed.Payload)) {
			callbackId = Guid.NewGuid().ToString();
			context.Transport.SetVariable(callbackId, parsed.Payload);
			context.Commands.ApplyPolicy(parsed.PrimaryText, parsed.SecondaryText, policy, new ConnectionHandler.CompletionHandler(cb));
		} else {
			context.Commands.ApplyPolicy(parsed.PrimaryText, parsed.SecondaryText, policy, null);
		}

		return JValue.CreateUndefined();
	}

	/// <summary>
	/// Returns an object with one property holding the host configuration name while the command
	/// layer reports started, and undefined otherwise.
	/// </summary>
	private JToken getCodecName(object data, params JToken[] args)
	{
		if (context.Commands.IsStarted) {
			return new JObject { [ResourceStrings.Lookup(5360)] = context.Codec.Host.Config.Name };
		}

		return JValue.CreateUndefined();
	}

	/// <summary>
	/// Holds the parser result. Any field the caller did not supply stays null.
	/// </summary>
	private class ParsedArguments
	{
		public string PrimaryText;
		public string SecondaryText;
		public JObject Options;
		public JToken Payload;
	}
}
