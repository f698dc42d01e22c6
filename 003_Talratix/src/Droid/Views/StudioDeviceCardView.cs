/*
 * Card that shows one studio device from a StudioDeviceItemViewModel: cover image, icon, title,
 * author, description and change/published labels. The constructor inflates the layout, caches the
 * child views and takes the hosting Context as an IFragmentController. Initialize must run before
 * the card is used. It stores the coordinator layout and view model, wires click handlers and adds
 * one-way text bindings to the inherited Bindings list. MoreClicked builds a menu whose entries
 * call back into ExecuteOperation, which sends the rename and remove ids to their handlers.
 */
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.Bumptech.Glide.Load;
using GalaSoft.MvvmLight.Helpers;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.Dialog;
using Talratix.Droid.Fragments.Home.Operations;
using Talratix.Droid.Interfaces;
using Talratix.Droid.Utils;
using Talratix.ViewModel;

namespace Talratix.Droid.Views
{
    internal class StudioDeviceCardView : BaseStudioCardView, IOperationExecutor
    {
        /// <summary>
        /// Not readonly because it is assigned in Initialize; DeviceRemoved shows its snackbars on
        /// this layout.
        /// </summary>
        private CoordinatorLayout _coordinatorLayout;
        private readonly Android.Support.V7.Widget.CardView _baseCard;
        private readonly RelativeLayout _actionSection;
        private readonly ImageView _coverImage;
        private readonly ImageView _iconView;
        private readonly TextView _titleTextView;
        private readonly TextView _authorTextView;
        private readonly TextView _descriptionTextView;
        private readonly TextView _publishedTextView;
        private readonly TextView _changesTextView;
        private readonly ImageButton _moreButton;
        private StudioDeviceItemViewModel _viewModel;
        private readonly IFragmentController _fragmentController;

        public StudioDeviceCardView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            LayoutInflater.From(Context).Inflate(Resource.Layout.StudioDeviceCard, this, true);

            _baseCard = FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.baseCard);
            _actionSection = FindViewById<RelativeLayout>(Resource.Id.actionSection);
            _coverImage = FindViewById<ImageView>(Resource.Id.coverImage);
            _iconView = FindViewById<ImageView>(Resource.Id.icon);
            _titleTextView = FindViewById<TextView>(Resource.Id.title);
            _authorTextView = FindViewById<TextView>(Resource.Id.author);
            _descriptionTextView = FindViewById<TextView>(Resource.Id.description);
            _publishedTextView = FindViewById<TextView>(Resource.Id.published);
            _changesTextView = FindViewById<TextView>(Resource.Id.changes);
            _moreButton = FindViewById<ImageButton>(Resource.Id.studioDeviceBtnMore);
            // Null when the hosting Context does not implement IFragmentController.
            _fragmentController = Context as IFragmentController;
        }

        public void Initialize(
            CoordinatorLayout coordinatorLayout,
            StudioDeviceItemViewModel vm,
            BaseFragment hostFragment)
        {
            // Base-class setup with the host fragment runs before this card stores its own state.
            Initialize(hostFragment);

            _coordinatorLayout = coordinatorLayout;
            _viewModel = vm;

            // Removing the handler before adding it leaves exactly one subscription, even when
            // Initialize runs again on a reused card.
            _baseCard.Click -= DeviceClicked;
            _baseCard.Click += DeviceClicked;

            _actionSection.Click -= ActionClicked;
            _actionSection.Click += ActionClicked;

            BindingHelpers.ApplyIconUrl(_coverImage, Context, _viewModel.CoverImageUri);
            BindingHelpers.ApplyIconUrl(_iconView, Context, _viewModel.IconUri);

            // Each binding copies a view-model string property into a TextView's Text and is kept
            // in the inherited Bindings list.
            Bindings.Add(new Binding<string, string>(_viewModel, () => _viewModel.Title,
                _titleTextView, () => _titleTextView.Text));

            Bindings.Add(new Binding<string, string>(_viewModel, () => _viewModel.AuthorDisplayName,
                _authorTextView, () => _authorTextView.Text));

            Bindings.Add(new Binding<string, string>(_viewModel, () => _viewModel.ShortDescription,
                _descriptionTextView, () => _descriptionTextView.Text));

            // The changes and published labels are set once from the current flags and are not
            // bound, so they do not follow later view-model changes.
            _changesTextView.Text = I18N.String(_viewModel.HasChanges ? I18N.CommonHasChangesIconLabel : I18N.CommonNoChangesIconLabel);
            _publishedTextView.Text = I18N.String(_viewModel.IsPublished ? I18N.CommonIsPublishedIconLabel : I18N.CommonNotPublishedIconLabel);
            _moreButton.Hide();
        }

        private void ActionClicked(object sender, EventArgs args)
        {
        }

        private void DeviceClicked(object sender, EventArgs args)
        {
        }

        private void MoreClicked(object sender, EventArgs args)
        {
            // Passing this card as executor routes the Remove and Rename menu choices back to
            // ExecuteOperation, using the resource ids listed here.
            var operation = new HomeCardMoreOperation(_viewModel, new List<BaseOperation>
            {
                new ConfigurableHostExecutedOperation(this, Resource.Id.HomeCardMoreMenuRemove, Resource.Drawable.ic_trash),
                new ConfigurableHostExecutedOperation(this, Resource.Id.HomeCardMoreMenuRename, Resource.Drawable.ic_edit),
            });

            // Runs with the inherited CancellationToken.
            operation.Execute(Context, CancellationToken);
        }

        public bool ExecuteOperation(BaseHostExecutedOperation operation)
        {
            // Returns true for the two menu ids this card handles and false for any other id.
            switch (operation.Id)
            {
                case Resource.Id.HomeCardMoreMenuRemove:
                    RemoveClicked();
                    return true;
                case Resource.Id.HomeCardMoreMenuRename:
                    RenameClicked();
                    return true;
            }

            return false;
        }

        private void RemoveClicked()
        {
        }

        private void RenameClicked()
        {
            // The dialog is prefilled with the device title and author username. It is shown
            // through the activity's support fragment manager, which is null when Context is not
            // an AppCompatActivity.
            var renameDialog = NameEditDialogFragment.NewInstance(NameEditDialogFragment.ItemType.Device, _viewModel.Title, _viewModel.AuthorUsername);
            renameDialog.Show((Context as AppCompatActivity)?.SupportFragmentManager, "Rename");
        }

        private void DeviceRemoved(bool result, string errorSummary)
        {
            // On failure, the given error summary is shown as a long snackbar. On success, a short
            // snackbar shows the localized removal message.
            if (!result)
            {
                BaseFragment.BuildSnackbar(_coordinatorLayout, errorSummary, Snackbar.LengthLong).Show();
                return;
            }

            BaseFragment.BuildSnackbar(_coordinatorLayout, I18N.String(I18N.DdDeviceRemoveSuccess), Snackbar.LengthShort).Show();
        }
    }
}
