/*
 * Holds a video URL entered by the user and its validation state for binding, and exposes the URL
 * check as a delegate through ValidateUrl.
 */
#nullable enable

using System;

namespace Talratix.ViewModel
{
    internal class VideoViewModel : BaseViewModel
    {
        private string? url;
        private string? urlError;

        public string? Url
        {
            get { return url; }
            set
            {
                url = value;
                OnPropertyChanged(nameof(Url));
            } 
        }

        public string? UrlError
        {
            get { return urlError; }
            set
            {
                urlError = value;
                OnPropertyChanged(nameof(UrlError));
            }
        }

        public bool UrlValid
        {
            get { return urlValid; }
            set
            {
                urlValid = value;
                OnPropertyChanged(nameof(UrlValid));
            }
        }

        public Action<string> ValidateUrl { get => DoValidateUrl; }

        private void DoValidateUrl(string? value)
        {
            if (value != null)
            {
                if (!value.StartsWith("https://www.youtube.com") && !value.StartsWith("http://www.youtube.com"))
                {
                    UrlValid = false;
                    UrlError = I18N.String(I18N.AcrVideoErrorInvlidUrl);
                    return;
                }

                UrlValid = true;
            }
        }

        /// <summary>
        /// Starts true, so a new instance reads as valid before any check has run.
        /// </summary>
        private bool urlValid = true;

        public VideoViewModel()
        {
        }
    }
}
