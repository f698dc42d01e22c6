/*
 * Forwards a share request for an email and username to the view model, adding the fragment's
 * cancellation token; ViewModel must be assigned before SendSharesAsync is called.
 */
using System.Threading.Tasks;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Home
{
    internal class BaseMyCircleShareSubFragment : BaseFragment
    {
        protected AppDeviceSelectorViewModel ViewModel;

        public async Task<AsyncResult> SendSharesAsync(string email, string username)
        {
            return await ViewModel.SendSharesAsync(email, username, CancellationToken);
        }
    }
}
