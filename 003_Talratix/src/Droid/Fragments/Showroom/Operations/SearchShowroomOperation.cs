/*
 * Showroom search action. When a query is submitted, it launches a SearchFragment for that text
 * through the fragment controller, tagged with the class name. Only the title, the hint and the
 * submit handling are set here; the rest comes from BaseSearchOperation.
 */
using Android.Support.V7.Widget;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Interfaces;

namespace Talratix.Droid.Fragments.Showroom.Operations
{
  internal class SearchShowroomOperation : BaseSearchOperation
  {
    public override int TitleResource => Resource.String.shw_search;
    public override int SearchHintResource => Resource.String.shw_search_hint_text;

    public SearchShowroomOperation(IFragmentController fragmentController) : base(fragmentController)
    {
    }

    public override void Search(SearchView.QueryTextSubmitEventArgs args)
    {
      var fragment = SearchFragment.NewInstance(args.Query);
      FragmentController.LaunchFragment((SearchFragment)fragment, nameof(SearchFragment));
    }
  }
}
