using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    /// <summary>
    /// A list view model that can be filtered by one of its supported filters.
    /// </summary>
    interface IFilterableViewModel
    {
        bool FilteringSupported { get; }
        List<Filter> SupportedFilters { get; }
        Filter CurrentFilter { get; }

        Task<bool> SetFilterAndFetchAsync(string filterId, CancellationToken ctoken);
    }
}
