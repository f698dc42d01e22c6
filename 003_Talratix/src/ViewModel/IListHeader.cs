namespace Talratix.ViewModel
{
    /// <summary>
    /// Marks a view model shown as a section header row of a list.
    /// </summary>
    interface IListHeader
    {
    }
}
