/*
 * Lists device bindings in a RecyclerView. Each row shows an icon, a name, a definition label and
 * a description. Tapping the definition label opens the store device detail for that definition,
 * and tapping anywhere else on the row opens a dialog listing the matching devices. Two small
 * listener classes hold the row's model and forward each click to this view's private handlers.
 */
using System;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Dialog;
using Talratix.Droid.Fragments.Showroom;
using Talratix.Droid.Interfaces;
using GalaSoft.MvvmLight.Helpers;
using Android.Support.V7.App;
using Talratix.ViewModel;
using Talratix.Droid.Fragments.Common.Abstract;

namespace Talratix.Droid.Views
{
    class ShowroomBindingsView : LinearLayout
    {
        /// <summary>
        /// The layout manager is set once in the constructor; SetBindings only replaces the
        /// adapter.
        /// </summary>
        RecyclerView _bindingList;

        public ShowroomBindingsView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            // attachToRoot is true, so the layout's views become children of this LinearLayout and
            // can be found with FindViewById.
            inflater.Inflate(Resource.Layout.view_bindings, this, true);

            _bindingList = FindViewById<RecyclerView>(Resource.Id.bindings_list);
            _bindingList.SetLayoutManager(new LinearLayoutManager(Context));
        }

        /// <summary>
        /// A new adapter is built on each call, and every row is inflated from
        /// showroom_binding_info_item and filled by BindViewHolder.
        /// </summary>
        public void SetBindings(System.Collections.Generic.List<ShowroomDeviceLinkViewModel> bindings)
        {
            _bindingList.SetAdapter(new ObservableRecyclerAdapter<ShowroomDeviceLinkViewModel, CachingViewHolder>(bindings, BindViewHolder)
                .SetViewHolderFactory((parent, viewType) => new CachingViewHolder(LayoutInflater.FromContext(Context).Inflate(Resource.Layout.showroom_binding_info_item, parent, false))));
        }

        /// <summary>
        /// The definition label opens the device definition; the rest of the row lists the user's
        /// devices of that definition.
        /// </summary>
        protected void BindViewHolder(CachingViewHolder holder, ShowroomDeviceLinkViewModel vm, int position)
        {
            var icon = holder.FindCachedViewById<ImageView>(Resource.Id.icon);
            BindingHelpers.ApplyIconUrl(Context, icon, vm.DeviceDefIconUrl);
            holder.FindCachedViewById<TextView>(Resource.Id.name).Text = vm.Name;
            var def = holder.FindCachedViewById<TextView>(Resource.Id.def);
            def.Text = vm.DefName;
            def.SetOnClickListener(new DefClickListener(this, vm));
            holder.FindCachedViewById<TextView>(Resource.Id.desc).Text = vm.Desc;
            holder.ItemView.SetOnClickListener(new ViewDevicesClickListener(this, vm));
        }

        /// <summary>
        /// The dialog is shown with the activity's support fragment manager; if Context is not an
        /// AppCompatActivity, null is passed as the manager.
        /// </summary>
        void ShowDevices(ShowroomDeviceLinkViewModel vm)
        {
            new DeviceListDialogFragment(vm).Show((Context as AppCompatActivity)?.SupportFragmentManager, "ShowDevicesDialog");
        }

        /// <summary>
        /// Opens the "production" detail for the binding's definition. The cast has no null check,
        /// so Context must implement IFragmentController.
        /// </summary>
        void DefClicked(ShowroomDeviceLinkViewModel vm)
        {
            var storeDeviceDetailFragment = StoreDeviceDetailFragment.NewInstance(vm.DefName, "production");
            (Context as IFragmentController).LaunchFragment(storeDeviceDetailFragment, "StoreDeviceDetailFragment");
        }

        /// <summary>
        /// Holds one row's model so the label click can reach DefClicked on the owning view.
        /// </summary>
        class DefClickListener : Java.Lang.Object, IOnClickListener
        {
            readonly ShowroomBindingsView _bindingsView;
            readonly ShowroomDeviceLinkViewModel _vm;

            public DefClickListener(ShowroomBindingsView bindingsView, ShowroomDeviceLinkViewModel vm)
            {
                _bindingsView = bindingsView;
                _vm = vm;
            }

            public void OnClick(View v)
            {
                _bindingsView.DefClicked(_vm);
            }
        }

        /// <summary>
        /// Holds one row's model so a row click can reach ShowDevices on the owning view.
        /// </summary>
        class ViewDevicesClickListener : Java.Lang.Object, IOnClickListener
        {
            readonly ShowroomBindingsView _bindingsView;
            readonly ShowroomDeviceLinkViewModel _vm;

            public ViewDevicesClickListener(ShowroomBindingsView bindingsView, ShowroomDeviceLinkViewModel vm)
            {
                _bindingsView = bindingsView;
                _vm = vm;
            }

            public void OnClick(View v)
            {
                _bindingsView.ShowDevices(_vm);
            }
        }
    }

    
}
