using Android.Content;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Dialog;
using Talratix.Droid.Fragments.Showroom;
using Talratix.Droid.Fragments.Showroom.Dialogs;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Ioc;

namespace Talratix.Droid.Views
{
    /// <summary>
    /// Simple variant that only inflates its layout; all list behaviour comes from
    /// BaseStoreItemListView.
    /// </summary>
    class StoreItemListView : BaseStoreItemListView
    {
        public StoreItemListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public StoreItemListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        void Initialize()
        {
            LayoutInflater.FromContext(Context).Inflate(Resource.Layout.view_store_device_list_simple, this);
        }
    }
}
