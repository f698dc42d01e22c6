/*
 * Handles a panel button click, given only a name string.
 */
namespace Talratix.Droid.Interfaces
{
    internal interface IAppPanelButtonEventHandler
    {
        void OnClick(string name);
    }
}
