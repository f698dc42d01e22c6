/*
 * Shows and edits the input and output message mappings of one app, identified by an app name and
 * an owner name stored in the fragment arguments. OnCreate builds a HomeMapperEditorVM from those
 * names. OnResume either loads that view model through BaseFragment's initialization and then
 * builds the list with CreateView, or refreshes a view model that has already loaded. Each row is
 * bound to a RowVM: the row's switch writes the message's Enabled flag and saves the whole editor
 * view model, and the row's edit button opens the configuration screen for that message kind with
 * the same editor view model.
 */
using System.Threading.Tasks;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using static Talratix.Model.InterfaceElement;

using Talratix.ViewModel;
using Talratix.ViewModel.AppInterface.Editor;

using GalaSoft.MvvmLight.Helpers;

using Java.Lang;
using Serilog;
using Console = System.Console;
using Exception = System.Exception;

namespace Talratix.Droid.Fragments.AppDetail
{
    internal partial class AppDetailIOMappingFragment : BaseFragment
    {
        public const string TAG = "AppDetailIOMappingFragment";

        /// <summary>
        /// The single editor view model for this screen, created in OnCreate and shared with every
        /// row listener and every configuration fragment that Edit opens.
        /// </summary>
        private HomeMapperEditorVM _viewModel;

        private const string AppNameKey = "appName";
        private const string OwnerNameKey = "ownerName";
        /// <summary>
        /// Keys under which each recycled holder stores its switch and edit-button bindings, so
        /// BindAppViewHolder can delete the old bindings before it binds another row.
        /// </summary>
        private const string SwitchBindingKey = "switchBinding";
        private const string EditButtonBindingKey = "editButtonBinding";

        const int MappingViewType = 1;
        const int MappingHeaderViewType = 2;

        private string _appName;
        private string _ownerName;

        /// <summary>
        /// The names go into the arguments bundle because Android restores the arguments of a
        /// recreated fragment, so OnCreate can rebuild the view model after recreation.
        /// </summary>
        public static AppDetailIOMappingFragment NewInstance(string appName, string ownerName)
        {
            var bundle = new Bundle();
            bundle.PutString(AppNameKey, appName);
            bundle.PutString(OwnerNameKey, ownerName);

            return new AppDetailIOMappingFragment { Arguments = bundle };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _appName = Arguments.GetString(AppNameKey);
            _ownerName = Arguments.GetString(OwnerNameKey);

            // A new, uninitialized view model each time the fragment is created; it is loaded
            // later, in OnResume.
            _viewModel = new HomeMapperEditorVM(_appName, _ownerName);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.fragment_appdetail_mapping);

            // True when the view is recreated after an earlier successful load; on first creation
            // the view model is not initialized yet, and BeginLoadingAsync builds the list
            // instead.
            if (IsViewModelInitialized(_viewModel))
            {
                // Late creation because fragment can initialize async
                CreateView(view);
            }

            return view;
        }

        #region Lifecycle

        public override void OnResume()
        {
            // Runs first so that BaseFragment restarts observing of any view models registered by
            // an earlier load; on the first resume none are registered yet.
            base.OnResume();

            if (!IsViewModelInitialized(_viewModel))
            {
                // Not awaited: InitializeFragmentViewModelAsync shows the loading state, registers
                // the view model for automatic observing and starts observing it.
                BeginLoadingAsync().FireAndForget();
            }
            else
            {
                _viewModel.RefreshAsync(CancellationToken).FireAndForget();
            }
        }

        async Task BeginLoadingAsync()
        {
            var initSuccess = await InitializeFragmentViewModelAsync(_viewModel);

            // The view can be destroyed while initialization is awaited; View is then null and no
            // list is built.
            if (initSuccess && View != null)
            {
                CreateView(View);
            }
        }

        #endregion

