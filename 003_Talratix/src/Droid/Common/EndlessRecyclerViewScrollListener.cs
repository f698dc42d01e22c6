/*
 * Triggers paging for a RecyclerView as the user scrolls near the end of its list. OnScrolled
 * reads the layout manager's item count and last visible position, and calls the abstract
 * OnLoadMore once the remaining items fall below a threshold. The fields currentPage,
 * previousTotalItemCount and loading carry state between scroll events, so after an OnLoadMore no
 * further request fires until the item count grows. The two concrete subclasses forward OnLoadMore
 * to a parameterless callback and ignore its arguments.
 */
using System;
using Android.Support.V7.Widget;

using static Android.Support.V7.Widget.RecyclerView;

namespace Talratix.Droid.Common
{
    internal abstract class EndlessRecyclerViewScrollListener : OnScrollListener
    {
        private int currentPage = 0;
        private int previousTotalItemCount = 0;
        private int startingPageIndex = 0;
        /// <summary>
        /// Distance from the end at which loading starts; the grid constructors multiply it by the
        /// span count, so a 3-column grid uses 15, which is five rows.
        /// </summary>
        private int visibleThreshold = 5;
        /// <summary>
        /// Starts true so no load fires before the first batch of items is seen; OnScrolled clears
        /// it when the count grows past previousTotalItemCount.
        /// </summary>
        private bool loading = true;
        private LayoutManager mLayoutManager;

        public EndlessRecyclerViewScrollListener(LinearLayoutManager layoutManager) => mLayoutManager = layoutManager;

        public EndlessRecyclerViewScrollListener(GridLayoutManager layoutManager)
        {
            mLayoutManager = layoutManager;
            visibleThreshold *= layoutManager.SpanCount;
        }

        public EndlessRecyclerViewScrollListener(StaggeredGridLayoutManager layoutManager)
        {
            mLayoutManager = layoutManager;
            visibleThreshold *= layoutManager.SpanCount;
        }

        /// <summary>
        /// Returns the largest of the per-span positions, or 0 for an empty array.
        /// </summary>
        public int GetLastVisibleItem(int[] lastVisibleItemPositions)
        {
            int maxSize = 0;
            for (int i = 0; i < lastVisibleItemPositions.Length; i++)
            {
                if (i == 0)
                {
                    maxSize = lastVisibleItemPositions[i];
                }
                else if (lastVisibleItemPositions[i] > maxSize)
                {
                    maxSize = lastVisibleItemPositions[i];
                }
            }
            return maxSize;
        }

        public abstract void OnLoadMore(int page, int totalItemsCount, RecyclerView view);

        public override void OnScrolled(RecyclerView view, int dx, int dy)
        {
            int lastVisibleItemPosition = 0;
            int totalItemCount = mLayoutManager.ItemCount;

            // GridLayoutManager derives from LinearLayoutManager, so it is tested before the
            // Linear branch; both branches read the same method.
            if (mLayoutManager is StaggeredGridLayoutManager)
            {
                int[] lastVisibleItemPositions = ((StaggeredGridLayoutManager)mLayoutManager).FindLastVisibleItemPositions(null);
                lastVisibleItemPosition = GetLastVisibleItem(lastVisibleItemPositions);
            }
            else if (mLayoutManager is GridLayoutManager)
            {
                lastVisibleItemPosition = ((GridLayoutManager)mLayoutManager).FindLastVisibleItemPosition();
            }
            else if (mLayoutManager is LinearLayoutManager)
            {
                lastVisibleItemPosition = ((LinearLayoutManager)mLayoutManager).FindLastVisibleItemPosition();
            }

            // The list shrank, for example it was cleared or replaced: restart page counting from
            // startingPageIndex and lower the baseline so later growth is detected.
            if (totalItemCount < previousTotalItemCount)
            {
                currentPage = startingPageIndex;
                previousTotalItemCount = totalItemCount;
                if (totalItemCount == 0)
                {
                    loading = true;
                }
            }

            // New items arrived since the last request, which ends the pending load.
            if (loading && (totalItemCount > previousTotalItemCount))
            {
                loading = false;
                previousTotalItemCount = totalItemCount;
            }

            // Example: with threshold 5 and 20 items, last visible 15 gives 20 > 20, so no load;
            // last visible 16 gives 21 > 20, so page 1 is requested and loading blocks repeats
            // until the count rises.
            if (!loading && (lastVisibleItemPosition + visibleThreshold) > totalItemCount)
            {
                currentPage++;
                OnLoadMore(currentPage, totalItemCount, view);
                loading = true;
            }
        }

        /// <summary>
        /// A baseline of 0 means the next scroll with any items clears loading and re-enables
        /// paging from the starting page.
        /// </summary>
        public void ResetState()
        {
            currentPage = startingPageIndex;
            previousTotalItemCount = 0;
            loading = true;
        }
    }

    internal class GridLayoutEndlessRecyclerViewScrollListener : EndlessRecyclerViewScrollListener
    {
        private Action onLoadMore;

        public GridLayoutEndlessRecyclerViewScrollListener(GridLayoutManager layoutManager, Action onLoadMore) : base(layoutManager)
        {
            this.onLoadMore = onLoadMore;
        }

        public override void OnLoadMore(int page, int totalItemsCount, RecyclerView view)
        {
            onLoadMore();
        }
    }

    internal class LinearLayoutEndlessRecyclerViewScrollListener : EndlessRecyclerViewScrollListener
    {
        private Action onLoadMore;

        public LinearLayoutEndlessRecyclerViewScrollListener(LinearLayoutManager layoutManager, Action onLoadMore) : base(layoutManager)
        {
            this.onLoadMore = onLoadMore;
        }

        public override void OnLoadMore(int page, int totalItemsCount, RecyclerView view)
        {
            onLoadMore();
        }
    }
}
