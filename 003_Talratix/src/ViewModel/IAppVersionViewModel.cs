namespace Talratix.ViewModel
{
    /// <summary>
    /// Marks a view model shown as one row of a version history list.
    /// </summary>
    interface IAppVersionViewModel
    {
    }
}
