namespace Talratix.Droid.Views
{
  using Android.Views;
  using GalaSoft.MvvmLight.Helpers;

  internal abstract partial class BaseShowroomItemCardView
  {
    /// <summary>
    /// Rebuilds the stats row from the subclass's list, so counts changed by an action show at
    /// once; an empty list hides the row.
    /// </summary>
    internal void ResetStats()
    {
      var stats = BuildStatsList();
      _statsRecyclerView.Visibility = BindingHelpers.ConvertBoolToViewState(stats.Count > 0);
      _statsRecyclerView.SetAdapter(new ObservableRecyclerAdapter<ItemStat, CachingViewHolder>(stats, ItemStatsBindViewHolder)
        .SetViewHolderFactory((parent, viewType) => new CachingViewHolder(LayoutInflater.FromContext(Context).Inflate(Resource.Layout.showroom_card_item_stat, parent, false))));
    }
  }
}
