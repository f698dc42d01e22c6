/*
 * Drives a vote dialog: the user picks an up or down vote and may add a feedback title and text,
 * each validated by its own string view model. The vote choice decides whether empty feedback is
 * allowed, which is only for an up vote with both fields empty, and then revalidates both fields.
 * EnablePrimaryButton combines the vote with field validity.
 */
using System.ComponentModel;

namespace Talratix.ViewModel
{
    internal class VettingVoteViewmodel : BaseViewModel
    {
        private bool upVote;
        private bool downVote;
        public VettingFeedbackViewModel Feedback { get; } = new VettingFeedbackViewModel() {Value = string.Empty};
        public VettingFeedbackTitleViewModel FeedbackTitle { get; } = new VettingFeedbackTitleViewModel() {Value = string.Empty};
        /// <summary>
        /// An up vote passes with both fields empty or both valid, and a down vote always needs
        /// both fields valid. With no vote chosen it is false.
        /// </summary>
        public bool EnablePrimaryButton => UpVote && (FeedbackEmpty || FeedbackValid) || DownVote && FeedbackValid;

        public bool UpVote
        {
            get { return upVote; }
            set
            {
                upVote = value;
                OnPropertyChanged("UpVote");
                OnPropertyChanged("EnablePrimaryButton");
                OnPropertyChanged("FeedbackSubtitle");
            }
        }

        public bool DownVote
        {
            get { return downVote; }
            set
            {
                downVote = value;
                OnPropertyChanged("DownVote");
                OnPropertyChanged("EnablePrimaryButton");
                OnPropertyChanged("FeedbackSubtitle");
            }
        }

        /// <summary>
        /// Also shows the down-vote subtitle while no vote is chosen yet.
        /// </summary>
        public string FeedbackSubtitle => UpVote ? I18N.String(I18N.VoteFeedbackUpVoteSubTitle) : I18N.String(I18N.VoteFeedbackDownVoteSubTitle);

        public bool FeedbackEmpty => string.IsNullOrEmpty(Feedback.Value) && string.IsNullOrEmpty(FeedbackTitle.Value);

        public bool FeedbackValid => Feedback.IsValid && FeedbackTitle.IsValid;

        public VettingVoteViewmodel() {
            Feedback.PropertyChanged += FeedbackChanged;
            FeedbackTitle.PropertyChanged += FeedbackChanged;
        }

        public void UpVoteClicked()
        {
            UpVote = true;
            DownVote = false;
            // Empty feedback is allowed on an up vote only while both fields are empty. Once
            // either field has text, both are validated with a minimum length of one.
            Feedback.ValidWhenEmpty = FeedbackEmpty;
            FeedbackTitle.ValidWhenEmpty = FeedbackEmpty;
            FeedbackTitle.Validate(FeedbackTitle.Value);
            Feedback.Validate(Feedback.Value);
        }

        public void DownVoteClicked()
        {
            UpVote = false;
            DownVote = true;
            Feedback.ValidWhenEmpty = false;
            FeedbackTitle.ValidWhenEmpty = false;
            FeedbackTitle.Validate(FeedbackTitle.Value);
            Feedback.Validate(Feedback.Value);
        }

        private void FeedbackChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both fields name their text property Value, so an edit to either one matches here
            // and re-runs validation for both. Other property changes only refresh the button
            // state.
            if (e.PropertyName == nameof(Feedback.Value))
            {
                Feedback.ValidWhenEmpty = UpVote && FeedbackEmpty;
                FeedbackTitle.ValidWhenEmpty = UpVote && FeedbackEmpty;
                FeedbackTitle.Validate(FeedbackTitle.Value);
                Feedback.Validate(Feedback.Value);
            }

            OnPropertyChanged("EnablePrimaryButton");
        }
    }

    internal class VettingFeedbackViewModel : BaseStringVM
    {
        public override InputTypeEnum InputType => InputTypeEnum.TextMultiLine;
        public bool ValidWhenEmpty { get; set; } = true;

        /// <summary>
        /// A null value returns early and leaves IsValid as it was. Otherwise the text must match
        /// the pattern from Util.MatchAnyCharRegex, with a minimum of 0 or 1 characters depending
        /// on ValidWhenEmpty and a maximum of 3000.
        /// </summary>
        public override void ValidationFunction(string value) {
            if (value == null)
                return;
            Validation.ValidateContainsNoForbiddenWords(value, false);
            var regex = Util.MatchAnyCharRegex(ValidWhenEmpty ? 0 : 1, 3000);
            if (!System.Text.RegularExpressions.Regex.IsMatch(value, regex))
            {
                IsValid = false;
                ErrorText = I18N.String(I18N.MedPostLengthError);
            }
            else
            {
                IsValid = true;
            }
        }
    }

    internal class VettingFeedbackTitleViewModel : BaseStringVM
    {
        public override InputTypeEnum InputType => InputTypeEnum.TextTitle;
        public bool ValidWhenEmpty { get; set; } = true;

        public override void ValidationFunction(string value)
        {
            if (value == null)
                return;
            Validation.ValidateContainsNoForbiddenWords(value, false);
            // Same rule as the feedback text, with a limit of 256 characters and the title length
            // message.
            var regex = Util.MatchAnyCharRegex(ValidWhenEmpty ? 0 : 1, 256);
            if (!System.Text.RegularExpressions.Regex.IsMatch(value, regex))
            {
                IsValid = false;
                ErrorText = I18N.String(I18N.MedPostTitleLengthError);
            }
            else
            {
                IsValid = true;
            }
        }
    }
}
