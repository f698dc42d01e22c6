/*
 * Backs a thank-you dialog shown after a maker-wanted request is submitted or fulfilled. The
 * constructor stores the dialog type, device name and requesters. InitInternalAsync then loads the
 * user's misc settings and the current user's profile. Title, DisplayName and the Pioneer Club
 * dependent texts have their data only after that, so all properties are raised again at the end.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;

namespace Talratix.ViewModel
{
    class MakerWantedThankYouViewModel : ConnectedViewModel
    {
        /// <summary>How type of dialog should be shown</summary>
        public enum ThankYouType
        {
            MakerWantedSubmitted,
            MakerWantedFulfilled
        };

        /// <summary>
        /// Number of requester icons shown; requesters beyond it are summarised as a count, so 6
        /// requesters make HasAdditionalRequesters true and 5 do not.
        /// </summary>
        const int NUM_PROFILE_ICONS = 5;

        readonly MyProfileViewModel profileVM;
        UserMisc userMisc;

        public string DeviceName { get; set; }

        public string Title
        {
            get { return I18N.Format(I18N.MwThanksTitle, DisplayName); }
        }

        public List<UserPublicInfo> Requesters { get; set; }

        long NumTotalRequesters
        {
            // Requesters has a public setter, so a null list counts as zero.
            get { return Requesters?.Count ?? 0; }
        }

        public bool HasAdditionalRequesters
        {
            get { return NumTotalRequesters > NUM_PROFILE_ICONS; }
        }

        public bool ShowViewInShowroom
        {
            // Shown only for submitted dialogs while Pioneer Club is off; before init userMisc is
            // null, so EnablePioneerClub reads false.
            get => DialogType == ThankYouType.MakerWantedSubmitted && !EnablePioneerClub;
        }

        bool EnablePioneerClub => userMisc?.EnablePioneerClub ?? false;

        /// <summary>
        /// Gives the count beyond the first NUM_PROFILE_ICONS requesters, for fulfilled dialogs
        /// only. For example, 8 requesters give 3. With NUM_PROFILE_ICONS or fewer requesters
        /// the difference is not positive and null is returned.
        /// </summary>
        public string AdditionalRequestersText
        {
            get
            {
                if (DialogType != ThankYouType.MakerWantedFulfilled)
                {
                    return null;
                }
                if (NumTotalRequesters == 0)
                {
                    return null;
                }
                var additional = NumTotalRequesters - NUM_PROFILE_ICONS;
                if (additional > 0)
                {
                    return I18N.Format(I18N.MwThanksFulfillAdditionalRequestersText, additional);
                }
                return null;
            }
        }

        public string DisplayName
        {
            get { return profileVM.Name; }
        }

        public string ThanksRequestContent
        {
            get
            {
                if (EnablePioneerClub)
                {
                    return I18N.String(I18N.MwThanksForTheRequestPendingContent);
                }
                return I18N.String(I18N.MwThanksForTheRequestContent);
            }
        }

        public ThankYouType DialogType { get; private set; }

        public MakerWantedThankYouViewModel(ThankYouType type, string deviceName, List<UserPublicInfo> requesters)
        {
            DialogType = type;
            DeviceName = deviceName;
            profileVM = new MyProfileViewModel();
            // A null list is replaced by an empty one so the counts start from zero.
            Requesters = requesters ?? new List<UserPublicInfo>();
        }

        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            var userMiscRes = await DataBroker.GetUserMiscAsync(DefaultErrorHandler, cancellationToken);
            if (!userMiscRes.Succeeded)
            {
                return false;
            }
            userMisc = userMiscRes.Data;
            // Runs only once the settings fetch has succeeded. Properties are raised whether or
            // not the profile loads, and the profile result becomes the init result.
            var ok = await profileVM.InitAsync(cancellationToken);
            OnAllPropertiesChanged();
            return ok;
        }
    }
}
