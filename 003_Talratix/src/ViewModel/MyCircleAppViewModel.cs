/*
 * View model for an app shared in a circle; all behaviour comes from MyCircleSharedItemViewModel,
 * which receives every constructor argument.
 */
using Talratix.Cloud;
using Talratix.Message;
using Talratix.Model;

namespace Talratix.ViewModel
{
    class MyCircleAppViewModel : MyCircleSharedItemViewModel
    {
        public MyCircleAppViewModel(SharedCircleItem app, CircleUserDetail user, PermitRevokedHandler onPermitRevoked, DataBroker.OnErrorHandler errorHandler) : base(app, user, onPermitRevoked, errorHandler)
        {
        }
    }
}
