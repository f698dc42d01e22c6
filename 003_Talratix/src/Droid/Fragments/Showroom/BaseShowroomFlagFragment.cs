/*
 * Base dialog for reporting a piece of content. It builds a report form from a view model produced
 * by ContentReporter, binds the form's checkboxes and text to that model, and submits it through
 * the same reporter. As in the other showroom fragments, the form is built at once when
 * DataSourceViewModel is already initialized, or after OnResume's load finishes. Subclasses must
 * set ContentReporter and DataSourceViewModel before the view is created, since both are used here
 * without null checks.
 */
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using System;
using System.Threading.Tasks;

namespace Talratix.Droid.Fragments.Showroom
{
    internal abstract class BaseShowroomFlagFragment : BaseFullScreenDialogFragment
    {
        protected IContentReporter ContentReporter;
        protected ConnectedViewModel DataSourceViewModel;

        private ContentReportViewModel _contentReportViewModel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.ComposeContentFlagView);

            if (IsViewModelInitialized(DataSourceViewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            ActionBarTitle = I18N.String(I18N.CrdTitle);

            DataSourceViewModel.ClearError();

            if (!IsViewModelInitialized(DataSourceViewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        private async Task BeginLoadingAsync()
        {
            var success = await InitializeFragmentViewModelAsync(DataSourceViewModel);

            // Skipped when loading failed or the view no longer exists.
            if (success && View != null)
            {
                CreateView(View);
            }
        }

        protected void CreateView(View view)
        {
            // A fresh report model is made on every build, so the checkboxes start from whatever
            // state the reporter gives it.
            _contentReportViewModel = ContentReporter.GenerateContentReportViewModel();

            var reviewDescrTextView = view.FindViewById<TextView>(Resource.Id.reviewTypeDescrTextView);
            var maliciousCheckbox = view.FindViewById<CheckBox>(Resource.Id.maliciousCheckbox);
            var offensiveCheckbox = view.FindViewById<CheckBox>(Resource.Id.offensiveCheckbox);
            var spamCheckbox = view.FindViewById<CheckBox>(Resource.Id.spamCheckbox);
            var reportEditText = view.FindViewById<EditText>(Resource.Id.otherCheckboxEditText);
            var submitButton = view.FindViewById<Button>(Resource.Id.sendReportButton);

            reviewDescrTextView.Text = _contentReportViewModel.ReportDescription;

            // When the malicious option does not apply, the checkbox is hidden and left unbound,
            // so the model's Malicious value is never changed from this form.
            if (_contentReportViewModel.ShouldShowMalicious)
            {
                Bindings.Add(
                    new Binding<bool, bool>(_contentReportViewModel, () => _contentReportViewModel.Malicious, maliciousCheckbox,
                        () => maliciousCheckbox.Checked, BindingMode.TwoWay));
            }
            else
            {
                maliciousCheckbox.Hide();
            }

            // Two-way bindings keep the model and the checkboxes and text in step in both
            // directions.
            Bindings.Add(
                new Binding<bool, bool>(_contentReportViewModel, () => _contentReportViewModel.Objectionable, offensiveCheckbox,
                    () => offensiveCheckbox.Checked, BindingMode.TwoWay));
            Bindings.Add(new Binding<bool, bool>(_contentReportViewModel, () => _contentReportViewModel.Spam, spamCheckbox,
                () => spamCheckbox.Checked, BindingMode.TwoWay));
            Bindings.Add(new Binding<string, string>(_contentReportViewModel, () => _contentReportViewModel.Message, reportEditText,
                () => reportEditText.Text, BindingMode.TwoWay));
            // BindingMode.Default carries SubmitButtonEnabled onto the button one way; the
            // button's state is never written back to the model.
            Bindings.Add(new Binding<bool, bool>(_contentReportViewModel, () => _contentReportViewModel.SubmitButtonEnabled,
                submitButton, () => submitButton.Enabled, BindingMode.Default));

            submitButton.Click += async (sender, args) =>
            {
                // On success the report is confirmed and the dialog leaves the back stack; on
                // failure the reporter's own error message is shown and the form stays open for
                // another try.
                var success = await ContentReporter.ReportContentAsync(_contentReportViewModel, CancellationToken);
                if (success)
                {
                    BuildSnackbar(I18N.String(I18N.CrdPostReportSuccess)).Show();
                    FragmentController.PopBackStack();
                }
                else
                {
                    BuildSnackbar(ContentReporter.ContentReportErrorMessage).Show();
                }
            };
        }
    }
}
