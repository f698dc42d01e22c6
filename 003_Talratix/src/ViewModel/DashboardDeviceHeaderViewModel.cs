/*
 * Marks a list header row through IListHeader and adds no state or behavior to BaseViewModel.
 */
using Talratix.Cloud;
using Talratix.Model;
using GalaSoft.MvvmLight.Command;

namespace Talratix.ViewModel
{
    internal class DashboardDeviceHeaderViewModel : BaseViewModel, IListHeader
    {

        public DashboardDeviceHeaderViewModel()
        { }
    }

}
