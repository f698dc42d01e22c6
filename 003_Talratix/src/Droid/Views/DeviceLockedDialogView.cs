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
    /// Each row shows one string from the list.
    /// </summary>
    private void BindViewHolder(CachingViewHolder holder, string item, int position)
    {
      var text = holder.FindCachedViewById<TextView>(Resource.Id.device_locked_item);
      text.Text = item;
    }
  }
}
