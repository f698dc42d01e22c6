/*
 * Shows the user's circles as a home tab list. The view model is created in OnCreate; if it is
 * already initialized, OnCreateView builds the list at once. Otherwise OnResume starts background
 * initialization and builds the list afterwards, provided the view still exists. The holder
 * helpers give position 0 a header layout and other positions an item layout, and each item card
 * is bound to its circle view model. Becoming the visible tab passes one key to NumService.
 */
using Android.OS;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Adapters;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Views;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using GalaSoft.MvvmLight.Views;
using Java.Lang;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Object = Java.Lang.Object;

namespace Talratix.Droid.Fragments.Home
{
    internal partial class HomeCirclesFragment : BaseFragment, ITabFragment
    {
        private const int CircleViewType = 1;
        private const int CircleHeaderViewType = 2;

        private HomeCirclesViewModel _viewModel;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _viewModel = new HomeCirclesViewModel();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = WrapView(inflater, container, Resource.Layout.fragment_home_circles_insets);

            // Only Initialized is checked here, with no separate wait for loaded data as on the
            // apps and devices tabs.
            if (_viewModel.Initialized)
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        #region UI initialization

        private async Task BeginLoadingAsync()
        {
            // The list is built only if loading succeeded and the view was not destroyed while
            // waiting.
            if (await InitializeFragmentViewModelAsync(_viewModel) && View != null)
            {
                CreateView(View);
            }
        }

        #endregion

       #region My Circle List
      
       /// <summary>
       /// The item is cast with as, so a view model of another type reaches the card as null.
       /// </summary>
       private void BindCircleViewHolder(CachingViewHolder holder, BaseObservable vm, int position)
        {
            holder.FindCachedViewById<MyCircleCardView>(Resource.Id.card_view)
                .Initialize(HostCoordinatorLayout, vm as MyCircleListItemViewModel, this);
        }

        protected CachingViewHolder CreateCircleHolder(ViewGroup parent, int viewType)
        {
            LayoutInflater inflater = LayoutInflater.FromContext(Context);

            View v;

            switch (viewType)
            {
                case CircleViewType:
                    v = inflater.Inflate(Resource.Layout.my_circle_item_row, parent, false);
                    break;
                case CircleHeaderViewType:
                    v = inflater.Inflate(Resource.Layout.my_circle_header_item_row, parent, false);
                    break;
                default:
                    // Only the circle and header view types are accepted; any other id throws.
                    throw new ArgumentOutOfRangeException();
            }

            return new CachingViewHolder(v);
        }
        protected int GetCircleViewType(int position, BaseObservable device)
        {
            // Position 0 is always the header row; all others are circle rows.
            return position == 0 ? CircleHeaderViewType : CircleViewType;
        }
        private void AddCircleClicked(object sender, EventArgs e)
        {
            MyCircleAddFragment fragment = new MyCircleAddFragment();
            FragmentController.LaunchFragment(fragment, nameof(MyCircleAddFragment));
        }
        #endregion

        #region ITabFragment

        public void NotifyIsVisible()
        {
            // Only the key is passed; no view model goes with it.
            NumService.Handle(NewUserMessage.Key.Sharing5, null);
        }

        #endregion
    }
}
