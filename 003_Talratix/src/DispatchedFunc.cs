namespace Talratix
{
    /// <summary>
    /// Work handed to IPlatformApp.Dispatch to run on the UI thread.
    /// </summary>
    public delegate void DispatchedFunc();
}
