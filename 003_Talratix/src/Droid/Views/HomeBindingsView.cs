/*
 * Shows an app's device-link slots in a RecyclerView, using a header cell for the first row and a
 * plain cell for every later row. SetBindings stores the host fragment and installs an adapter
 * that calls CreateBindingHolder to inflate cells and BindViewHolder to fill them. BindViewHolder
 * ties each row's views to its HomeDeviceLinkViewModel through MvvmLight bindings. Each binding is
 * saved on the holder under a fixed key, and DeleteBinding is called on that key first. Click
 * listeners send taps back to private methods. These methods open the selection dialog, start
 * discovery through the fragment, or launch detail fragments through the hosting Context.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Android.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.Bumptech.Glide.Load;
using Talratix.Droid.Fragments.AppDetail;
using Talratix.Droid.Interfaces;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.DeviceDetail;
using Talratix.Droid.Fragments.Dialog;
using Talratix.Droid.Fragments.Showroom;
using Talratix.Model;
using Talratix.ViewModel;
using Newtonsoft.Json.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Helpers;
using static Android.Resource;

namespace Talratix.Droid.Views
{
    class HomeBindingsView : LinearLayout
    {
        /// <summary>
        /// Row kinds returned by GetBindingViewType and switched on in CreateBindingHolder; any
        /// other value makes CreateBindingHolder throw.
        /// </summary>
        const int BindingViewType = 1;
        const int BindingHeaderViewType = 2;

        /// <summary>
        /// Keys under which BindViewHolder stores bindings on a holder; every SaveBinding on a key
        /// is preceded by DeleteBinding on the same key.
        /// </summary>
        const string AddKey = "add";
        const string AddEnableKey = "addEnable";
        const string SelectionKey = "selection";
        const string NoSelectionKey = "noSelection";
        const string SelectionVisibleKey = "selectionVisible";
        const string NoSelectionVisibleKey = "noSelectionVisible";
        const string ChangeKey = "change";
        const string ChangeEnableKey = "changeEnable";
        const string SelectKey = "select";
        const string SelectedDeviceKey = "selectedDevice";
        const string LinkHealthKey = "linkHealth";

        /// <summary>
        /// JSON property names for the scan description that SelectDevice passes to the selection
        /// dialog as a string.
        /// </summary>
        const string DeviceDefKey = "deviceDef";
        const string DeviceDefReleaseStatusKey = "releaseStatus";
        const string DeviceDefInstanceKey = "instance";

        RecyclerView _bindingList;

        /// <summary>
        /// Set by SetBindings; SelectDevice and StartDiscovery dereference it, so SetBindings must
        /// run before any select, change or add button is tapped.
        /// </summary>
        AppDetailDevicesFragment _parent;

        /// <summary>
        /// Inflates the HomeBindingsView layout straight into this LinearLayout (attachToRoot true)
        /// and gives the list a default, vertical LinearLayoutManager.
        /// </summary>
        public HomeBindingsView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.HomeBindingsView, this, true);
            _bindingList = FindViewById<RecyclerView>(Resource.Id.bindingsList);

            _bindingList.SetLayoutManager(new LinearLayoutManager(Context));
        }

        /// <summary>
        /// Position only decides the row kind. Plain rows find their views through the holder's
        /// cache, while the header row looks each view up inside its header card on every bind,
        /// since both layouts share the same child ids.
        /// </summary>
        public void BindViewHolder(CachingViewHolder holder, HomeDeviceLinkViewModel deviceLinkViewModel, int position)
        {
            var bindingViewType = GetBindingViewType(position);

            // Null for plain rows; every later lookup dereferences headerView only on the header
            // branch, so this is never used as null.
            var headerView = bindingViewType == BindingHeaderViewType 
                ? holder.FindCachedViewById<CardView>(Resource.Id.bindingListHeaderCell) 
                : null;

            var unlinkedImg = bindingViewType == BindingViewType
                ? holder.FindCachedViewById<ImageView>(Resource.Id.unlinkedDeviceImg)
                : headerView.FindViewById<ImageView>(Resource.Id.unlinkedDeviceImg);

            var linkedView = bindingViewType == BindingViewType
                ? holder.FindCachedViewById<HomeDeviceIconView>(Resource.Id.bindingDeviceImg)
                : headerView.FindViewById<HomeDeviceIconView>(Resource.Id.bindingDeviceImg);
            
            var nameText = bindingViewType == BindingViewType
                ? holder.FindCachedViewById<TextView>(Resource.Id.bindingDeviceName)
                : headerView.FindViewById<TextView>(Resource.Id.bindingDeviceName);

            var defText = bindingViewType == BindingViewType
                ? holder.FindCachedViewById<TextView>(Resource.Id.bindingDeviceDef)
                : headerView.FindViewById<TextView>(Resource.Id.bindingDeviceDef);

            var descText = bindingViewType == BindingViewType
                ? holder.FindCachedViewById<TextView>(Resource.Id.description)
                : headerView.FindViewById<TextView>(Resource.Id.description);

            var selectionText = bindingViewType == BindingViewType
                ? holder.FindCachedViewById<TextView>(Resource.Id.selectionText)
                : headerView.FindViewById<TextView>(Resource.Id.selectionText);

            var noSelectionText = bindingViewType == BindingViewType
                ? holder.FindCachedViewById<TextView>(Resource.Id.noSelectionText)
                : headerView.FindViewById<TextView>(Resource.Id.noSelectionText);

            var changeBtn = bindingViewType == BindingViewType
                ? holder.FindCachedViewById<Button>(Resource.Id.changeBtn)
                : headerView.FindViewById<Button>(Resource.Id.changeBtn);

            var selectBtn = bindingViewType == BindingViewType
                ? holder.FindCachedViewById<Button>(Resource.Id.selectBtn)
                : headerView.FindViewById<Button>(Resource.Id.selectBtn);

            var addBtn = bindingViewType == BindingViewType
                ? holder.FindCachedViewById<Button>(Resource.Id.unlinkedAddDeviceBtn)
                : headerView.FindViewById<Button>(Resource.Id.unlinkedAddDeviceBtn);

            BindingHelpers.ApplyIconUrl(Context, unlinkedImg, deviceLinkViewModel.DeviceDefIconUrl);

            // Swaps between the unlinked icon and the linked device icon as the selection changes.
            // For a new selection it replaces the health binding under LinkHealthKey, so the icon
            // follows the health of the current device only.
            var selectedDeviceBinding = new Binding<object, object>(deviceLinkViewModel, () => deviceLinkViewModel.SelectedDevice).WhenSourceChanges(() =>
            {
                if (deviceLinkViewModel.SelectedDevice == null)
                {
                    holder.DeleteBinding(LinkHealthKey);
                    linkedView.Hide();
                    unlinkedImg.Show();
                    return;
                }

                // Dropped before a new health binding is made so that key never holds a binding
                // that still watches the previous selection.
                holder.DeleteBinding(LinkHealthKey);
                linkedView.IconUrl = deviceLinkViewModel.SelectedDevice.IconUrl;
                    
                // DeviceHealth.UNKNOWN is passed as both fallback and target-null value. The
                // callback runs on SelectionHealth changes but reads the in-use and availability
                // properties directly, so changes to those alone don't redraw the icon.
                var linkHealthBinding = new Binding<DeviceHealth, DeviceHealth>(
                    deviceLinkViewModel,
                    () => deviceLinkViewModel.SelectionHealth,
                    null,
                    null,
                    BindingMode.Default,
                    DeviceHealth.UNKNOWN,
                    DeviceHealth.UNKNOWN).WhenSourceChanges(() =>
                {
                    linkedView.SetHealth(deviceLinkViewModel.SelectionHealth, 
                        deviceLinkViewModel.SelectionInUseByMany, 
                        deviceLinkViewModel.SelectionAvailableStartTime,
                        deviceLinkViewModel.SelectionAvailableEndTime);
                });
                holder.SaveBinding(LinkHealthKey, linkHealthBinding);

                unlinkedImg.Hide();
                linkedView.Show();
            });
                
            holder.DeleteBinding(SelectedDeviceKey);
            holder.SaveBinding(SelectedDeviceKey, selectedDeviceBinding);

            nameText.Text = deviceLinkViewModel.Name;
            defText.Text = deviceLinkViewModel.DefName;
            // Listeners are created anew on each bind so a recycled row acts on the view model now
            // bound to it.
            defText.SetOnClickListener(new DefClickListener(this, deviceLinkViewModel));
            descText.Text = deviceLinkViewModel.Desc;

            // The selection and no-selection texts both show SelectionTitle; the two visibility
            // bindings below decide which one appears, using whether SelectedDevice is null.
            var selectionBinding = new Binding<string, string>(deviceLinkViewModel, () => deviceLinkViewModel.SelectionTitle, selectionText, () => selectionText.Text);
            holder.DeleteBinding(SelectionKey);
            holder.SaveBinding(SelectionKey, selectionBinding);
            selectionText.SetOnClickListener(new DeviceClickListener(this, deviceLinkViewModel));

            var selectionVisibilityBinding = new Binding<HomeDeviceLinkItemViewModel, ViewStates>(
                deviceLinkViewModel,
                () => deviceLinkViewModel.SelectedDevice, 
                selectionText,
                () => selectionText.Visibility).ConvertSourceToTarget(BindingHelpers.VisibleIfNotNull);
            holder.DeleteBinding(SelectionVisibleKey);
            holder.SaveBinding(SelectionVisibleKey, selectionVisibilityBinding);

            var noSelectionBinding = new Binding<string, string>(deviceLinkViewModel, () => deviceLinkViewModel.SelectionTitle, noSelectionText, () => noSelectionText.Text);
            holder.DeleteBinding(NoSelectionKey);
            holder.SaveBinding(NoSelectionKey, noSelectionBinding);

            var noSelectionVisibilityBinding = new Binding<HomeDeviceLinkItemViewModel, ViewStates>(
                deviceLinkViewModel,
                () => deviceLinkViewModel.SelectedDevice, 
                noSelectionText,
                () => noSelectionText.Visibility).ConvertSourceToTarget(BindingHelpers.VisibleIfNull);
            holder.DeleteBinding(NoSelectionVisibleKey);
            holder.SaveBinding(NoSelectionVisibleKey, noSelectionVisibilityBinding);


            // Visible only for the owner with a selection and at least one device. For example,
            // owner, selection set, Devices.Count 0 gives Gone. IsOwner and Devices are read
            // inside the converter, so this is re-evaluated only when SelectedDevice changes.
            var changeVisibilityBinding = new Binding<HomeDeviceLinkItemViewModel, ViewStates>(deviceLinkViewModel, () => deviceLinkViewModel.SelectedDevice, changeBtn, () => changeBtn.Visibility).ConvertSourceToTarget(selectedDevice =>
                    deviceLinkViewModel.IsOwner && selectedDevice != null && deviceLinkViewModel.Devices.Count > 0 ? ViewStates.Visible : ViewStates.Gone);
            holder.DeleteBinding(ChangeKey);
            holder.SaveBinding(ChangeKey, changeVisibilityBinding);

            var changeEnabledBinding = new Binding<bool, bool>(deviceLinkViewModel, () => deviceLinkViewModel.IsOwner, changeBtn, () => changeBtn.Enabled);
            holder.DeleteBinding(ChangeEnableKey);
            holder.SaveBinding(ChangeEnableKey, changeEnabledBinding);
            // Change and select buttons share SelectDeviceClickListener and both open the same
            // dialog.
            changeBtn.SetOnClickListener(new SelectDeviceClickListener(this, deviceLinkViewModel));

            // Triggered by Devices.Count changes, but the converter ignores its argument and
            // rereads the view model. It is visible for the owner when nothing is selected and at
            // least one device exists.
            var selectVisibilityBinding = new Binding<int, ViewStates>(deviceLinkViewModel, () => deviceLinkViewModel.Devices.Count, selectBtn, () => selectBtn.Visibility).ConvertSourceToTarget(deviceCount => 
                    deviceLinkViewModel.IsOwner && deviceLinkViewModel.SelectedDevice == null  && deviceLinkViewModel.Devices.Count > 0 ? ViewStates.Visible : ViewStates.Gone);
            holder.DeleteBinding(SelectKey);
            holder.SaveBinding(SelectKey, selectVisibilityBinding);
            selectBtn.SetOnClickListener(new SelectDeviceClickListener(this, deviceLinkViewModel));

            // Visible only for the owner when there are no devices. For example, Devices.Count 0
            // gives Visible and Count 2 gives Gone, which leaves the select or change button to
            // act.
            var addVisibilityBinding = new Binding<int, ViewStates>(deviceLinkViewModel, () => deviceLinkViewModel.Devices.Count, addBtn, () => addBtn.Visibility).ConvertSourceToTarget(deviceCount =>
                    deviceLinkViewModel.IsOwner && deviceCount == 0 ? ViewStates.Visible : ViewStates.Gone);
            holder.DeleteBinding(AddKey);
            holder.SaveBinding(AddKey, addVisibilityBinding);

            var addEnabledBinding = new Binding<bool, bool>(deviceLinkViewModel, () => deviceLinkViewModel.IsOwner, addBtn, () => addBtn.Enabled);
            holder.DeleteBinding(AddEnableKey);
            holder.SaveBinding(AddEnableKey, addEnabledBinding);
            addBtn.SetOnClickListener(new AddDevicesClickListener(this, deviceLinkViewModel));
        }

        /// <summary>
        /// Lists the app's device slots; the fragment hosts the selection dialog and discovery.
        /// </summary>
        public void SetBindings(AppDetailDevicesFragment parent, System.Collections.ObjectModel.ObservableCollection<HomeDeviceLinkViewModel> bindings)
        {
            // The parent is stored before the adapter is attached, so it is already set when rows
            // first bind. The adapter's view-type callback ignores the item and uses only the
            // position.
            _parent = parent;
            _bindingList.SetAdapter(new Adapters.ViewTypeRecyclerAdapter<HomeDeviceLinkViewModel>(bindings, BindViewHolder, CreateBindingHolder, (position, item) => GetBindingViewType(position)));
        }

        /// <summary>
        /// Inflates with attachToRoot false because the RecyclerView adds the cell itself. An
        /// unknown view type throws ArgumentOutOfRangeException.
        /// </summary>
        protected CachingViewHolder CreateBindingHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.FromContext(Context);
            View view;
            switch (viewType)
            {
                case BindingViewType:
                    view = inflater.Inflate(Resource.Layout.HomeDeviceBindingCell, parent, false);
                    break;
                case BindingHeaderViewType:
                    view = inflater.Inflate(Resource.Layout.HomeDeviceBindingHeaderCell, parent, false);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return new CachingViewHolder(view);
        }

        /// <summary>
        /// Position 0 gives BindingHeaderViewType (2); any other position, for example 3, gives
        /// BindingViewType (1).
        /// </summary>
        protected int GetBindingViewType(int position, BaseObservable device = null)
        {
            return position == 0 ? BindingHeaderViewType : BindingViewType;
        }

        /// <summary>
        /// Shared slots get only an informational alert whose button does nothing. Otherwise one
        /// radio item is built per link item, with Name used as both label and Id, so the
        /// preselected value passed to the dialog is a device name.
        /// </summary>
        void SelectDevice(HomeDeviceLinkViewModel deviceLinkViewModel)
        {
            if (deviceLinkViewModel.IsShared)
            {
                new AlertDialog.Builder(Context)
                    .SetPositiveButton(I18N.String(I18N.DlcSharedLinkPrimaryAction), (obj, e) => { })
                    .SetTitle(I18N.String(I18N.DlcSharedLinkTitle))
                    .SetMessage(I18N.String(I18N.DlcSharedLinkContent))
                    .Show();
                return;
            }

            var linkedDevices = deviceLinkViewModel.GetLinkItemList();
            var radioButtons = new List<RadioButtonItem>();

            foreach (var linkDevice in linkedDevices)
            {
                var radioButton = new RadioButtonItem
                {
                    Name = linkDevice.Name,
                    Id = linkDevice.Name
                };

                radioButtons.Add(radioButton);
            } 

            // With no current selection, this preselects the last link item, which requires
            // GetLinkItemList to return at least one entry.
            var selectedDevice = deviceLinkViewModel.SelectedDevice != null
                ? deviceLinkViewModel.SelectedDevice.Name
                : linkedDevices[linkedDevices.Count - 1].Name;

            // Definition name, release status and instance name are serialized to a JSON string
            // and handed to the dialog alongside the scan item title.
            var scanDescriptionParams = new JObject
            {
                [DeviceDefKey] = deviceLinkViewModel.DefName,
                [DeviceDefReleaseStatusKey] = deviceLinkViewModel.DefReleaseStatus,
                [DeviceDefInstanceKey] = deviceLinkViewModel.InstanceName,
            };

            // The parent fragment is passed as the dialog's host, and the dialog is shown through
            // its FragmentManager under the tag "SelectDeviceDialog".
            var dialog = RadioButtonDialogFragment.NewInstance(
                _parent,
                I18N.String(I18N.DlcLinkSelectionDialogTitle),
                null,
                radioButtons,
                I18N.String(I18N.DlcLinkSelectionDialogPrimaryButton),
                I18N.String(I18N.DshScanDeviceItemTitle),
                scanDescriptionParams.ToString(),
                I18N.String(I18N.DlcLinkSelectionDialogSecondaryButton),
                selectedDevice);

            dialog.Show(_parent.FragmentManager, "SelectDeviceDialog");
        }

        void StartDiscovery(HomeDeviceLinkViewModel deviceLinkViewModel)
        {
            // Only the exact status "development" selects DevelopmentDefinition; any other value,
            // including null, scans the Store.
            var scanType = deviceLinkViewModel.DefReleaseStatus == "development"
                ? DdiScanSource.DevelopmentDefinition
                : DdiScanSource.Store;
            _parent.StartDiscovery(deviceLinkViewModel.DefName, deviceLinkViewModel.DefReleaseStatus, scanType);
        }

        /// <summary>
        /// Does nothing unless SoftDeviceAccessible. The hosting Context must implement
        /// IFragmentController, since the `as` cast yields null otherwise.
        /// </summary>
        void DefClicked(HomeDeviceLinkViewModel deviceLinkViewModel)
        {
            if (deviceLinkViewModel.SoftDeviceAccessible)
            {
                var fragment = StoreDeviceDetailFragment.NewInstance(deviceLinkViewModel.DefName, deviceLinkViewModel.DefReleaseStatus);
                (Context as IFragmentController).LaunchFragment(fragment, "StoreDeviceDetailFragment");
            }
        }

        /// <summary>
        /// When SelectionAccessible is true, SelectedDevice must be non-null because its Name and
        /// OwnerName are read. The same IFragmentController requirement on Context applies here.
        /// </summary>
        void DeviceClicked(HomeDeviceLinkViewModel deviceLinkViewModel)
        {
            if (deviceLinkViewModel.SelectionAccessible)
            {
                var fragment = DeviceDetailManagerFragment.NewInstance(deviceLinkViewModel.SelectedDevice.Name, deviceLinkViewModel.SelectedDevice.OwnerName);
                (Context as IFragmentController).LaunchFragment(fragment, "DeviceDetailManagerFragment");
            }
        }

        /// <summary>
        /// Derives from Java.Lang.Object so Android can hold it as an IOnClickListener. Like the
        /// three listeners below, it keeps the view and one row's view model and forwards the tap
        /// to a private method.
        /// </summary>
        class SelectDeviceClickListener : Java.Lang.Object, View.IOnClickListener
        {
            readonly HomeBindingsView _bindingsView;
            readonly HomeDeviceLinkViewModel _deviceLinkViewModel;

            public SelectDeviceClickListener(HomeBindingsView bindingsView, HomeDeviceLinkViewModel deviceLinkViewModel)
            {
                _bindingsView = bindingsView;
                _deviceLinkViewModel = deviceLinkViewModel;
            }
            
            public void OnClick(View v)
            {
                _bindingsView.SelectDevice(_deviceLinkViewModel);
            }
        }

        /// <summary>
        /// Forwards taps on the definition text to DefClicked.
        /// </summary>
        class DefClickListener : Java.Lang.Object, View.IOnClickListener
        {
            readonly HomeBindingsView _bindingsView;
            readonly HomeDeviceLinkViewModel _deviceLinkViewModel;

            public DefClickListener(HomeBindingsView bindingsView, HomeDeviceLinkViewModel deviceLinkViewModel)
            {
                _bindingsView = bindingsView;
                _deviceLinkViewModel = deviceLinkViewModel;
            }

            public void OnClick(View v)
            {
                _bindingsView.DefClicked(_deviceLinkViewModel);
            }
        }

        /// <summary>
        /// Forwards taps on the selection text to DeviceClicked.
        /// </summary>
        class DeviceClickListener : Java.Lang.Object, View.IOnClickListener
        {
            readonly HomeBindingsView _bindingsView;
            readonly HomeDeviceLinkViewModel _deviceLinkViewModel;

            public DeviceClickListener(HomeBindingsView bindingsView, HomeDeviceLinkViewModel deviceLinkViewModel)
            {
                _bindingsView = bindingsView;
                _deviceLinkViewModel = deviceLinkViewModel;
            }

            public void OnClick(View v)
            {
                _bindingsView.DeviceClicked(_deviceLinkViewModel);
            }
        }

        /// <summary>
        /// Forwards taps on the add button to StartDiscovery.
        /// </summary>
        class AddDevicesClickListener : Java.Lang.Object, View.IOnClickListener
        {
            readonly HomeBindingsView _bindingsView;
            readonly HomeDeviceLinkViewModel _deviceLinkViewModel;

            public AddDevicesClickListener(HomeBindingsView bindingsView, HomeDeviceLinkViewModel deviceLinkViewModel)
            {
                _bindingsView = bindingsView;
                _deviceLinkViewModel = deviceLinkViewModel;
            }
            
            public void OnClick(View v)
            {
                _bindingsView.StartDiscovery(_deviceLinkViewModel);
            }
        }
    }
}
