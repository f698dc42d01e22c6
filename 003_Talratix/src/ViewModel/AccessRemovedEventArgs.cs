/*
 * Event data carrying the title and message shown when device access is lost.
 */
namespace Talratix.ViewModel
{
    class AccessRemovedEventArgs : System.EventArgs
    {
        public string Title;
        public string Message;
    }
}
