/*
 * Grid adapter that shows each image view model as an image loaded from its URL. UpdateData
 * replaces the whole item set and refreshes the grid.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Widget;
using Com.Bumptech.Glide.Load;
using Talratix.ViewModel;
using Talratix.Droid.Common;

namespace Talratix.Droid.Common
{
    internal class GridViewAdapter : ArrayAdapter<ImageViewModel>
    {
        /// <summary>
        /// Resource 0 is passed because GetView inflates its own cell layout.
        /// </summary>
        public GridViewAdapter(Context context, IList<ImageViewModel> items) : base(context, 0, items) { }

        public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
        {
            if (convertView == null)
            {
                convertView = Android.Views.LayoutInflater.From(Context).Inflate(Resource.Layout.list_item_image, parent, false);
            }

            // A null item gives a null URL, which is still passed on to ApplyIconUrl.
            var content = GetItem(position)?.URL;

            var iv = convertView.FindViewById<ImageView>(Resource.Id.imageView);

            BindingHelpers.ApplyIconUrl(Context, iv, content);

            return convertView;
        }

        public void UpdateData(ICollection<ImageViewModel> items)
        {
            Clear();
            // The argument must also implement the non-generic ICollection, as List<T> does;
            // otherwise this cast throws InvalidCastException.
            AddAll((System.Collections.ICollection)items);
            NotifyDataSetChanged();
        }
    }
}
