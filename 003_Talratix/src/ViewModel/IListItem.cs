namespace Talratix.ViewModel
{
    /// <summary>
    /// Marks a view model shown as an item row of a list (beside the IListHeader rows).
    /// </summary>
    interface IListItem
    {
    }
}
