namespace Talratix.Droid.Views
{
  using System.Collections.Generic;
  using System.Threading;
  using Android.Content;
  using Android.Util;
  using Android.Widget;
  using Common;
  using Fragments.Common.Abstract;
  using GalaSoft.MvvmLight.Helpers;

  /// <summary>
  /// Base for home cards: keeps their bindings and the host's cancellation token.
  /// </summary>
  internal class BaseHomeCardView : FrameLayout, IBoundView
  {
    protected CancellationToken CancellationToken { get; set; }

    protected List<Binding> Bindings { get; } = new List<Binding>();

    public BaseHomeCardView(Context context, IAttributeSet attrs) : base(context, attrs)
    {
    }

    /// <summary>
    /// Subclasses call this when binding data. It clears bindings from earlier data and then
    /// registers the card with the new host.
    /// </summary>
    protected void Initialize(BaseFragment hostFragment)
    {
      Bindings.DetatchAndClear();

      hostFragment.AddBoundView(this);
      CancellationToken = hostFragment.CancellationToken;
    }

    public void DisposeAndClearBindings()
    {
      Bindings.DetatchAndClear();
    }

    public int GetUniqueId()
    {
      return GetHashCode();
    }
  }
}
