using System;
using System.Runtime.InteropServices;

namespace LanriLio.Adapters {

public class ScriptEngine : IDisposable {
	/// <summary>
	/// Type codes are set in the static constructor, numbered 0 through 9 in declaration order.
	/// Because they are static readonly rather than const, they cannot be switch case labels and
	/// must be compared with == against the result of GetType(int).
	/// </summary>
	public static readonly int TYPE_NONE;
	public static readonly int TYPE_UNDEFINED;
	public static readonly int TYPE_NULL;
	public static readonly int TYPE_BOOLEAN;
	public static readonly int TYPE_NUMBER;
	public static readonly int TYPE_STRING;
	public static readonly int TYPE_OBJECT;
	public static readonly int TYPE_BUFFER;
	public static readonly int TYPE_POINTER;
	public static readonly int TYPE_LIGHTFUNC;

	/// <summary>
	/// Enumeration flags are single bits from 1 to 128, so they combine with |. For example,
	/// ENUM_OWN_PROPERTIES_ONLY | ENUM_INCLUDE_NONENUMERABLE is 16 | 1 = 17, passed as enum_flags
	/// to Enum.
	/// </summary>
	public static readonly int  ENUM_INCLUDE_NONENUMERABLE;
	public static readonly int  ENUM_INCLUDE_HIDDEN;
	public static readonly int  ENUM_INCLUDE_SYMBOLS;
	public static readonly int  ENUM_EXCLUDE_STRINGS;
	public static readonly int  ENUM_OWN_PROPERTIES_ONLY;
	public static readonly int  ENUM_ARRAY_INDICES_ONLY;
	public static readonly int  ENUM_SORT_ARRAY_INDICES;
	public static readonly int  ENUM_NO_PROXY_BEHAVIOR;

	/// <summary>
	/// Error codes run from 0 to 7, with ERR_NONE as 0, and fit the int err_code parameter of
	/// SetError.
	/// </summary>
	public static readonly int  ERR_NONE;
	public static readonly int  ERR_ERROR;
	public static readonly int  ERR_EVAL_ERROR;
	public static readonly int  ERR_RANGE_ERROR;
	public static readonly int  ERR_REFERENCE_ERROR;
	public static readonly int  ERR_SYNTAX_ERROR;
	public static readonly int  ERR_TYPE_ERROR;
	public static readonly int  ERR_URI_ERROR;

	/// <summary>
	/// Each RET_ value is the negation of the ERR_ code of the same name, so RET_TYPE_ERROR is -6.
	/// ERR_NONE has no RET_ counterpart.
	/// </summary>
	public static readonly int  RET_ERROR;
	public static readonly int  RET_EVAL_ERROR;
	public static readonly int  RET_RANGE_ERROR;
	public static readonly int  RET_REFERENCE_ERROR;
	public static readonly int  RET_SYNTAX_ERROR;
	public static readonly int  RET_TYPE_ERROR;
	public static readonly int  RET_URI_ERROR;

	/// <summary>
	/// Timeout reason masks are the bits 2, 4 and 8, and bit 0 is not used here. Test the int from
	/// GetExecTimeoutReason with &amp;: for example, 10 has both the TIME (2) and EXTERNALLY_FORCED
	/// (8) bits set.
	/// </summary>
	public static readonly int EXEC_TIMEOUT_REASON_MASK_TIME;
	public static readonly int EXEC_TIMEOUT_REASON_MASK_MEM;
	public static readonly int EXEC_TIMEOUT_REASON_MASK_EXTERNALLY_FORCED;

	/// <summary>
	/// Native instance handle returned by CreateDbkDuk. It is readonly, passed as the first
	/// argument to each LibWrapper call and destroyed once in Dispose(bool).
	/// </summary>
	private readonly IntPtr DbkDukT;
	/// <summary>
	/// These handles keep the registered handler delegates reachable by the garbage collector while
	/// they are allocated. The IsAllocated checks in Dispose(bool) cover a handler that was never
	/// set.
	/// </summary>
	private GCHandle syscallHandlerHandle;
	private GCHandle hostCallbackHandlerHandle;
	private bool disposed = false;

	/// <summary>
	/// memLimit goes to CreateDbkDuk unchanged; its default is 2000000.
	/// </summary>
	public ScriptEngine(int memLimit = 2000000) {
		DbkDukT = LibWrapper.CreateDbkDuk(memLimit);
	}

