using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    /// <summary>
    /// The screen an action item list is shown in: opens the pages an item's title and actions
    /// lead to. Each View* returns whether it navigated.
    /// </summary>
    interface IActionItemNavigationHelper
    {
        bool ViewDevice(string name, string ownerName, bool versionPage = false);
        bool ViewShowroomSoftDevice(string deviceName, string releaseStatus);
        bool ViewProfile(string username);
        bool ViewReviews(ReviewType type, string defName);
        bool ViewStats();
        bool ViewStudioSoftDevice(string name, string version);
        bool ViewQuestion(string username, long timestamp);
        bool ViewShowroomApp(string appName);
        bool ViewStudioApp(string name);
        Task<AsyncResult<bool>> AddDevice(string softDeviceName, string releaseStatus, CancellationToken ctoken);
    }
}