        /// <summary>
        /// The three flags are tested in the order notification-in, email-out, SMS-out. If none is
        /// set, the label, type and details views keep whatever text the recycled holder showed
        /// before.
        /// </summary>
        private void BindAppViewHolder(GalaSoft.MvvmLight.Helpers.CachingViewHolder holder, RowVM rowVm, int position)
        {
            // Clear previous bindings from holder
            holder.DeleteBinding(SwitchBindingKey);
            holder.DeleteBinding(EditButtonBindingKey);

            var mappingLabel = holder.FindCachedViewById<TextView>(Resource.Id.mappingLabel);
            var mappingDescription = holder.FindCachedViewById<TextView>(Resource.Id.mappingDescription);
            var mappingType = holder.FindCachedViewById<TextView>(Resource.Id.mappingType);
            var mappingDetails = holder.FindCachedViewById<TextView>(Resource.Id.mappingDetails);
            var mappingSwitch = holder.FindCachedViewById<Android.Widget.Switch>(Resource.Id.mappingSwitch);
            var mappingEditButton = holder.FindCachedViewById<Android.Widget.Button>(Resource.Id.mappingEditButton);

            mappingDescription.Text = rowVm.RowDescription;

            if (rowVm.HasMessageInAndroidNotif)
            {
                mappingLabel.Text = I18N.String(I18N.AdpMapperActionLabel);
                mappingType.Text = I18N.String(I18N.AdpMapperMessageTypeInLabel);
                mappingDetails.Text = I18N.String(I18N.AdpTriggerWhenNotificationLabel);
            }
            else if (rowVm.HasMessageOutEmail)
            {
                mappingLabel.Text = I18N.String(I18N.AdpMapperEventLabel);
                mappingType.Text = I18N.String(I18N.AdpMapperMessageTypeOutLabel);
                mappingDetails.Text = I18N.String(I18N.AdpSendEmailLabel);
            }
            else if (rowVm.HasMessageOutSMS)
            {
                mappingLabel.Text = I18N.String(I18N.AdpMapperEventLabel);
                mappingType.Text = I18N.String(I18N.AdpMapperMessageTypeOutLabel);
                mappingDetails.Text = I18N.String(I18N.AdpSendSMSLabel);
            }

            // Detaches the previous row's listener before the new binding pushes Enabled into
            // Checked. Setting Checked would otherwise fire that listener and save the previous
            // row.
            mappingSwitch.SetOnCheckedChangeListener(null);
            var enabledBinding = new Binding<bool, bool>(rowVm, () => rowVm.SelectedMessage.Enabled, mappingSwitch, () => mappingSwitch.Checked);
            holder.SaveBinding(SwitchBindingKey, enabledBinding);

            // Attached only after the binding has applied its initial value, so binding a row does
            // not trigger a save.
            mappingSwitch.SetOnCheckedChangeListener(new OnMappingEnabledChangedListener(this, rowVm));

            // The edit button is visible only while the row's message is enabled.
            var buttonVisibleBinding = new Binding<bool, ViewStates>(rowVm, () => rowVm.SelectedMessage.Enabled, mappingEditButton, () => mappingEditButton.Visibility)
            .ConvertSourceToTarget(BindingHelpers.ConvertBoolToVisibleViewState);

            holder.SaveBinding(EditButtonBindingKey, buttonVisibleBinding);


            mappingEditButton.SetOnClickListener(new OnMappingEditClickedListener(this, rowVm));
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for any view type other than the two constants.
        /// </summary>
        protected CachingViewHolder CreateAppHolder(ViewGroup parent, int viewType)
        {
            var mInflater = LayoutInflater.FromContext(Context);
            View view;

            switch (viewType)
            {
                case MappingViewType:
                    view = mInflater.Inflate(Resource.Layout.viewholder_appdetail_iomapping, parent, false);
                    break;
                case MappingHeaderViewType:
                    view = mInflater.Inflate(Resource.Layout.viewholder_appdetail_iomapping_header, parent, false);
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }

            return new CachingViewHolder(view);
        }

        protected int GetAppViewType(int position, BaseObservable app)
        {
            return position == 0 ? MappingHeaderViewType : MappingViewType;
        }

        private async Task SaveAsync()
        {
            await _viewModel.SaveAsync(CancellationToken);
        }

        /// <summary>
        /// Opens the configuration fragment for the selected message kind and passes it the shared
        /// editor view model and the row; MessageKind.None does nothing, and any other kind throws.
        /// </summary>
        private void Edit(RowVM rowVm)
        {
            switch (rowVm.SelectedMessage.MessageType)
            {
                case MessageKind.AndroidNotificationIn:
                    FragmentController.LaunchFragment(ConfigureAndroidNotificationInFragment.NewInstance(_viewModel, rowVm), ConfigureSMSOutFragment.TAG);
                    return;
                case MessageKind.EmailOut:
                    FragmentController.LaunchFragment(ConfigureEmailOutFragment.NewInstance(_viewModel, rowVm), ConfigureEmailOutFragment.TAG);
                    return;
                case MessageKind.SmsOut:
                    FragmentController.LaunchFragment(ConfigureSMSOutFragment.NewInstance(_viewModel, rowVm), ConfigureSMSOutFragment.TAG);
                    return;
                case MessageKind.None:
                    return;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// A new listener is created each time BindAppViewHolder runs, so each listener owns its
        /// own guard and its own row.
        /// </summary>
        private class OnMappingEnabledChangedListener : Java.Lang.Object, CompoundButton.IOnCheckedChangeListener
        {
            private readonly ReentrancyGuard _clickGuard = new ReentrancyGuard();
            private readonly AppDetailIOMappingFragment _hostFragment;
            private readonly RowVM _rowVm;

            public OnMappingEnabledChangedListener(AppDetailIOMappingFragment hostFragment, RowVM viewModel)
            {
                _hostFragment = hostFragment;
                _rowVm = viewModel;
            }

            public void OnCheckedChanged(CompoundButton buttonView, bool isChecked)
            {
                // Runs under Util.WithoutReentrancyAsync with this listener's guard. The row's
                // Enabled flag is set before SaveAsync, which saves the whole editor view model
                // with the fragment's cancellation token.
                Util.WithoutReentrancyAsync(_clickGuard, async () =>
                {
                    _rowVm.SelectedMessage.Enabled = buttonView.Checked;
                    await _hostFragment.SaveAsync();
                }).FireAndForget();
            }
        }

        private class OnMappingEditClickedListener : Java.Lang.Object, View.IOnClickListener
        {
            private readonly ReentrancyGuard _clickGuard = new ReentrancyGuard();
            private readonly AppDetailIOMappingFragment _hostFragment;
            private readonly RowVM _rowVm;

            public OnMappingEditClickedListener(AppDetailIOMappingFragment hostFragment, RowVM viewModel)
            {
                _hostFragment = hostFragment;
                _rowVm = viewModel;
            }

            public void OnClick(View v)
            {
                _hostFragment.Edit(_rowVm);
            }
        }
    }
}
