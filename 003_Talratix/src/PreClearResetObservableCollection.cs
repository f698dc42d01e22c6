using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Talratix
{
    /// <summary>
    /// This collection will clear without notifying after the first NotifyCollectionChangedAction.Reset event
    /// If any code handles the first notification and does anything that would cause the RecyclerView to be notified that items have changed during that processing, there will be an exception:
    /// Cannot call notifyItemRangeInserted while RecyclerView is computing a layout or scrolling
    /// </summary>
    class PreClearResetObservableCollection<T> : ObservableCollection<T>
    {
        private bool suppressNotification = false;

        /// <summary>
        /// While suppressNotification is set, every change event is dropped, including the per-item
        /// ones base.ClearItems raises.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!suppressNotification)
                base.OnCollectionChanged(e);
        }

        protected override void ClearItems()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            suppressNotification = true;
            base.ClearItems();
            suppressNotification = false;
        }
    }
}
