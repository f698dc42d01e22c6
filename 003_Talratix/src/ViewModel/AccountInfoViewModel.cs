/*
 * Loads the signed-in user's account details through the data broker into bindable properties and
 * writes the marketing-consent choice back. Init and refresh share one path. That path copies
 * email, phone, settings and consent from the broker result, then resolves the time zone. The
 * settings object kept from that load is the one later edited and saved, so a successful load must
 * come before a save.
 */
using Talratix.Cloud;
using Talratix.Model;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    class AccountInfoViewModel : ConnectedViewModel
    {
        public string emailAddress;
        public string phoneNumber;
        TimeZoneData timeZone;
        bool marketingConsent;
        /// <summary>
        /// Set only by a successful refresh; SaveAccountSettingsAsync mutates and sends this same
        /// instance.
        /// </summary>
        UserAccountInfoSettings accountSettings;

        public string EmailAddress
        {
            get => emailAddress;
            set 
            {
                emailAddress = value;
                OnPropertyChanged(nameof(EmailAddress));
            }
        }
        public string PhoneNumber 
        {
            get => phoneNumber;
            set
            {
                phoneNumber = value;
                OnPropertyChanged(nameof(PhoneNumber));
            }                      
        }
        public TimeZoneData TimeZone
        {
            get => timeZone;
            set
            {
                timeZone = value;
                OnPropertyChanged(nameof(TimeZone));
            }
        }
        public bool MarketingConsent
        {
            get => marketingConsent;
            set
            {
                marketingConsent = value;
                OnPropertyChanged(nameof(MarketingConsent));
            }
        }
        protected override Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            return RefreshInternalAsync(cancellationToken, true);
        }

        protected override async Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force = true)
        {
            // On failure the properties keep their earlier values and false is returned; the error
            // itself goes to DefaultErrorHandler.
            var result = await DataBroker.GetAccountInfoAsync(DefaultErrorHandler, cancellationToken, true);
            if (!result.Succeeded)
            {
                return false;
            }
            
            EmailAddress = result.Data.Email;
            PhoneNumber = result.Data.Phone;
            accountSettings = result.Data.Settings;
            MarketingConsent = accountSettings.Promotional.Email;

            // A zone id the lookup cannot resolve is logged and leaves TimeZone at its previous
            // value; the refresh still reports success.
            try
            {
                TimeZone = TimeZoneData.GetFromZoneId(result.Data.UserTimeZone);
            }
            catch (TimeZoneNotFoundException)
            {
                Log.Error("TimeZoneData not found for " + result.Data.UserTimeZone);
            }

            return true;
        }

        public async Task<bool> SaveAccountSettingsAsync(CancellationToken ctoken)
        {
            // Copies the bound consent state into the loaded settings just before sending, so all
            // other settings go back as they were loaded.
            accountSettings.Promotional.Email = MarketingConsent;

            var result = await DataBroker.SaveUserAccountSettings(accountSettings, DefaultErrorHandler, ctoken);
            return result.Succeeded;
        }

        public async Task<bool> RequestPersonalDataAsync(CancellationToken ctoken)
        {
            var result = await DataBroker.RequestPersonalDataAsync(DefaultErrorHandler, ctoken);
            return result.Succeeded;
        }

    }
}
