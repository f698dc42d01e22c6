using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;
using Talratix.SwaggerV2.Client;

namespace Talratix.ViewModel
{
    /// <summary>
    /// View model for Showroom MakerWanted details.
    /// </summary>
    internal class ShowroomMakerWantedDetailViewModel : ShowroomItemDetailViewModel
    {
        private ShowroomMakerWantedDetail MakerWantedModel { get; set; }

        protected override ShowroomItemDetail ItemModel => MakerWantedModel;

        public string Name => MakerWantedModel?.Name;

        public override string Description => MakerWantedModel?.Desc;

        /// <summary>
        /// True to allow editing.
        /// </summary>
        public bool CanEdit =>
            !EnablePioneerClub &&
            (Author?.UserIsViewer ?? false);

        public string ProductUri => MakerWantedModel?.ProductUri;

        public string CoverImageUri => MakerWantedModel?.CoverImageUri;

        public string Manufacturer => MakerWantedModel?.Manufacturer;

		public string Model => MakerWantedModel?.Model;

		public string ModelNumber => MakerWantedModel?.ModelNumber;

		protected override string ContentReportType => ContentReportViewModel.CR_TYPE_MAKER_WANTED;

        /// <summary>
        /// Number of requestors.
        /// </summary>
        public long RequestCount
        {
            get { return MakerWantedModel.RequestCount; }
            set
            {
                MakerWantedModel.RequestCount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True if pioneer program is enabled is user wants to take part.
        /// </summary>
        public bool EnablePioneerClub => UserMisc?.EnablePioneerClub ?? false;

        /// <summary>
        /// True if the user has reserved this request.
        /// </summary>
        public bool ReservedByUser => UserMisc?.ReservedMakerWantedRequestName == Name;

        /// <summary>
        /// User that has reserved this request.
        /// </summary>
        public UserPreviewViewModel ReservedBy { get; private set; }

        /// <summary>
        /// True if the device is already reserved by another user.
        /// </summary>
        public bool IsReserved => (EnablePioneerClub && 
                                   MakerWantedModel?.ReservedBy != null &&
                                   !ReservedByUser );

        /// <summary>
        /// True if the maker request is unreserved so the user can click the reserve button.
        /// </summary>
        public bool CanReserve => EnablePioneerClub && 
                                  ( MakerWantedModel?.ReservedBy == null || 
                                  ReservedByUser);

        /// <summary>
        /// True to show reserve button.
        /// </summary>
        public bool ShowReserve =>
            EnablePioneerClub &&
            (MakerWantedModel?.ReservedBy == null || 
            MakerWantedModel?.ReservedBy.Username == AppContext.CurrentUserUsername) &&
            (UserMisc?.ReservedMakerWantedRequestName != Name);

        /// <summary>
        /// True to show cancel reserve button.
        /// </summary>
        public bool ShowCancelReserve => EnablePioneerClub && ReservedByUser;

        /// <summary>
        /// True to show fulfill button.
        /// </summary>
        public bool ShowFulfill => !EnablePioneerClub;

        /// <summary>
        /// Wanted requests have no release notes, so this is always empty.
        /// </summary>
        public override string WhatsNew => string.Empty;

		/// <summary>
		/// True if the user wants the new MakerWanted device.
		/// Can only be true is user account has liked status enable.
		/// </summary>
		private bool isRequested;
		public bool IsRequested
		{
			get { return isRequested; }
			set
			{
				isRequested = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// String with number of requestors.
		/// </summary>
		public string NumRequestorsString
		{
			get
			{
				if ( RequestCount > 1 ) {
					return I18N.Format(I18N.MwRequestedByMany, RequestCount);
				}
				return I18N.String(I18N.MwRequestedByOne);
			}
		}

		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="name">Name of list.</param>
		/// <param name="tag">Unique tag associated with this object.  Pass null
		///  or empty to use default.</param>
		public ShowroomMakerWantedDetailViewModel( string name, string tag = null )
		{
            fetchName = name;
            FetchTag = tag;
		}

		/// <summary>
		/// The server's tag replaces FetchTag before the base refresh, so later fetches use the
		/// resolved tag.
		/// </summary>
		protected override async Task<bool> RefreshInternalAsync( CancellationToken cancellationToken, bool force )
		{
			var result = await DataBroker.GetMakerWantedDetailAsync( fetchName, FetchTag, DefaultErrorHandler, cancellationToken, force );
			
			if ( !result.Succeeded ) {
				return false;
			}
			MakerWantedModel = result.Data;

			// In case a request is being made with a default tag (new name?), update fetchTag with
			// the one we got back from the server.
			FetchTag = MakerWantedModel.Tag;

			// The reviews list is rebuilt on every refresh with a preview of five posts, keyed by
			// Title.
			PostListViewModel = new FeatureRequestReviewsViewModel( Title, REVIEW_PREVIEW_COUNT );
			
			bool initResult = await base.RefreshInternalAsync( cancellationToken, force );
			if ( !initResult ) {
				return false;
			}

			// Create view model for the user that reserved this request
			if ( MakerWantedModel.ReservedBy != null ) {
				ReservedBy = new UserPreviewViewModel( MakerWantedModel.ReservedBy );
				if ( !await ReservedBy.InitAsync( cancellationToken ) ) {
					return false;
				}
			}

			// determine if like status for this model
            if ( AppContext.UserLoggedIn && UserMisc != null ) {
                IsRequested = UserMisc.IsShowroomItemLiked( Title );
            }

			OnAllPropertiesChanged();
			return true;
		}

		/// <summary>
		/// Toggle requested status.
		/// </summary>
		public async Task ToggleRequestTooAsync( CancellationToken ctoken )
		{
			if (ItemModel == null)
			{
				return;
			}
			
			if (IsRequested)
			{
				DataResult<bool> result = await DataBroker.RemoveLikeAsync(DefaultErrorHandler, Title,
																			ItemType, ctoken);

				if (result.Succeeded)
				{
					// show a preview numRequestor count
					// for the user's feedback, while we wait
					// for the real number
					if (RequestCount > 1)
					{
						RequestCount -= 1;
					}

					IsRequested = !IsRequested;
				}
			}
			else
			{
				DataResult<bool> result = await DataBroker.AddLikeAsync(DefaultErrorHandler, Title,
																		 ItemType, ctoken);

				if (result.Succeeded)
				{
					// show a preview numRequestor count
					// for the user's feedback, while we wait
					// for the real number
					RequestCount += 1;

					IsRequested = !IsRequested;
				}
			}
			OnPropertyChanged(nameof(NumRequestorsString));
			OnPropertyChanged(nameof(IsRequested));
			OnPropertyChanged(nameof(RequestCount));
		}

        /// <summary>
        /// Update and refresh the view with user's edits.
        /// </summary>
        public void UpdateWithEdits(string description, string coverImageUri)
        {
            // Edits are applied to the local model only; this method sends nothing to the server.
            MakerWantedModel.UpdateWithEdits(description, coverImageUri);
            OnAllPropertiesChanged();
        }

        /// <summary>
        /// Remove the app/device user request.
        /// </summary>
        public async Task<AsyncResult> CancelReserveMakerWantedRequest(CancellationToken ctoken)
        {
            // With the pioneer club off there is nothing to cancel, so success with no message is
            // returned. Throws if UserMisc is null.
            if (!UserMisc.EnablePioneerClub)
            {
                return new AsyncResult(
                    true,
                    ""
                    );
            }

            string errorMessage = "";

            // The handler logs every error and always returns true; known server error names map
            // to localized messages and anything else uses the extracted error text.
            var result = await DataBroker.CancelReserveMakerWantedRequest(MakerWantedModel.Name,
                err =>
                {
                    Util.LogEx(err.Ex);

                    if (err.Ex is ApiException ex)
                    {
                        var apiError = Util.GetErrorName(ex);
                        switch (apiError)
                        {
                            case "AlreadyReserved":
                                errorMessage = I18N.String(I18N.MwReservationFailedAnotherUser);
                                return true;
                            case "AlreadyFulfilled":
                                errorMessage = I18N.String(I18N.MwReservationFailedFulfilled);
                                return true;
                        }
                    }

                    var error = Util.ExtractError(err.Ex, DefaultErrorSummary);
                    errorMessage = error.Item1;
                    return true;
                }, ctoken);
            
            if (result.Succeeded)
            {
                // Refreshing reloads the reservation state that drives the button flags.
                await RefreshAsync(ctoken);
            }
            else
            {
                ErrorSummary = errorMessage;
            }

            return new AsyncResult(result.Succeeded, errorMessage);
        }

        /// <summary>
        /// Reserve the maker wanted to the current user.
        /// </summary>
        public async Task<AsyncResult> ReserveMakerWantedRequest(CancellationToken ctoken)
        {
            var result = await ReserveMakerWantedRequest(UserMisc, MakerWantedModel.Name, DataBroker, DefaultErrorSummary, ctoken);
            if (result.Success)
            {
                await RefreshAsync(ctoken);
            }
            else
            {
                ErrorSummary = result.ErrorSummary;
            }
            return result;
        }

        internal static async Task<AsyncResult> ReserveMakerWantedRequest(UserMisc UserMisc, string name, DataBroker dataBroker, string defaultErrorSummary,
            CancellationToken ctoken)
        {
            // Mirrors the cancel path: a disabled pioneer club counts as success without a server
            // call.
            if (!UserMisc.EnablePioneerClub)
            {
                return new AsyncResult(
                    true,
                    ""
                );
            }

            // A user may hold only one reservation. This is checked locally first, and the server
            // can still reject with ReserveOnlyOne.
            if (!string.IsNullOrEmpty(UserMisc.ReservedMakerWantedRequestName))
            {
                return new AsyncResult(
                    false,
                    I18N.String(I18N.MwReservationFailedOnlyOneRequestAllowed)
                );
            }

            string errorMessage = "";

            var result = await dataBroker.ReserveMakerWantedRequest(name,
                err =>
                {
                    if (err.Ex is ApiException ex)
                    {
                        var apiError = Util.GetErrorName(ex);
                        switch (apiError)
                        {
                            case "ReserveOnlyOne":
                                errorMessage = I18N.String(I18N.MwReservationFailedOnlyOneRequestAllowed);
                                return true;
                            case "AlreadyReserved":
                                errorMessage = I18N.String(I18N.MwReservationFailedAnotherUser);
                                return true;
                            case "AlreadyFulfilled":
                                errorMessage = I18N.String(I18N.MwReservationFailedFulfilled);
                                return true;
                        }
                    }

                    var error = Util.ExtractError(err.Ex, defaultErrorSummary);
                    errorMessage = error.Item1;
                    return true;
                }, ctoken);
            
            // The error message is filled only by the handler, so it is empty on success.
            return result.Succeeded ? new AsyncResult(true, "") : new AsyncResult(false, errorMessage);
        }
    }
}
