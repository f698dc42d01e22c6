/*
 * Asks the data broker to send a download link for the given platform and returns only whether
 * that request succeeded.
 */
using Talratix.Cloud;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    class DownloadLinkViewModel : ConnectedViewModel
    {
        public async Task<bool> SendDownloadLinkAsync(string platform, CancellationToken ctoken)
        {
            var result = await DataBroker.SendDownloadLinkAsync(platform, DefaultErrorHandler, ctoken);
            return result.Succeeded;
        }
    }
}
