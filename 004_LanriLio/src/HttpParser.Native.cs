using System.Runtime.InteropServices;

partial class HttpParser
{
    #region Native Methods

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int ParseCallback(ref ParserInfo request);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int DataCallback(ref ParserInfo request, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] data, uint len);

    [DllImport("HttpParser", EntryPoint = "http_method_str", CallingConvention = CallingConvention.Cdecl)]
    static extern string http_method_str(ref ParserInfo request);
    #endregion
}