	/// <summary>
	/// A second call returns at once, so the native instance is destroyed at most once. It is
	/// destroyed whether or not disposing is true, and before the delegate handles are freed. The
	/// handles are freed only when disposing is true.
	/// </summary>
	protected virtual void Dispose(bool disposing) {
		if (disposed)
			return;

		LibWrapper.DestroyDbkDuk(DbkDukT);
		if (disposing) {
			if (syscallHandlerHandle.IsAllocated)
				syscallHandlerHandle.Free();
			if (hostCallbackHandlerHandle.IsAllocated)
				hostCallbackHandlerHandle.Free();
		}
		// Set last, so each later call that checks the flag throws ObjectDisposedException instead
		// of reaching the destroyed handle.
		disposed = true;
	}

	public void Dispose() {
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Always returns 0. On a disposed instance it throws through CheckNotDisposed instead of
	/// calling the wrapper, the same outcome as the up-front check in the other methods.
	/// </summary>
	public int SetError(int err_code, string message) {
		if (!disposed) {
			LibWrapper.SetError(DbkDukT, err_code, message);
		} else {
			CheckNotDisposed();
		}
		return 0;
	}

	public int GetExecTimeoutReason() {
		CheckNotDisposed();
		return LibWrapper.GetExecTimeoutReason(DbkDukT);
	}

	public void ForceExecTimeout() {
		CheckNotDisposed();
		LibWrapper.ForceExecTimeout(DbkDukT);
	}

	/// <summary>
	/// Guard placed first in the forwarding methods; the exception message comes from
	/// ResourceStrings.Get.
	/// </summary>
	protected void CheckNotDisposed() {
		if (disposed)
			throw new ObjectDisposedException(ResourceStrings.Get(47992));
	}

	/// <summary>
	/// time_limit defaults to 2000 here and in Eval, PCall, PEval and PNew, and goes to the wrapper
	/// unchanged. GetExecTimeoutReason returns an int to test against the EXEC_TIMEOUT_REASON_MASK
	/// bits.
	/// </summary>
	public void CallMethod(int nargs, int time_limit = 2000) {
		CheckNotDisposed();
		LibWrapper.CallMethod(DbkDukT, nargs, time_limit);
	}

	public bool DelPropString(int obj_idx, string key) {
		CheckNotDisposed();
		return LibWrapper.DelPropString(DbkDukT, obj_idx, key);
	}

	public void Dup(int from_idx) {
		CheckNotDisposed();
		LibWrapper.Dup(DbkDukT, from_idx);
	}

	/// <summary>
	/// enum_flags is an | combination of the ENUM_ bits, such as the 17 worked out at the flag
	/// declarations.
	/// </summary>
	public void Enum(int from_idx, int enum_flags) {
		CheckNotDisposed();
		LibWrapper.Enum(DbkDukT, from_idx, enum_flags);
	}

	public void Eval(int time_limit = 2000) {
		CheckNotDisposed();
		LibWrapper.Eval(DbkDukT, time_limit);
	}

	public bool GetBoolean(int idx) {
		CheckNotDisposed();
		return LibWrapper.GetBoolean(DbkDukT, idx);
	}

	public bool GetGlobalString(string key) {
		CheckNotDisposed();
		return LibWrapper.GetGlobalString(DbkDukT, key);
	}

	public int GetLength(int idx) {
		CheckNotDisposed();
		return LibWrapper.GetLength(DbkDukT, idx);
	}

	public double GetNumber(int idx) {
		CheckNotDisposed();
		return LibWrapper.GetNumber(DbkDukT, idx);
	}

	public IntPtr GetPointer(int idx) {
		CheckNotDisposed();
		return LibWrapper.GetPointer(DbkDukT, idx);
	}

	public bool GetPropIndex(int obj_idx, int arr_idx) {
		CheckNotDisposed();
		return LibWrapper.GetPropIndex(DbkDukT, obj_idx, arr_idx);
	}

	public bool GetPropString(int obj_idx, string key) {
		CheckNotDisposed();
		return LibWrapper.GetPropString(DbkDukT, obj_idx, key);
	}

	public string GetString(int idx) {
		CheckNotDisposed();
		return LibWrapper.GetString(DbkDukT, idx);
	}

	public int GetTop() {
		CheckNotDisposed();
		return LibWrapper.GetTop(DbkDukT);
	}

	/// <summary>
	/// Overload of object.GetType() that takes an index and returns an int to compare with the
	/// TYPE_ codes, not a System.Type. Calling GetType() with no argument still returns the .NET
	/// type of this wrapper.
	/// </summary>
	public int GetType(int idx) {
		CheckNotDisposed();
		return LibWrapper.GetType(DbkDukT, idx);
	}

	public bool InstanceOf(int idx1, int idx2) {
		CheckNotDisposed();
		return LibWrapper.InstanceOf(DbkDukT, idx1, idx2);
	}

	public bool IsArray(int idx) {
		CheckNotDisposed();
		return LibWrapper.IsArray(DbkDukT, idx);
	}

	public bool IsBoolean(int idx) {
		CheckNotDisposed();
		return LibWrapper.IsBoolean(DbkDukT, idx);
	}

	public bool IsBoundFunction(int idx) {
		CheckNotDisposed();
		return LibWrapper.IsBoundFunction(DbkDukT, idx);
	}

	public bool IsError(int idx) {
		CheckNotDisposed();
		return LibWrapper.IsError(DbkDukT, idx);
	}

	public bool IsFunction(int idx) {
		CheckNotDisposed();
		return LibWrapper.IsFunction(DbkDukT, idx);
	}

	public bool IsNumber(int idx) {
		CheckNotDisposed();
		return LibWrapper.IsNumber(DbkDukT, idx);
	}

	public bool IsObject(int idx) {
		CheckNotDisposed();
		return LibWrapper.IsObject(DbkDukT, idx);
	}

	public bool IsPointer(int idx) {
		CheckNotDisposed();
		return LibWrapper.IsPointer(DbkDukT, idx);
	}

	public bool IsString(int idx) {
		CheckNotDisposed();
		return LibWrapper.IsString(DbkDukT, idx);
	}

	public bool IsTypeError(int idx) {
		CheckNotDisposed();
		return LibWrapper.IsTypeError(DbkDukT, idx);
	}

	public bool IsUndefined(int idx) {
		CheckNotDisposed();
		return LibWrapper.IsUndefined(DbkDukT, idx);
	}

	public void JsonDecode(int idx) {
		CheckNotDisposed();
		LibWrapper.JsonDecode(DbkDukT, idx);
	}

	public void JsonEncode(int idx) {
		CheckNotDisposed();
		LibWrapper.JsonEncode(DbkDukT, idx);
	}

	public bool Next(int enum_idx, bool get_value) {
		CheckNotDisposed();
		return LibWrapper.Next(DbkDukT, enum_idx, get_value);
	}

	public int NormalizeIndex(int idx) {
		CheckNotDisposed();
		return LibWrapper.NormalizeIndex(DbkDukT, idx);
	}

	/// <summary>
	/// Unlike CallMethod and Eval, which return nothing, PCall, PEval and PNew hand the wrapper's
	/// int result back to the caller.
	/// </summary>
	public int PCall(int nargs, int time_limit = 2000) {
		CheckNotDisposed();
		return LibWrapper.PCall(DbkDukT, nargs, time_limit);
	}

	public int PEval(int time_limit = 2000) {
		CheckNotDisposed();
		return LibWrapper.PEval(DbkDukT, time_limit);
	}

	public int PNew(int nargs, int time_limit = 2000) {
		CheckNotDisposed();
		return LibWrapper.PNew(DbkDukT, nargs, time_limit);
	}

	public void Pop() {
		CheckNotDisposed();
		LibWrapper.Pop(DbkDukT);
	}

	public int PushArray() {
		CheckNotDisposed();
		return LibWrapper.PushArray(DbkDukT);
	}

	public void PushBoolean(bool val) {
		CheckNotDisposed();
		LibWrapper.PushBoolean(DbkDukT, val);
	}

	public void PushCurrentFunction() {
		CheckNotDisposed();
		LibWrapper.PushCurrentFunction(DbkDukT);
	}

	public void PushGlobalObject() {
		CheckNotDisposed();
		LibWrapper.PushGlobalObject(DbkDukT);
	}

	public void PushInt(int val) {
		CheckNotDisposed();
		LibWrapper.PushInt(DbkDukT, val);
	}

	public void PushNull() {
		CheckNotDisposed();
		LibWrapper.PushNull(DbkDukT);
	}

	public void PushNumber(double val) {
		CheckNotDisposed();
		LibWrapper.PushNumber(DbkDukT, val);
	}

	public int PushObject() {
		CheckNotDisposed();
		return LibWrapper.PushObject(DbkDukT);
	}

	public void PushPointer(IntPtr p) {
		CheckNotDisposed();
		LibWrapper.PushPointer(DbkDukT, p);
	}

	public void PushString(string str) {
		CheckNotDisposed();
		LibWrapper.PushString(DbkDukT, str);
	}

	public void PushUndefined() {
		CheckNotDisposed();
		LibWrapper.PushUndefined(DbkDukT);
	}

	public bool PutGlobalString(string key) {
		CheckNotDisposed();
		return LibWrapper.PutGlobalString(DbkDukT, key);
	}

	public bool PutPropIndex(int obj_idx, int arr_idx) {
		CheckNotDisposed();
		return LibWrapper.PutPropIndex(DbkDukT, obj_idx, arr_idx);
	}

	public bool PutPropString(int obj_idx, string key) {
		CheckNotDisposed();
		return LibWrapper.PutPropString(DbkDukT, obj_idx, key);
	}

	public void Remove(int idx) {
		CheckNotDisposed();
		LibWrapper.Remove(DbkDukT, idx);
	}

	public void Replace(int idx) {
		CheckNotDisposed();
		LibWrapper.Replace(DbkDukT, idx);
	}

	public int SafeCall(LibWrapper.SafeCallFunction safe_call_function, int nargs, int nrets) {
		CheckNotDisposed();
		return LibWrapper.SafeCall(DbkDukT, safe_call_function, nargs, nrets);
	}

	public string SafeToString(int idx) {
		CheckNotDisposed();
		return LibWrapper.SafeToString(DbkDukT, idx);
	}

	public void SetFinalizer(int idx) {
		CheckNotDisposed();
		LibWrapper.SetFinalizer(DbkDukT, idx);
	}

	public void SetTop(int idx) {
		CheckNotDisposed();
		LibWrapper.SetTop(DbkDukT, idx);
	}

	public void Swap(int idx1, int idx2) {
		CheckNotDisposed();
		LibWrapper.Swap(DbkDukT, idx1, idx2);
	}

	/// <summary>
	/// Overload that takes an index. The parameterless object.ToString() is left unchanged and
	/// still describes this wrapper object itself.
	/// </summary>
	public string ToString(int idx) {
		CheckNotDisposed();
		return LibWrapper.ToString(DbkDukT, idx);
	}

	/// <summary>
	/// The GCHandle is allocated before registering, so the delegate stays reachable until
	/// Dispose(true) frees the handle. On a disposed instance, CheckNotDisposed throws, so the
	/// wrapper registration is never reached.
	/// </summary>
	public void SetSyscallHandler(LibWrapper.SyscallHandler syscall_handler) {
		if (!disposed) {
			syscallHandlerHandle = GCHandle.Alloc(syscall_handler);
		} else {
			CheckNotDisposed();
		}
		LibWrapper.SetSyscallHandler(DbkDukT, syscall_handler);
	}

	/// <summary>
	/// Same pattern as SetSyscallHandler, storing the handle in hostCallbackHandlerHandle.
	/// </summary>
	public void SetHostCallbackHandler(LibWrapper.HostCallbackHandler host_callback_handler) {
		if (!disposed) {
			hostCallbackHandlerHandle = GCHandle.Alloc(host_callback_handler);
		} else {
			CheckNotDisposed();
		}
		LibWrapper.SetHostCallbackHandler(DbkDukT, host_callback_handler);
	}

	/// <summary>
	/// The temp-store methods and the store methods below form two parallel sets keyed by string.
	/// Save takes an index and a key, and the Push...From methods return the wrapper's bool result
	/// for that key.
	/// </summary>
	public void CreateUserCallbackTempStore() {
		CheckNotDisposed();
		LibWrapper.CreateUserCallbackTempStore(DbkDukT);
	}

	public void DestroyUserCallbackTempStore() {
		CheckNotDisposed();
		LibWrapper.DestroyUserCallbackTempStore(DbkDukT);
	}

	public void SaveUserCallbackInTempStore(int idx, string key) {
		CheckNotDisposed();
		LibWrapper.SaveUserCallbackInTempStore(DbkDukT, idx, key);
	}

	public bool PushUserCallbackFromTempStore(string key) {
		CheckNotDisposed();
		return LibWrapper.PushUserCallbackFromTempStore(DbkDukT, key);
	}

	public void CreateUserCallbackStore() {
		CheckNotDisposed();
		LibWrapper.CreateUserCallbackStore(DbkDukT);
	}

	public void PushUserCallbackStore() {
		CheckNotDisposed();
		LibWrapper.PushUserCallbackStore(DbkDukT);
	}

	public void SaveUserCallbackInStore(int idx, string key) {
		CheckNotDisposed();
		LibWrapper.SaveUserCallbackInStore(DbkDukT, idx, key);
	}

	public void RemoveUserCallbackFromStore(string key) {
		CheckNotDisposed();
		LibWrapper.RemoveUserCallbackFromStore(DbkDukT, key);
	}

	public bool PushUserCallbackFromStore(string key) {
		CheckNotDisposed();
		return LibWrapper.PushUserCallbackFromStore(DbkDukT, key);
	}

	/// <summary>
	/// id is a long passed through unchanged. GetCurrentHostCallbackId returns a long from the
	/// wrapper in the same form.
	/// </summary>
	public void PushHostCallback(long id) {
		CheckNotDisposed();
		LibWrapper.PushHostCallback(DbkDukT, id);
	}

	public long GetCurrentHostCallbackId() {
		CheckNotDisposed();
		return LibWrapper.GetCurrentHostCallbackId(DbkDukT);
	}

	/// <summary>
	/// Runs once before the type is first used, so the readonly constants above are set before any
	/// instance method can read them.
	/// </summary>
	static ScriptEngine() {
		TYPE_NONE = 0;
		TYPE_UNDEFINED = 1;
		TYPE_NULL = 2;
		TYPE_BOOLEAN = 3;
		TYPE_NUMBER = 4;
		TYPE_STRING = 5;
		TYPE_OBJECT = 6;
		TYPE_BUFFER = 7;
		TYPE_POINTER = 8;
		TYPE_LIGHTFUNC = 9;

		ENUM_INCLUDE_NONENUMERABLE = 1 << 0;
		ENUM_INCLUDE_HIDDEN = 1 << 1;
		ENUM_INCLUDE_SYMBOLS = 1 << 2;
		ENUM_EXCLUDE_STRINGS = 1 << 3;
		ENUM_OWN_PROPERTIES_ONLY = 1 << 4;
		ENUM_ARRAY_INDICES_ONLY = 1 << 5;
		ENUM_SORT_ARRAY_INDICES = 1 << 6;
		ENUM_NO_PROXY_BEHAVIOR = 1 << 7;

		ERR_NONE = 0;
		ERR_ERROR = 1;
		ERR_EVAL_ERROR = 2;
		ERR_RANGE_ERROR = 3;
		ERR_REFERENCE_ERROR = 4;
		ERR_SYNTAX_ERROR = 5;
		ERR_TYPE_ERROR = 6;
		ERR_URI_ERROR = 7;

		// These values are derived from the ERR_ fields assigned just above, so these lines must
		// stay after them. Placed earlier, each would read an ERR_ field that is still 0, and
		// every RET_ value would be 0.
		RET_ERROR = -ERR_ERROR;
		RET_EVAL_ERROR = -ERR_EVAL_ERROR;
		RET_RANGE_ERROR = -ERR_RANGE_ERROR;
		RET_REFERENCE_ERROR = -ERR_REFERENCE_ERROR;
		RET_SYNTAX_ERROR = -ERR_SYNTAX_ERROR;
		RET_TYPE_ERROR = -ERR_TYPE_ERROR;
		RET_URI_ERROR = -ERR_URI_ERROR;

		EXEC_TIMEOUT_REASON_MASK_TIME = 1 << 1;
		EXEC_TIMEOUT_REASON_MASK_MEM = 1 << 2;
		EXEC_TIMEOUT_REASON_MASK_EXTERNALLY_FORCED = 1 << 3;
	}
}

}
