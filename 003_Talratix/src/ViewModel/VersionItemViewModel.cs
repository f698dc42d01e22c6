/*
 * Exposes one client release's version string and release notes for display, reading both from the
 * release object passed to the constructor each time they are accessed.
 */
using Talratix.Model;
using System;

namespace Talratix.ViewModel
{
    /// <summary>
    /// Version information which is displayed when an update is available.
    /// </summary>
    class VersionItemViewModel : BaseViewModel
    {
        private ClientVersionRelease version;

        public string Version
        {
            get
            {
                return version.Version;
            }
        }

        public string WhatsNew
        {
            get
            {
                return version.ReleaseNotes;
            }
        }

        public VersionItemViewModel(ClientVersionRelease ver)
        {
            version = ver;
        }
    }
}
