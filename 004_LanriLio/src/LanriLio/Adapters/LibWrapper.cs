/*
 * Declares the calls into the native library and wraps the ones that take or return text so that
 * C# callers can use ordinary strings. Every function takes an opaque handle, dd, that
 * CreateDbkDuk returns, and C# passes it back unchanged. Where a call needs a string, the public
 * wrapper builds a zero-terminated UTF-8 buffer in unmanaged memory, passes the pointer to the
 * private import, and frees the buffer in a finally block, so the buffer lasts only for that one
 * call. Returned strings go the other way: the native pointer is scanned up to its zero byte and
 * decoded into a managed copy, and the native memory is not freed. Three delegate types let native
 * code call back into C#.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LanriLio.Adapters
{
    public static class LibWrapper
    {
        /// <summary>
        /// Every DllImport below names this constant, so the runtime resolves all of the functions
        /// from this one shared library file through the platform's normal library search.
        /// </summary>
        private const string DLL_NAME = "libDbkDukDroid.so";

        /// <summary>
        /// The returned IntPtr is the handle that every other function in this class takes as its
        /// first argument, dd. mem_limit is forwarded as a plain 32-bit int with no check on the C#
        /// side.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "dbkduk_create", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateDbkDuk(int mem_limit);

        /// <summary>
        /// Takes a handle from CreateDbkDuk. Nothing in this class records whether a handle has
        /// already been destroyed, so each handle must be passed here only once and must not be
        /// used after that.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "dbkduk_destroy", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DestroyDbkDuk(IntPtr dd);

        /// <summary>
        /// With no EntryPoint set, the method name itself is the exported symbol that is looked up.
        /// The text is declared as a raw IntPtr so that SetError can supply its own UTF-8 bytes.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern void dbkduk_set_error(IntPtr dd, int err_code, IntPtr message);

        /// <summary>
        /// Converts message to a zero-terminated UTF-8 buffer, makes the native call, and frees the
        /// buffer in finally even if the call throws. A null message reaches native code as a null
        /// pointer, and the free is then a no-op. The buffer is gone once this method returns, so
        /// native code must copy the text if it needs it afterwards.
        /// </summary>
        public static void SetError(IntPtr dd, int err_code, string message)
        {
            IntPtr messagePtr = StringToCoTaskMemUTF8(message);
            try {
                dbkduk_set_error(dd, err_code, messagePtr);
            } finally {
                Marshal.FreeHGlobal(messagePtr);
            }
        }

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_get_exec_timeout_reason", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetExecTimeoutReason(IntPtr dd);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_force_exec_timeout", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ForceExecTimeout(IntPtr dd);

        /// <summary>
        /// Unlike PCall, PEval and PNew, this import returns nothing to C#, so the caller gets no
        /// status code from it.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "dbkduk_call_method", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CallMethod(IntPtr dd, int nargs, int time_limit);

        /// <summary>
        /// None of the bool imports carries a MarshalAs attribute, so .NET's default bool
        /// marshaling applies: a 4-byte integer where any nonzero value reads as true.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool dbkduk_del_prop_string(IntPtr dd, int obj_idx, IntPtr key);

        /// <summary>
        /// Follows the same allocate, call, free pattern as SetError, applied to the property key.
        /// </summary>
        public static bool DelPropString(IntPtr dd, int obj_idx, string key)
        {
            IntPtr keyPtr = StringToCoTaskMemUTF8(key);
            try {
                // The native result is evaluated before finally runs, so the key buffer is freed
                // only after the native call has returned.
                return dbkduk_del_prop_string(dd, obj_idx, keyPtr);
            } finally {
                Marshal.FreeHGlobal(keyPtr);
            }
        }

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_dup", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Dup(IntPtr dd, int from_idx);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_enum", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Enum(IntPtr dd, int from_idx, int enum_flags);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_eval", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Eval(IntPtr dd, int time_limit);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_get_boolean", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetBoolean(IntPtr dd, int idx);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool dbkduk_get_global_string(IntPtr dd, IntPtr key);

        /// <summary>
        /// Uses the same pattern as DelPropString. The bool result is passed straight through from
        /// native code without any interpretation.
        /// </summary>
        public static bool GetGlobalString(IntPtr dd, string key)
        {
            IntPtr keyPtr = StringToCoTaskMemUTF8(key);
            try {
                return dbkduk_get_global_string(dd, keyPtr);
            } finally {
                Marshal.FreeHGlobal(keyPtr);
            }
        }

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_get_length", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetLength(IntPtr dd, int idx);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_get_number", CallingConvention = CallingConvention.Cdecl)]
        public static extern double GetNumber(IntPtr dd, int idx);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_get_pointer", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetPointer(IntPtr dd, int idx);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_get_prop_index", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetPropIndex(IntPtr dd, int obj_idx, int arr_idx);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool dbkduk_get_prop_string(IntPtr dd, int obj_idx, IntPtr key);

        /// <summary>
        /// Uses the same UTF-8 key pattern. obj_idx is passed through unchanged, and the C# side
        /// does not check it.
        /// </summary>
        public static bool GetPropString(IntPtr dd, int obj_idx, string key)
        {
            IntPtr keyPtr = StringToCoTaskMemUTF8(key);
            try {
                return dbkduk_get_prop_string(dd, obj_idx, keyPtr);
            } finally {
                Marshal.FreeHGlobal(keyPtr);
            }
        }

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr dbkduk_get_string(IntPtr dd, int idx);

        /// <summary>
        /// Copies the text behind the returned pointer into a managed string through
        /// PtrToStringNTUTF8. A null pointer gives null, and the native memory is left alone
        /// because ownership stays on the native side.
        /// </summary>
        public static string GetString(IntPtr dd, int idx)
        {
            return PtrToStringNTUTF8(dbkduk_get_string(dd, idx));
        }

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_get_top", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetTop(IntPtr dd);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_get_type", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetType(IntPtr dd, int idx);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_instanceof", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool InstanceOf(IntPtr dd, int idx1, int idx2);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_is_array", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsArray(IntPtr dd, int idx);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_is_boolean", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsBoolean(IntPtr dd, int idx);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_is_bound_function", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsBoundFunction(IntPtr dd, int idx);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_is_error", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsError(IntPtr dd, int idx);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_is_function", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsFunction(IntPtr dd, int idx);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_is_number", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsNumber(IntPtr dd, int idx);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_is_object", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsObject(IntPtr dd, int idx);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_is_pointer", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsPointer(IntPtr dd, int idx);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_is_string", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsString(IntPtr dd, int idx);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_is_type_error", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsTypeError(IntPtr dd, int idx);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_is_undefined", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsUndefined(IntPtr dd, int idx);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_json_decode", CallingConvention = CallingConvention.Cdecl)]
        public static extern void JsonDecode(IntPtr dd, int idx);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_json_encode", CallingConvention = CallingConvention.Cdecl)]
        public static extern void JsonEncode(IntPtr dd, int idx);

        /// <summary>
        /// get_value is a bool parameter, so it also crosses the boundary as a 4-byte integer under
        /// the default marshaling.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "dbkduk_next", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Next(IntPtr dd, int enum_idx, bool get_value);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_normalize_index", CallingConvention = CallingConvention.Cdecl)]
        public static extern int NormalizeIndex(IntPtr dd, int idx);

        /// <summary>
        /// The int status is returned as is. This class gives it no meaning, so callers must
        /// interpret it themselves.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "dbkduk_pcall", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PCall(IntPtr dd, int nargs, int time_limit);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_peval", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PEval(IntPtr dd, int time_limit);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_pnew", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PNew(IntPtr dd, int nargs, int time_limit);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_pop", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Pop(IntPtr dd);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_push_array", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PushArray(IntPtr dd);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_push_boolean", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PushBoolean(IntPtr dd, bool val);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_push_current_function", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PushCurrentFunction(IntPtr dd);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_push_global_object", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PushGlobalObject(IntPtr dd);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_push_int", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PushInt(IntPtr dd, int val);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_push_null", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PushNull(IntPtr dd);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_push_number", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PushNumber(IntPtr dd, double val);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_push_object", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PushObject(IntPtr dd);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_push_pointer", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PushPointer(IntPtr dd, IntPtr p);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern void dbkduk_push_string(IntPtr dd, IntPtr str);

        /// <summary>
        /// Builds the same short-lived UTF-8 buffer. Any text the native side needs to keep must be
        /// copied before this method frees the buffer.
        /// </summary>
        public static void PushString(IntPtr dd, string str)
        {
            IntPtr strPtr = StringToCoTaskMemUTF8(str);
            try {
                dbkduk_push_string(dd, strPtr);
            } finally {
                Marshal.FreeHGlobal(strPtr);
            }
        }

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_push_undefined", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PushUndefined(IntPtr dd);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool dbkduk_put_global_string(IntPtr dd, IntPtr key);

        /// <summary>
        /// Uses the same allocate, call, free pattern. The key buffer is freed after the native
        /// result has been captured.
        /// </summary>
        public static bool PutGlobalString(IntPtr dd, string key)
        {
            IntPtr keyPtr = StringToCoTaskMemUTF8(key);
            try {
                return dbkduk_put_global_string(dd, keyPtr);
            } finally {
                Marshal.FreeHGlobal(keyPtr);
            }
        }

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_put_prop_index", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool PutPropIndex(IntPtr dd, int obj_idx, int arr_idx);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool dbkduk_put_prop_string(IntPtr dd, int obj_idx, IntPtr key);

        /// <summary>
        /// Uses the same pattern as GetPropString, taking obj_idx plus a UTF-8 key that lasts only
        /// for the call.
        /// </summary>
        public static bool PutPropString(IntPtr dd, int obj_idx, string key)
        {
            IntPtr keyPtr = StringToCoTaskMemUTF8(key);
            try {
                return dbkduk_put_prop_string(dd, obj_idx, keyPtr);
            } finally {
                Marshal.FreeHGlobal(keyPtr);
            }
        }

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_remove", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Remove(IntPtr dd, int idx);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_replace", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Replace(IntPtr dd, int idx);

        /// <summary>
        /// The delegate takes no arguments and returns an int. Any data it needs must therefore be
        /// read through the other calls in this class, using the handle it closes over.
        /// </summary>
        public delegate int SafeCallFunction();

        /// <summary>
        /// For this call the marshaler turns safe_call_function into a native function pointer and
        /// keeps the delegate alive while SafeCall runs.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "dbkduk_safe_call", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SafeCall(IntPtr dd, SafeCallFunction safe_call_function, int nargs, int nrets);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr dbkduk_safe_to_string(IntPtr dd, int idx);

        /// <summary>
        /// Decodes the returned pointer the same way as GetString: a null pointer gives null, and
        /// the native buffer is not freed.
        /// </summary>
        public static string SafeToString(IntPtr dd, int idx)
        {
            return PtrToStringNTUTF8(dbkduk_safe_to_string(dd, idx));
        }

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_set_finalizer", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetFinalizer(IntPtr dd, int idx);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_set_top", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetTop(IntPtr dd, int idx);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_swap", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Swap(IntPtr dd, int idx1, int idx2);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr dbkduk_to_string(IntPtr dd, int idx);
        
        /// <summary>
        /// This static overload takes a handle and an index, so it does not override
        /// object.ToString. The returned pointer is decoded like the other string getters.
        /// </summary>
        public static string ToString(IntPtr dd, int idx)
        {
            return PtrToStringNTUTF8(dbkduk_to_string(dd, idx));
        }

        /// <summary>
        /// Like SafeCallFunction, this delegate has no parameters and returns an int.
        /// </summary>
        public delegate int SyscallHandler();

        /// <summary>
        /// The marshaler keeps the delegate's function pointer alive only for the duration of this
        /// call. If native code invokes it later, the caller must hold a reference to the same
        /// delegate instance for as long as that can happen, or the garbage collector may reclaim
        /// it.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "dbkduk_set_syscall_handler", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetSyscallHandler(IntPtr dd, SyscallHandler syscall_handler);

        public delegate int HostCallbackHandler();

        /// <summary>
        /// Carries the same lifetime rule as SetSyscallHandler: the caller must keep the
        /// HostCallbackHandler instance referenced for as long as native code may call it.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "dbkduk_set_host_callback_handler", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetHostCallbackHandler(IntPtr dd, HostCallbackHandler host_callback_handler);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_create_user_callback_temp_store", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CreateUserCallbackTempStore(IntPtr dd);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_destroy_user_callback_temp_store", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DestroyUserCallbackTempStore(IntPtr dd);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern void dbkduk_save_user_callback_in_temp_store(IntPtr dd, int idx, IntPtr key);

        /// <summary>
        /// Passes idx and a UTF-8 key buffer that is freed when the call returns.
        /// </summary>
        public static void SaveUserCallbackInTempStore(IntPtr dd, int idx, string key)
        {
            IntPtr keyPtr = StringToCoTaskMemUTF8(key);
            try {
                dbkduk_save_user_callback_in_temp_store(dd, idx, keyPtr);
            } finally {
                Marshal.FreeHGlobal(keyPtr);
            }
        }

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool dbkduk_push_user_callback_from_temp_store(IntPtr dd, IntPtr key);

        /// <summary>
        /// Returns the native bool after the key buffer has been converted and used. The buffer is
        /// released in finally.
        /// </summary>
        public static bool PushUserCallbackFromTempStore(IntPtr dd, string key)
        {
            IntPtr keyPtr = StringToCoTaskMemUTF8(key);
            try {
                return dbkduk_push_user_callback_from_temp_store(dd, keyPtr);
            } finally {
                Marshal.FreeHGlobal(keyPtr);
            }
        }

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_create_user_callback_store", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CreateUserCallbackStore(IntPtr dd);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_push_user_callback_store", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PushUserCallbackStore(IntPtr dd);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern void dbkduk_save_user_callback_in_store(IntPtr dd, int idx, IntPtr key);

        /// <summary>
        /// Uses the same allocate, call, free pattern as SaveUserCallbackInTempStore, with idx
        /// forwarded as given.
        /// </summary>
        public static void SaveUserCallbackInStore(IntPtr dd, int idx, string key)
        {
            IntPtr keyPtr = StringToCoTaskMemUTF8(key);
            try {
                dbkduk_save_user_callback_in_store(dd, idx, keyPtr);
            } finally {
                Marshal.FreeHGlobal(keyPtr);
            }
        }

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern void dbkduk_remove_user_callback_from_store(IntPtr dd, IntPtr key);

        /// <summary>
        /// A null key reaches native code as a null pointer, because StringToCoTaskMemUTF8 maps
        /// null to IntPtr.Zero.
        /// </summary>
        public static void RemoveUserCallbackFromStore(IntPtr dd, string key)
        {
            IntPtr keyPtr = StringToCoTaskMemUTF8(key);
            try {
                dbkduk_remove_user_callback_from_store(dd, keyPtr);
            } finally {
                Marshal.FreeHGlobal(keyPtr);
            }
        }

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool dbkduk_push_user_callback_from_store(IntPtr dd, IntPtr key);

        /// <summary>
        /// Uses the same pattern as PushUserCallbackFromTempStore, returning the native bool.
        /// </summary>
        public static bool PushUserCallbackFromStore(IntPtr dd, string key)
        {
            IntPtr keyPtr = StringToCoTaskMemUTF8(key);
            try {
                return dbkduk_push_user_callback_from_store(dd, keyPtr);
            } finally {
                Marshal.FreeHGlobal(keyPtr);
            }
        }

        /// <summary>
        /// The id is Int64 here, and GetCurrentHostCallbackId returns Int64, so the value has the
        /// same 64-bit width on both sides of the boundary.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "dbkduk_push_host_callback", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PushHostCallback(IntPtr dd, Int64 id);

        [DllImport(DLL_NAME, EntryPoint = "dbkduk_get_current_host_callback_id", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int64 GetCurrentHostCallbackId(IntPtr dd);

        /// <summary>
        /// Allocates with AllocHGlobal, which is why every caller releases the result with
        /// FreeHGlobal. For example, "héllo" encodes to 6 bytes (h, two bytes for é, l, l, o), so 7
        /// bytes are allocated and offset 6 holds the zero terminator. An empty string allocates a
        /// single zero byte, and null returns IntPtr.Zero with no allocation.
        /// </summary>
        private static IntPtr StringToCoTaskMemUTF8(string str)
        {
            if (str == null) {
                return IntPtr.Zero;
            }

            byte[] bytes = Encoding.UTF8.GetBytes(str);
            // The extra byte holds the terminator, because native code reads up to the first zero
            // byte and has no length to go by.
            IntPtr p = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, p, bytes.Length);
            // AllocHGlobal does not clear the memory, so the terminator must be written
            // explicitly. Without it, native code would read past the copied bytes.
            Marshal.WriteByte(p, bytes.Length, 0);
            return p;
        }

        /// <summary>
        /// Reverses StringToCoTaskMemUTF8 but does not free the pointer, because that memory
        /// belongs to the native side. For example, bytes 61 62 00 give len = 2 and the string
        /// "ab", a first byte of 0 gives an empty string, and a null pointer gives null.
        /// </summary>
        private static string PtrToStringNTUTF8(IntPtr p)
        {
            if (p == IntPtr.Zero) {
                return null;
            }

            var len = 0;
            // Counts bytes one at a time until the first zero byte, with no upper bound, so the
            // pointer must reference a zero-terminated buffer. Any text after an embedded zero
            // byte is not read.
            while (Marshal.ReadByte(p, len) != 0) {
                len++;
            }
            byte[] a = new byte[len];
            // Copies exactly len bytes, leaving out the terminator, before decoding them. Invalid
            // UTF-8 sequences are replaced during decoding rather than raising an error.
            Marshal.Copy(p, a, 0, len);
            return Encoding.UTF8.GetString(a);
        }
    }
}
