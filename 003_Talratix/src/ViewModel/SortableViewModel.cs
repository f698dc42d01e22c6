/*
 * Abstract base for connected view models that can be re-sorted. Subclasses list the supported
 * orders, give a default, and implement the string-id overload that applies a choice.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Talratix.ViewModel
{
    /// <summary>
    /// In this context, 'Sort Order' is used interchangeably with what
    /// is normally called 'sort direction'
    /// </summary>
    internal abstract class SortableViewModel : ConnectedViewModel
    {
        private string currentSortOrder;

        public abstract IList<SortOrder> SupportedSortOrders { get; }

        protected abstract string DefaultSortOrder { get; }

        public string CurrentSortOrder
        {
            // Reading while the field is unset stores DefaultSortOrder in it. Assigning null makes
            // the next read fall back to the default again.
            get => currentSortOrder ?? (currentSortOrder = DefaultSortOrder);
            internal set { currentSortOrder = value; OnPropertyChanged(nameof(CurrentSortOrder)); }
        }

        /// <summary>
        /// Forwards only the Id of the chosen SortOrder to the abstract overload.
        /// </summary>
        public async Task SetSortOrderAsync(SortOrder sortOrder, CancellationToken ctoken)
        {
            await SetSortOrderAsync(sortOrder.Id, ctoken);
        }

        public abstract Task SetSortOrderAsync(string sortId, CancellationToken ctoken);
    }
}
