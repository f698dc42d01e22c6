/*
 * Base for home-section sub-lists whose rows each show an icon, a name and a checkbox for a
 * BaseSelectViewModel item. The layout is inflated at once, but the RecyclerView is only wired up
 * once ViewModel is initialized. That happens straight away in OnCreateView if it is already
 * initialized, otherwise after OnResume starts background loading. Subclasses supply the adapter
 * and can bind rows through BindViewHolder.
 */
using System.Threading.Tasks;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Talratix.ViewModel;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Fragments.Home
{
    abstract class BaseMyCircleShareSubFragment<TViewModel> : BaseMyCircleShareSubFragment where TViewModel : BaseSelectViewModel
    {
        /// <summary>
        /// Key under which each holder keeps its checkbox binding, so a recycled holder can find
        /// and drop the binding from its previous item.
        /// </summary>
        private const string SelectionBindingKey = "SelectionBinding";

        protected abstract ObservableRecyclerAdapter<TViewModel, CachingViewHolder> GetAdapter();

        public override View OnCreateView(
            LayoutInflater inflater,
            ViewGroup container,
            Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.fragment_my_circle_sub);

            if (IsViewModelInitialized(ViewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            if (!IsViewModelInitialized(ViewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        protected void BindViewHolder(CachingViewHolder holder, BaseSelectViewModel item, int pos)
        {
            // Holders are reused, so the old binding is removed first; otherwise this checkbox
            // would keep writing into the item it showed before.
            holder.DeleteBinding(SelectionBindingKey);

            var imgIcon = holder.FindCachedViewById<ImageView>(Resource.Id.img_icon);
            BindingHelpers.ApplyIconUrl(Context, imgIcon, item.Icon);

            var txtName = holder.FindCachedViewById<TextView>(Resource.Id.txt_device_name);
            txtName.Text = item.Name;

            var checkbox = holder.FindCachedViewById<CheckBox>(Resource.Id.checkbox);
            // The box is set from the item before binding because the binding takes the checkbox
            // as source and item.IsSelected as target, so only ticks on the box are carried over.
            checkbox.Checked = item.IsSelected;
            var checkboxBinding = new Binding<bool, bool>(checkbox, () => checkbox.Checked, item, () => item.IsSelected,
                GalaSoft.MvvmLight.Helpers.BindingMode.Default);

            holder.SaveBinding(SelectionBindingKey, checkboxBinding);
        }

        private async Task BeginLoadingAsync()
        {
            await InitializeFragmentViewModelAsync(ViewModel);

            // View is checked for null here, as in the settings fragments.
            if (View != null)
            {
                CreateView(View);
            }
        }

        /// <summary>
        /// GetAdapter is only called here, once the view model is loaded.
        /// </summary>
        private void CreateView(View view)
        {
            var recyclerview = view.FindViewById<RecyclerView>(Resource.Id.recyclerview);
            recyclerview.SetLayoutManager(new LinearLayoutManager(Context));
            recyclerview.SetAdapter(GetAdapter());
            recyclerview.SetDivider(Resource.Drawable.two_section_list_divider);
        }
    }
}
