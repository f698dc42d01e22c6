namespace Talratix.ViewModel
{
	/// <summary>
	/// Flags describing why saving public info failed. All are false by default.
	/// </summary>
	class PublicInfoSaveResult
	{
		/// <summary>
		/// Cloud error.
		/// </summary>
		public bool CloudError;

		/// <summary>
		/// Name was invalid, could not be forced.
		/// </summary>
		public bool NameInvalid;

		/// <summary>
		/// Name was invalid, but may be forced changed.
		/// </summary>
		public bool CanForceChangeName;

		public bool VideoUploadWasStarted;
	}
}
