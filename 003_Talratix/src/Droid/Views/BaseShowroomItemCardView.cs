/*
 * Android card that shows one showroom item from a ShowroomItemViewModel and is the shared base
 * for concrete card variants, which supply the stats list. Construction inflates the layout and
 * looks up the child views once. SetData is then called for each item: it resets images and texts
 * left from the previous item, rebinds the bookmark state and takes the host fragment's
 * cancellation token. The card registers itself with that fragment as an IBoundView, through which
 * its bindings can later be released.
 */
namespace Talratix.Droid.Views
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Linq.Expressions;
  using System.Threading;
  using Android.App;
  using Android.Content;
  using Android.Runtime;
  using Android.Text;
  using Android.Util;
  using Android.Views;
  using Android.Widget;
  using Common;
  using Fragments.Common.Abstract;
  using Fragments.Common.Operations.Abstract;
  using Fragments.DeviceDetail;
  using Fragments.Showroom;
  using Fragments.Showroom.Dialogs;
  using GalaSoft.MvvmLight.Helpers;
  using Interfaces;
  using Model;
  using ViewModel;

  internal abstract partial class BaseShowroomItemCardView : FrameLayout, IBoundView
  {
    private ShowroomItemViewModel _viewModel;
    private ImageView _coverImage;
    private TextView _titleTextView;
    private Android.Support.V7.Widget.RecyclerView _statsRecyclerView;
    protected ImageButton PlayVideoButton;
    protected TextView AuthorTextView;
    protected ImageView NumRequestsImageView;
    protected TextView AppDescriptionTextView;
    protected TextView DeviceDescriptionTextView;
    protected TextView StatusText;
    protected ImageButton RequestButton;
    protected ImageButton BookmarksButton;
    protected Android.Support.V7.Widget.CardView BaseCard;
    protected RelativeLayout ActionSection;
    protected LinearLayout AppSection;
    protected LinearLayout DeviceSection;
    protected LinearLayout MiniImageLayout;
    protected LinearLayout Item1Layout;
    protected LinearLayout Item2Layout;
    protected LinearLayout Item3Layout;
    protected LinearLayout Item4Layout;
    protected ImageView DeviceLogo;
    protected ImageView Item1;
    protected ImageView Item2;
    protected ImageView Item3;
    protected ImageView Item4;
    protected TextView Item1Text;
    protected TextView Item2Text;
    protected TextView Item3Text;
    protected TextView Item4Text;
    protected View Divider;
    protected Android.Support.V7.Widget.RecyclerView ItemsRecyclerView;
    protected Android.Support.V7.Widget.RecyclerView OperationsRecyclerView;
    protected TextView AdditionalCountTextView;
    protected LinearLayout ExpandButtonView;
    protected ImageButton ExpandButton;
    protected IFragmentController FragmentController;

    /// <summary>
    /// Glide transformation list holding a single CircleCrop, which crops a loaded bitmap to a
    /// circle.
    /// </summary>
    protected readonly Com.Bumptech.Glide.Load.ITransformation[] GlideTransformations = { new Com.Bumptech.Glide.Load.Resource.Bitmap.CircleCrop() };
    /// <summary>
    /// Bindings for the current item. They are cleared at the start of SetData and by
    /// DisposeAndClearBindings, and subclasses add theirs here so they are released together with
    /// the rest.
    /// </summary>
    protected readonly List<Binding> Bindings = new List<Binding>();
    /// <summary>
    /// Token of the host fragment, replaced on every SetData call and passed to async work such as
    /// the bookmark toggle.
    /// </summary>
    protected CancellationToken CancellationToken;
    /// <summary>
    /// Supplies the stat entries (icon, tooltip, count) that a concrete card shows for its kind of
    /// item.
    /// </summary>
    protected abstract IList<ItemStat> BuildStatsList();

    protected BaseShowroomItemCardView(Context context, IAttributeSet attrs) : base(context, attrs)
    {
      Initialize();
    }

    protected BaseShowroomItemCardView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
    {
      Initialize();
    }

    private void Initialize()
    {
      // Inflating with attachToRoot true puts the layout's views inside this FrameLayout, and
      // every FindViewById lookup below depends on this running first.
      LayoutInflater.FromContext(Context).Inflate(Resource.Layout.view_my_item, this, true);
      BaseCard = FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.base_card);
      ActionSection = FindViewById<RelativeLayout>(Resource.Id.action_section);
      AppSection = FindViewById<LinearLayout>(Resource.Id.app_section);
      DeviceSection = FindViewById<LinearLayout>(Resource.Id.device_section);

      _coverImage = FindViewById<ImageView>(Resource.Id.cover_image);
      PlayVideoButton = FindViewById<ImageButton>(Resource.Id.play_video_btn);
      _titleTextView = FindViewById<TextView>(Resource.Id.title);
      AuthorTextView = FindViewById<TextView>(Resource.Id.author_text);
      NumRequestsImageView = FindViewById<ImageView>(Resource.Id.requests_count_image);
      _statsRecyclerView = FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.requests_count_text);
      // Horizontal with reverseLayout true, so stat entries are laid out from the end of the row
      // instead of the start.
      _statsRecyclerView.SetLayoutManager(new Android.Support.V7.Widget.LinearLayoutManager(Context, Android.Support.V7.Widget.LinearLayoutManager.Horizontal, true));
      AdditionalCountTextView = FindViewById<TextView>(Resource.Id.additional_count_text);
      ExpandButtonView = FindViewById<LinearLayout>(Resource.Id.expand_button_view);
      ExpandButton = FindViewById<ImageButton>(Resource.Id.expand_btn);

      StatusText = FindViewById<TextView>(Resource.Id.status_text);
      AppDescriptionTextView = FindViewById<TextView>(Resource.Id.app_description);
      DeviceDescriptionTextView = FindViewById<TextView>(Resource.Id.device_description);

      MiniImageLayout = FindViewById<LinearLayout>(Resource.Id.min_image_layout);
      Item1Layout = FindViewById<LinearLayout>(Resource.Id.image1_layout);
      Item2Layout = FindViewById<LinearLayout>(Resource.Id.image2_layout);
      Item3Layout = FindViewById<LinearLayout>(Resource.Id.image3_layout);
      Item4Layout = FindViewById<LinearLayout>(Resource.Id.image4_layout);
      DeviceLogo = FindViewById<ImageView>(Resource.Id.device_logo);
      Item1 = FindViewById<ImageView>(Resource.Id.item1_image);
      Item2 = FindViewById<ImageView>(Resource.Id.item2_image);
      Item3 = FindViewById<ImageView>(Resource.Id.item3_image);
      Item4 = FindViewById<ImageView>(Resource.Id.item4_image);
      Item1Text = FindViewById<TextView>(Resource.Id.item1_text);
      Item2Text = FindViewById<TextView>(Resource.Id.item2_text);
      Item3Text = FindViewById<TextView>(Resource.Id.item3_text);
      Item4Text = FindViewById<TextView>(Resource.Id.item4_text);
      Divider = FindViewById<View>(Resource.Id.divider);
      ItemsRecyclerView = FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.myitem_recyclerview);
      OperationsRecyclerView = FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.myitem_tagsrecyclerview);
      OperationsRecyclerView.SetLayoutManager(new Android.Support.V7.Widget.LinearLayoutManager(Context, Android.Support.V7.Widget.LinearLayoutManager.Horizontal, true));
      BookmarksButton = FindViewById<ImageButton>(Resource.Id.bookmark_btn);
      RequestButton = FindViewById<ImageButton>(Resource.Id.request_btn);

      // Null when the hosting context does not implement IFragmentController, so code that uses
      // this field has to check it.
      FragmentController = Context as IFragmentController;
    }

    /// <summary>
    /// Rebinds the card to a new item and may run many times on one card, so all per-item state is
    /// reset before the new values are applied. An override must call this base first, because the
    /// base clears Bindings and would drop anything the override added before it.
    /// </summary>
    public virtual void SetData(ShowroomItemViewModel item, BaseFragment hostFragment)
    {
      _viewModel = item;
      CancellationToken = hostFragment.CancellationToken;
      hostFragment.AddBoundView(this);
      // Bindings from the previous call go to DetatchAndClear before any new ones are added, so
      // the old view model no longer drives this card's views.
      Bindings.DetatchAndClear();
      // Resource id 0 clears each image, so pictures from the previous item do not stay visible
      // while the new ones load.
      _coverImage.SetImageResource(default(int));
      Item1.SetImageResource(default(int));
      Item2.SetImageResource(default(int));
      Item3.SetImageResource(default(int));
      Item4.SetImageResource(default(int));
      Item1Text.Text = null;
      Item2Text.Text = null;
      Item3Text.Text = null;
      Item4Text.Text = null;
      // Item labels start hidden and empty, and a subclass shows the ones its item uses.
      Item1Text.Hide();
      Item2Text.Hide();
      Item3Text.Hide();
      Item4Text.Hide();

      BindingHelpers.ApplyIconUrl(_coverImage, Context, item.CoverImageUri);
      _titleTextView.Text = item.Title;
      AuthorTextView.Text = item.AuthorDisplayName;
      // The request-count icon starts hidden for every item, and ResetStats follows so the stats
      // row is reset on each call as well.
      NumRequestsImageView.Hide();
      ResetStats();

      #region ItemsList

      // A new six-column GridLayoutManager is installed on every call, so the items list lays out
      // six cells per row.
      ItemsRecyclerView.SetLayoutManager(new Android.Support.V7.Widget.GridLayoutManager(Context, 6));

      #endregion

      #region Bookmark Button

      // The button's Selected state follows the view model's IsBookmarked. The click handler
      // changes only the view model and never sets Selected directly.
      Bindings.Add(new Binding<bool, bool>(item, () => item.IsBookmarked, BookmarksButton, () => BookmarksButton.Selected));
      // Removing the handler before adding it keeps exactly one handler when SetData runs several
      // times on the same card. Without this, each call would add one more toggle per tap.
      BookmarksButton.Click -= BookmarksButtonOnClick;
      BookmarksButton.Click += BookmarksButtonOnClick;

      #endregion

      // Setting any click listener also makes the section clickable, so taps on it are handled by
      // this listener and do not pass to the views behind it.
      ActionSection.SetOnClickListener(new OnActionSectionClickedListener());
    }

    /// <summary>
    /// Fills one stats cell with the icon and tooltip from the ItemStat and a Count-to-text
    /// binding. The binding is saved on the holder under the single StatCountBindingKey.
    /// </summary>
    private static void ItemStatsBindViewHolder(CachingViewHolder holder, ItemStat stat, int position)
    {
      var icon = holder.ItemView.FindViewById<ImageView>(Resource.Id.count_icon);
      icon.SetImageResource(stat.DrawableResource);
      icon.SetTooltipText(stat.Tooltip);

      var countText = holder.ItemView.FindViewById<TextView>(Resource.Id.count_text);
      var b = new Binding<long, string>(
          stat, () => stat.Count,
          countText, () => countText.Text)
        .ConvertSourceToTarget(count => count.ToString());

      holder.SaveBinding(StatCountBindingKey, b);
      // The text is also set directly from Count, so the cell is filled at once. For example, a
      // Count of 1250 shows "1250".
      countText.Text = stat.Count.ToString();
      countText.SetTooltipText(stat.Tooltip);
    }

    /// <summary>
    /// Declared async void because it is an event handler. A logged-in user gets new-user message
    /// keys passed to NumService and the bookmark toggled, while anyone else only sees the
    /// login-required dialog.
    /// </summary>
    private async void BookmarksButtonOnClick(object sender, EventArgs eventArgs)
    {
      if (Talratix.AppContext.UserLoggedIn)
      {
        // Only App, Device and MakerWanted have a type-specific key. Any other ItemType goes
        // straight on to Bookmarks1, which is handled on every logged-in click.
        switch (_viewModel.ItemType)
        {
          case ShowroomItemType.App:
            NumService.Handle(NewUserMessage.Key.DApps1);
            break;
          case ShowroomItemType.Device:
            NumService.Handle(NewUserMessage.Key.SoftDevices1);
            break;
          case ShowroomItemType.MakerWanted:
            NumService.Handle(NewUserMessage.Key.MakerWanted1);
            break;
        }

        NumService.Handle(NewUserMessage.Key.Bookmarks1);

        // Uses the token taken in SetData, so the toggle is tied to the host fragment's
        // cancellation.
        await _viewModel.ToggleBookmarkAsync(CancellationToken);
      }
      else
      {
        ActionDisabledUntilLoginDialog.Show(Context);
      }
    }

    /// <summary>
    /// IBoundView member that runs the same DetatchAndClear step SetData takes before it rebinds.
    /// </summary>
    public void DisposeAndClearBindings()
    {
      Bindings.DetatchAndClear();
    }

    public int GetUniqueId()
    {
      // The id is this object's hash code.
      return GetHashCode();
    }

    /// <summary>
    /// Key under which ItemStatsBindViewHolder saves each holder's count binding.
    /// </summary>
    private const string StatCountBindingKey = "StatCount";


    #region Helper Classes

    /// <summary>
    /// Immutable stat entry: a drawable resource id for the icon, tooltip text shared by the icon
    /// and the count, and the count to show.
    /// </summary>
    protected class ItemStat
    {
      public int DrawableResource { get; }
      public long Count { get; }
      public string Tooltip { get; }

      public ItemStat(int drawableResource, string tooltip, long count)
      {
        this.DrawableResource = drawableResource;
        this.Tooltip = tooltip;
        this.Count = count;
      }
    }

    /// <summary>
    /// Runs an IOperation with the context and cancellation token captured at construction. OnClick
    /// is virtual so that subclasses can add behaviour around the call.
    /// </summary>
    protected class OperationExecuteOnClickListener : Java.Lang.Object, View.IOnClickListener
    {
      private readonly Context _context;
      private readonly IOperation _operation;
      private readonly CancellationToken _cancellationToken;

      public OperationExecuteOnClickListener(Context parentContext, IOperation operation, CancellationToken cancellationToken)
      {
        _context = parentContext;
        _operation = operation;
        _cancellationToken = cancellationToken;
      }

      public virtual void OnClick(View v)
      {
        _operation.Execute(_context, _cancellationToken);
      }
    }

    protected class OnActionSectionClickedListener : Java.Lang.Object, View.IOnClickListener
    {
      public OnActionSectionClickedListener()
      {
      }
      public void OnClick(View v)
      {
        return;
      }
    }
  }

  #endregion
}
