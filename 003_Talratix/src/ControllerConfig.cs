/*
 * Holds the settings for a protocol's controller page, such as titles, resource keys for summaries
 * and the remove dialog, and remove and encryption support. Instances are created only through the
 * nested Builder, whose setters write into one ControllerConfig that Build then returns.
 */
namespace Talratix
{
    /// <summary>
    /// This helps to define the behavior for Controller feature which is available to only certain protocols like Philips Hue, Insteon, Zwave
    /// </summary>
    internal class ControllerConfig
    {
        /// <summary>
        /// Titles are passed in as already-localized strings.
        /// </summary>
        public string PageTitle { get; private set; }
        public string TableTitle { get; private set; }
        public string ControllerTitle { get; private set; }

        /// <summary>
        /// The summary and dialog values are kept as objects; the protocol configs pass in I18N
        /// keys here, not resolved strings.
        /// </summary>
        public object PairedSummaryRes { get; private set; }
        public object UnpairedSummaryRes { get; private set; }
        public object UnpairedAndRemovedSummaryRes { get; private set; }

        /// <summary>
        /// Stays false unless SetSupportsRemove is called, and the same holds for
        /// SupportsEncryption.
        /// </summary>
        public bool SupportsRemove { get; private set; }

        public bool SupportsEncryption { get; private set; }

        public object RemoveDialogContent { get; private set; }

        /// <summary>
        /// Each setter changes the shared config and returns the builder so calls can be chained.
        /// </summary>
        internal class Builder
        {
            public Builder SetPageTitle(string value)
            {
                config.PageTitle = value;
                return this;
            }

            public Builder SetTableTitle(string value)
            {
                config.TableTitle = value;
                return this;
            }

            public Builder SetControllerTitle(string value)
            {
                config.ControllerTitle = value;
                return this;
            }

            public Builder SetPairedSummaryRes(object value)
            {
                config.PairedSummaryRes = value;
                return this;
            }

            public Builder SetUnpairedSummaryRes(object value)
            {
                config.UnpairedSummaryRes = value;
                return this;
            }

            public Builder SetUnpairedAndRemovedSummaryRes(object value)
            {
                config.UnpairedAndRemovedSummaryRes = value;
                return this;
            }

            public Builder SetSupportsRemove(bool value)
            {
                config.SupportsRemove = value;
                return this;
            }

            public Builder SetSupportsEncryption(bool value)
            {
                config.SupportsEncryption = value;
                return this;
            }

            public Builder SetRemoveDialogContent(object value)
            {
                config.RemoveDialogContent = value;
                return this;
            }

            /// <summary>
            /// Returns the same instance every time. A setter called after Build still changes the
            /// config that was already returned.
            /// </summary>
            public ControllerConfig Build()
            {
                return config;
            }

            private readonly ControllerConfig config = new ControllerConfig();
        }

        /// <summary>
        /// Private, so outside code can get an instance only through Builder, which can call it
        /// because it is nested.
        /// </summary>
        private ControllerConfig()
        {
        }
    }
}
