using System;
using System.Collections.Generic;

using Android.Views;

using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Adapters
{
    /// <summary>
    /// Recycler adapter over a list whose rows come in several layouts: the view type of a row is
    /// chosen from its position and item, and the holder factory gets that type.
    /// </summary>
    internal class ViewTypeRecyclerAdapter<T> : ObservableRecyclerAdapter<T, CachingViewHolder>
    {
        private readonly Func<int, T, int> _getViewType;

        public ViewTypeRecyclerAdapter(IList<T> dataSource, Action<CachingViewHolder, T, int> bindViewHolder,
            Func<ViewGroup, int, CachingViewHolder> createViewHolder, Func<int, T, int> getViewType)
            : base(dataSource, bindViewHolder)
        {
            _getViewType = getViewType;
            SetViewHolderFactory(createViewHolder);
        }

        public override int GetItemViewType(int position)
        {
            return _getViewType(position, GetItem(position));
        }
    }
}
