/*
 * A list header row type with no members of its own.
 */
namespace Talratix.ViewModel
{
    class MyCircleHeaderViewModel : BaseViewModel, IListHeader
    {
    }
}
