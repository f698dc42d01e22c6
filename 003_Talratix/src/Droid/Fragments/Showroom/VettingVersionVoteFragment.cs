using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.Showroom.Operations;
using Talratix.Droid.Utils;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace Talratix.Droid.Fragments.Showroom
{
    /// <summary>
    /// Full-screen dialog where the user votes on an experimental device version and leaves
    /// feedback. OnCreate builds a device view model for the name in the arguments, with the
    /// release status fixed to "experimental", plus a separate VettingVoteViewmodel for the vote
    /// and text fields. The view is built at once if the device is already loaded, or else after
    /// loading started in OnResume. The single submit operation is built the first time it is
    /// needed and receives both models.
    /// </summary>
    internal class VettingVersionVoteFragment : BaseFullScreenDialogFragment
    {
        public const string TAG = "VettingVersionVoteFragment";
        private const string NameKey = "Name";

        private ShowroomDeviceDetailViewModel _viewModel;
        private VettingVoteViewmodel _vettingViewModel;

        /// <summary>
        /// Built once and then cached; it captures both view models, so it has to be read after
        /// OnCreate has assigned them or it would hold nulls.
        /// </summary>
        protected override ImmutableList<IOperation> Operations => _operationList ??
                                  (_operationList = ImmutableList.Create<IOperation>(
                                      new SubmitVettingFeedbackOperation(
                                          _viewModel,
                                          _vettingViewModel,
                                          FragmentController
                                      )));

        public static VettingVersionVoteFragment NewInstance(string name)
        {
            var arguments = new Bundle();
            arguments.PutString(NameKey, name);
            var fragment = new VettingVersionVoteFragment {Arguments = arguments};
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var deviceName = Arguments.GetString(NameKey);
            // The release status is always "experimental" here, whatever the device's real status
            // may be.
            _viewModel = new ShowroomDeviceDetailViewModel(deviceName, "experimental");

            _vettingViewModel = new VettingVoteViewmodel();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.dialog_vetting_vote);

            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            _viewModel.ClearError();
            ActionBarTitle = I18N.String(I18N.VoteDialogTitle);

            // Loading starts only while the device model is uninitialized; the error is cleared on
            // every resume regardless.
            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        private async Task BeginLoadingAsync()
        {
            // The view may be destroyed during the await, so CreateView runs only on success and
            // while View still exists.
            if (await InitializeFragmentViewModelAsync(_viewModel).ConfigureAwait(true) && View != null)
            {
                CreateView(View);
            }
        }

        private void CreateView(View view)
        {
            TextView vettingQuestion = view.FindViewById<TextView>(Resource.Id.TxtVettingVoteQuestion);
            RadioGroup voteRadioButtonsGroup = view.FindViewById<RadioGroup>(Resource.Id.RadioVettingVote);
            LinearLayout feedbackSection = view.FindViewById<LinearLayout>(Resource.Id.FeedbackSection);
            TextView feedbackSubtitle = view.FindViewById<TextView>(Resource.Id.TxtVettingFeedbackSubtitle);
            ValidatedEditText feedbackSummary = view.FindViewById<ValidatedEditText>(Resource.Id.ValidatedEditFeedbackSummary);
            ValidatedEditText feedbackDescription =
                view.FindViewById<ValidatedEditText>(Resource.Id.ValidatedEditFeedbackDescription);

            // The HTML text is parsed in compact mode, and ToString keeps only the plain
            // characters, dropping any styling spans.
            vettingQuestion.Text =
                UiUtil.FromHtml(I18N.String(I18N.VoteDialogContent), FromHtmlOptions.ModeCompact)
                    .ToString();

            // One-way binding: FeedbackSubtitle changes in the vote model are copied into the
            // subtitle text view, and Bindings holds the binding so it stays alive.
            Bindings.Add(new Binding<string, string>(_vettingViewModel, () => _vettingViewModel.FeedbackSubtitle,
                feedbackSubtitle, () => feedbackSubtitle.Text));
            // Each ValidatedEditText binds to its own field of the vote model, and those bindings
            // are collected in the same list.
            feedbackSummary.SetUpBindings(_vettingViewModel.FeedbackTitle, Bindings);
            feedbackDescription.SetUpBindings(_vettingViewModel.Feedback, Bindings);

            voteRadioButtonsGroup.CheckedChange += (sender, checkedChangedEventArgs) =>
            {
                // An id other than the two choices, such as -1 when the selection is cleared,
                // calls neither vote method.
                switch (checkedChangedEventArgs.CheckedId)
                {
                    case Resource.Id.RadioVettingVoteYes:
                        _vettingViewModel.UpVoteClicked();
                        break;
                    case Resource.Id.RadioVettingVoteNo:
                        _vettingViewModel.DownVoteClicked();
                        break;
                }

                // The feedback section is revealed on any change, whichever choice was made.
                feedbackSection.Show();
            };
        }
    }
}
