/*
 * Declares the cdecl delegate shapes that the native parser calls back through, and wraps
 * http_method_str so that the native ANSI string pointer it returns becomes a managed string.
 */
using System;
using System.Runtime.InteropServices;

partial class HttpParser
{
    #region Native Methods

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int ParseCallback(ref ParserInfo request);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int DataCallback(ref ParserInfo request, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] data, uint len);

    [DllImport("HttpParser", EntryPoint = "http_method_str", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr http_method_str_native(ref ParserInfo request);

    static string http_method_str(ref ParserInfo request)
    {
        return Marshal.PtrToStringAnsi(http_method_str_native(ref request));
    }
    #endregion
}
