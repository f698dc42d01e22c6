/*
 * Holds a protocol's showroom link settings. Every constructor parameter is optional, so
 * ShowroomConfig(false) means the link is off, both invalid summaries are null and HasHostnames is
 * false. All four values are fixed after construction.
 */
namespace Talratix
{
    internal class ShowroomConfig
    {
        public readonly bool ShowShowroomLink;
        public readonly string ShowroomLinkInvalidSummary;
        public readonly string ShowroomLinkNameInvalidSummary;
        public readonly bool HasHostnames;

        public ShowroomConfig(bool ShowShowroomLink = false, string ShowroomLinkInvalidSummary = null, string ShowroomLinkNameInvalidSummary = null, bool HasHostnames = false)
        {
            this.ShowShowroomLink = ShowShowroomLink;
            this.ShowroomLinkInvalidSummary = ShowroomLinkInvalidSummary;
            this.ShowroomLinkNameInvalidSummary = ShowroomLinkNameInvalidSummary;
            this.HasHostnames = HasHostnames;
        }
    }
}
