/*
 * Holds the state of a dialog for writing or editing a post, review or feedback message, with an
 * optional title, attachments, review target and question category. Text changes are fed to
 * ValidateTitle and ValidateMessage, which set the valid flags and error texts and then raise
 * SubmitButtonEnabled; the target-type and category setters raise it as well. When the user
 * submits, one of the three send methods gathers the text files and images through GetAttachments.
 * It passes the fields to a post list, an existing post or the settings view model, and reports
 * errors through DefaultErrorHandler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;

namespace Talratix.ViewModel
{
    internal class MessageEditDialogViewModel : FileReceiver
    {
        /// <summary>
        /// Set once from the constructor's hasTitle. When false, the title is never validated and
        /// is sent as null when a post is created or updated.
        /// </summary>
        public readonly bool messageShouldHaveTitle;

        string title;
        string message;
        bool selectTargetType;
        string titleError;
        string messageError;
        bool isDeviceReview;
        bool isDeviceDefReview;
        QuestionCategoryViewModel selectedCategory;
        string titlePlaceholder = I18N.String(I18N.MedTitlePlaceholder);
        string messagePlaceholder = I18N.String(I18N.MedPostBodyPlaceholder);
        bool titleValid = true;
        bool messageValid = true;

        public bool SelectTargetType
        {
            get { return selectTargetType; }
            set
            {
                selectTargetType = value;
                OnPropertyChanged(nameof(SelectTargetType));
            }
        }

        public string MessageTitle
        {
            get { return title; }
            set
            {
                title = value;
                OnPropertyChanged(nameof(MessageTitle));
            }
        }

        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public string MessageTitlePlaceholder
        {
            get { return titlePlaceholder; }
            set
            {
                titlePlaceholder = value;
                OnPropertyChanged(nameof(MessageTitlePlaceholder));
            }
        }

        public string MessagePlaceholder
        {
            get { return messagePlaceholder; }
            set
            {
                messagePlaceholder = value;
                OnPropertyChanged(nameof(MessagePlaceholder));
            }
        }

        public string TitleError
        {
            get { return titleError; }
            set
            {
                titleError = value;
                OnPropertyChanged(nameof(TitleError));
            }
        }

        public bool TitleValid
        {
            get { return titleValid; }
            set
            {
                titleValid = value;
                OnPropertyChanged(nameof(TitleValid));
            }
        }

        public Action<string> ValidateTitle
        {
            get
            {
                // Each read returns a new delegate over this instance. With a title required, a
                // null value leaves TitleValid as it was. A failing value sets the error text,
                // while a passing one only sets TitleValid back to true and keeps the old
                // TitleError, so the view has to go by TitleValid.
                return (value) =>
                    {
                        if (!messageShouldHaveTitle)
                        {
                            TitleValid = true;
                        }
                        else
                        {
                            if (value != null)
                            {
                                // Uses the same 1 to 256 bounds as the constructor's initial
                                // check, so the first state and later edits agree.
                                if (!Regex.IsMatch(value, Util.MatchAnyCharRegex(1, 256)))
                                {
                                    TitleValid = false;
                                    TitleError = I18N.String(I18N.MedPostTitleLengthError);
                                }
                                else
                                {
                                    TitleValid = true;
                                }
                            }
                        }
                        OnPropertyChanged(nameof(SubmitButtonEnabled));
                    };
            }
        }

        public string MessageError
        {
            get { return messageError; }
            set
            {
                messageError = value;
                OnPropertyChanged(nameof(MessageError));
            }
        }

        public bool MessageValid
        {
            get { return messageValid; }
            set
            {
                messageValid = value;
                OnPropertyChanged(nameof(MessageValid));
            }
        }

        public bool IsDeviceReview
        {
            get { return isDeviceReview; }
            set
            {
                isDeviceReview = value;
                OnPropertyChanged(nameof(SubmitButtonEnabled));
            }
        }

        public bool IsDeviceDefReview
        {
            get { return isDeviceDefReview; }
            set
            {
                isDeviceDefReview = value;
                OnPropertyChanged(nameof(SubmitButtonEnabled));
            }
        }

        public Action<string> ValidateMessage
        {
            get
            {
                return (value) =>
                {
                    if (value != null)
                    {
                        // The 1 to 3000 bounds match the constructor; as with the title, a null
                        // value keeps the previous MessageValid.
                        if (!Regex.IsMatch(value, Util.MatchAnyCharRegex(1, 3000)))
                        {
                            MessageValid = false;
                            MessageError = I18N.String(I18N.MedPostLengthError);
                        }
                        else
                        {
                            MessageValid = true;
                        }
                    }
                    OnPropertyChanged(nameof(SubmitButtonEnabled));
                };
            }
        }

        public bool SubmitButtonEnabled
        {
            get
            {
                // Worked case: a valid title and message, with SelectTargetType on but neither
                // review flag set, gives false. With categories shown, no selected category also
                // gives false; this keeps SelectedCategory non-null for CreatePostForListAsync.
                if (TitleValid && MessageValid &&
                    (!SelectTargetType || IsDeviceReview || IsDeviceDefReview) &&
                    (!ShowCategorySelection || SelectedCategory != null))
                {
                    return true;
                }
                return false;
            }
        }

        public override ObservableCollection<ImageViewModel> SelectedImages { get; } = new ObservableCollection<ImageViewModel>();
        public override ObservableCollection<Attachment> SelectedTextFiles { get; } = new ObservableCollection<Attachment>();

        public List<QuestionCategoryViewModel> Categories { get; }
        public QuestionCategoryViewModel SelectedCategory
        {
            get { return selectedCategory; }
            set
            {
                selectedCategory = value;
                OnPropertyChanged(nameof(SelectedCategory));
                OnPropertyChanged(nameof(SubmitButtonEnabled));
            }
        }
        public bool ShowCategorySelection { get; }

        public MessageEditDialogViewModel(
            bool hasTitle,
            ObservableCollection<ImageViewModel> images,
            ObservableCollection<Attachment> textFiles,
            string title,
            string message,
            bool selectTargetType,
            string targetType,
            List<QuestionCategoryViewModel> categories)
        {
            messageShouldHaveTitle = hasTitle;
            MessageTitle = title;
            Message = message;
            // The initial flags are written to the fields, not the properties, so no change events
            // are raised. A dialog without a title is valid on the title side from the start, and
            // a null message starts invalid.
            titleValid = !hasTitle || (title != null && Regex.IsMatch(title, Util.MatchAnyCharRegex(1, 256)));
            messageValid = message != null && Regex.IsMatch(message, Util.MatchAnyCharRegex(1, 3000));
            if (images != null)
            {
                // The passed collections are copied, so adding or removing items in the dialog
                // does not change the caller's collections.
                SelectedImages = new ObservableCollection<ImageViewModel>(images);
            }
            if (textFiles != null)
            {
                SelectedTextFiles = new ObservableCollection<Attachment>(textFiles);
            }
            SelectTargetType = selectTargetType;
            if (targetType != null)
            {
                // Only "device" and "softDevice" select a review target; any other value leaves
                // both flags false.
                switch (targetType)
                {
                    case "device":
                        IsDeviceReview = true;
                        break;
                    case "softDevice":
                        isDeviceDefReview = true;
                        break;
                }
            }

            // Categories stay null when none are given, and the category check in
            // SubmitButtonEnabled is then skipped.
            if (categories != null && categories.Count > 0)
            {
                ShowCategorySelection = true;
                Categories = categories;
            }
            else
            {
                ShowCategorySelection = false;
            }
        }

        List<Attachment> GetAttachments()
        {
            // Text files come first, followed by one image attachment per selected image, built
            // from its URL with a null first argument.
            var attachments = new List<Attachment>(SelectedTextFiles);
            attachments.AddRange(from image in SelectedImages
                                 select new Attachment(null, "image", image.URL));
            return attachments;
        }

        public async Task<bool> CreatePostForListAsync(PostListViewModel postList, CancellationToken ctoken)
        {
            // Only IsDeviceReview is passed on as the hardware review flag. The category name is
            // read from SelectedCategory, which SubmitButtonEnabled requires to be set whenever
            // categories are shown.
            return await postList.CreatePostAsync(
                attachments: GetAttachments(),
                message: Message,
                title: messageShouldHaveTitle ? MessageTitle : null,
                isHardwareReview: IsDeviceReview,
                category: ShowCategorySelection ? SelectedCategory.Name : null,
                ctoken: ctoken,
                errorHandler: DefaultErrorHandler);
        }

        public async Task<bool> UpdatePostAsync(PostViewModel post, CancellationToken ctoken)
        {
            // With SelectTargetType on, any state other than a device review is sent as
            // "softDevice"; with it off, no target type is sent.
            return await post.UpdatePostAsync(
                title: messageShouldHaveTitle ? MessageTitle : null,
                message: Message,
                attachments: GetAttachments(),
                targetType: SelectTargetType ? (IsDeviceReview ? "device" : "softDevice") : null,
                ctoken: ctoken,
                errorHandler: DefaultErrorHandler);
        }

        public async Task<bool> SendFeedbackAsync(SettingsViewModel settings, CancellationToken ctoken, List<Attachment> logs = null)
        {
            // Feedback always sends MessageTitle, even when messageShouldHaveTitle is false, and
            // passes any logs through unchanged.
            return await settings.SendFeedbackAsync(Message, MessageTitle, GetAttachments(), ctoken, logs);
        }
    }
}
