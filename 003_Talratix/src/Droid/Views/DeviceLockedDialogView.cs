/*
 * Dialog content for locked devices that shows the view model's message above a vertical list of
 * its Items as text rows.
 */
namespace Talratix.Droid.Views
{
  using Android.App;
  using Android.Content;
  using Android.OS;
  using Android.Runtime;
  using Android.Views;
  using Android.Widget;
  using Common;
  using GalaSoft.MvvmLight.Helpers;
  using Interfaces;
  using Model;
  using ViewModel;


  internal class DeviceLockedDialogView : FrameLayout
  {
    /// <summary>
    /// The locked-devices message above one row per locked device.
    /// </summary>
    public DeviceLockedDialogView(Context context, DevicesLockedViewModel viewModel) : base(context)
    {
      LayoutInflater.FromContext(context).Inflate(Resource.Layout.device_locked_dialog_view, this, true);
      FindViewById<TextView>(Resource.Id.message_text).Text = viewModel.Message;

      var itemsList = FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.items_list);
      itemsList.SetLayoutManager(new Android.Support.V7.Widget.LinearLayoutManager(context));
      // The adapter is built over viewModel.Items. Each row is inflated from
      // device_locked_dialog_item without being attached, and the adapter places it in the list.
      itemsList.SetAdapter(new ObservableRecyclerAdapter<string, CachingViewHolder>(viewModel.Items, BindViewHolder)
        .SetViewHolderFactory((parent, viewType) => new CachingViewHolder(LayoutInflater.FromContext(context).Inflate(Resource.Layout.device_locked_dialog_item, parent, false))));
    }

    /// <summary>
    /// Each row shows the item string unchanged, and the TextView is looked up through the holder's
    /// cached lookup.
    /// </summary>
    private void BindViewHolder(CachingViewHolder holder, string item, int position)
    {
      var text = holder.FindCachedViewById<TextView>(Resource.Id.device_locked_item);
      text.Text = item;
    }
  }
}
