/*
 * Alert dialog that lets the user choose a sort order and a category filter for a showroom list,
 * using the data source supplied by its host. OnCreate registers the Apply and Cancel buttons and
 * the content view before calling base.OnCreate, then fills radio groups from the data source and
 * pre-checks the current choices. Apply maps the checked sort label back to its id, reports the
 * chosen category to the host when filtering is supported, and awaits the data source update with
 * the host's cancellation token. For maker-wanted lists, an extra button opens the request form or
 * the login prompt.
 */
using System;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Activities;
using Talratix.Droid.Fragments.Common;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Showroom.Dialogs
{
    class ListConfigDialog : AlertDialog
    {
        /// <summary>
        /// Supplies the context, data source, fragment controller and cancellation token the dialog
        /// uses.
        /// </summary>
        readonly IListConfigDialogHost _dialogHost;

        RadioGroup _sortList;
        RadioGroup _filterList;

        /// <summary>
        /// Builds and shows the dialog in one call; its content is created later, when Android
        /// calls OnCreate during Show.
        /// </summary>
        public static void Show(IListConfigDialogHost dialogHost) =>
            new ListConfigDialog(dialogHost).Show();

        public ListConfigDialog(IListConfigDialogHost dialogHost) : base(dialogHost.Context)
        {
            _dialogHost = dialogHost;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Buttons and the content view must be registered before base.OnCreate, which installs
            // them; the FindViewById calls after it work only once it has run.
            var dataSource = _dialogHost.DataSource;
            SetTitle(dataSource.Title);
            SetCancelable(true);           

            // Action button - this is the bottom right (positive) button that applies the selected sort order and filter.
            SetButton((int)DialogButtonType.Positive, I18N.String(I18N.ShwFilterDialogApply), async (sender, args) =>
            {
                // The sort id is found by matching the checked button's label against the order
                // names, so two orders with the same name resolve to the first. With nothing
                // checked, the lookup finds no button and the label is null.
                var selectedSortOrderDisplayName = (_sortList.FindViewById<RadioButton>(_sortList.CheckedRadioButtonId))?.Text;
                var selectedSortOrder = dataSource.SupportedSortOrders.FirstOrDefault(item => item.Name == selectedSortOrderDisplayName)?.Id;
                // Without filter support the current category is sent unchanged, so Apply changes
                // only the sort.
                var selectedCategory = dataSource.SelectedCategory;

                if (dataSource.FilterSupported)
                {
                    selectedCategory = (_filterList.FindViewById<RadioButton>(_filterList.CheckedRadioButtonId))?.Text;
                    // The host is told the chosen category before the data source is updated.
                    _dialogHost.OnListFilteredResult(selectedCategory);
                }

                await dataSource.SetFilterAndSortOrderAsync(selectedCategory, selectedSortOrder, _dialogHost.CancellationToken);
            });

            // Cancel - this button dismisses the dialog with no action.
            SetButton((int)DialogButtonType.Negative, I18N.String(I18N.ShwFilterDialogCancel), (sender, args) => { });

            // Inflated with no parent because the dialog places the view itself through SetView.
            View rootView = LayoutInflater.Inflate(Resource.Layout.ShowroomListConfigDialog, null);
            SetView(rootView);

            base.OnCreate(savedInstanceState);

            _sortList = FindViewById<RadioGroup>(Resource.Id.list_config_dialog_sort_list);
            _filterList = FindViewById<RadioGroup>(Resource.Id.list_config_dialog_filter_config);
            TextView sortHeader = FindViewById<TextView>(Resource.Id.list_config_dialog_sort_header);
            TextView filterHeader = FindViewById<TextView>(Resource.Id.list_config_dialog_filter_header);
            Button makerWantedButton = FindViewById<Button>(Resource.Id.list_config_dialog_create_maker_wanted_button);

            if (dataSource.SortSupported)
            {
                _sortList.Show();
                sortHeader.Show();

                foreach (var sortOrder in dataSource.SupportedSortOrders)
                {
                    // No id is set here; RadioGroup.AddView gives the button a generated one,
                    // which is why Check comes after AddView.
                    RadioButton sortRadioButton = new RadioButton(Context)
                    {
                        Text = sortOrder.Name,
                    };
                    sortRadioButton.SetTextAppearance(Resource.Style.LightAlertDialogLabelTextStyle);

                    _sortList?.AddView(sortRadioButton);

                    // Example: orders A (id 1) and B (id 2) with CurrentSortOrder 2 check B; if no
                    // id matches, nothing is checked.
                    if (sortOrder.Id.Equals(dataSource.CurrentSortOrder))
                    {
                        _sortList?.Check(sortRadioButton.Id);
                    }
                }
            }
            else
            {
                _sortList.Hide();
                sortHeader.Hide();
            }

            if (dataSource.FilterSupported)
            {
                filterHeader.Show();
                _filterList.Show();

                // The categories are copied into a new list before the none option is inserted at
                // index 0, so the data source's own list stays unchanged. Example: Categories
                // [Chairs, Lamps] with SelectedCategory null gives [none, Chairs, Lamps], with
                // none checked.
                var filterOptions = dataSource.Categories.Select(item => (string)item.Clone()).ToList();
                filterOptions.Insert(0, ShowroomListViewModel.FILTER_CATEGORY_NONE);

                foreach (var category in filterOptions)
                {
                    RadioButton filterRadioButton = new RadioButton(Context)
                    {
                        Text = category,
                    };
                    filterRadioButton.SetTextAppearance(Resource.Style.LightAlertDialogLabelTextStyle);

                    _filterList?.AddView(filterRadioButton);

                    if (category.Equals(dataSource.SelectedCategory) ||
                        (category == ShowroomListViewModel.FILTER_CATEGORY_NONE && dataSource.SelectedCategory == null))
                    {
                        _filterList?.Check(filterRadioButton.Id);
                    }
                }
            }
            else
            {
                filterHeader.Hide();
                _filterList.Hide();
            }

            // Only lists of this item type get the create-request button; for other lists it is
            // hidden.
            if (dataSource.ItemType == "showroomMakerWanted")
            {
                makerWantedButton.Show();
                makerWantedButton.Click += (sender, args) =>
                {
                    if (AppContext.UserLoggedIn)
                    {
                        // Logged-in users go to the request form and others get the login prompt;
                        // the dialog closes in both cases.
                        _dialogHost.FragmentController.LaunchFragment(MakerWantedRequestCreateFragment.NewInstance("ShowroomFragment"), "MakerWantedRequestCreateFragment");
                    }
                    else
                    {
                        ActionDisabledUntilLoginDialog.Show(Context);
                    }

                    Dismiss();
                };
            }
            else
            {
                makerWantedButton.Hide();
            }

            // -1 and -2 are Android's positive and negative dialog button ids, and the buttons
            // exist only after base.OnCreate has run.
            GetButton(-1).SetTextAppearance(Resource.Style.LightAlertDialogLabelTextStyle);
            GetButton(-2)?.SetTextAppearance(Resource.Style.LightAlertDialogSecondaryLabelTextStyle);
        }
    }
}
