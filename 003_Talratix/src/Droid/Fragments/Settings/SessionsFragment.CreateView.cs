using Android.Support.V7.Widget;
using Android.Views;

using GalaSoft.MvvmLight.Helpers;

using Talratix.Model;

namespace Talratix.Droid.Fragments.Settings
{
    internal partial class SessionsFragment
    {
        /// <summary>
        /// Lists the sessions loaded by the view model, one row each.
        /// </summary>
        private void CreateView(View view)
        {
            var sessionList = view.FindViewById<RecyclerView>(Resource.Id.session_list);
            sessionList.SetLayoutManager(new LinearLayoutManager(Context));

            // If Sessions raises collection-change events, the rows update as sessions arrive.
            _adapter = new ObservableRecyclerAdapter<Session, CachingViewHolder>(_viewModel.Sessions, BindViewHolder)
                .SetViewHolderFactory(CreateSessionHolder);
            sessionList.SetAdapter(_adapter);
        }

        /// <summary>
        /// viewType is ignored, so every session uses the same row layout.
        /// </summary>
        private CachingViewHolder CreateSessionHolder(ViewGroup parent, int viewType)
        {
            return new CachingViewHolder(LayoutInflater.FromContext(Context).Inflate(Resource.Layout.session_item, parent, false));
        }
    }
}
