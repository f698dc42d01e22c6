/*
 * Holds the name for a new app. The name starts from the one passed in and is replaced by a unique
 * one from CloudCache. ValidateName checks it as it is edited, and DataBroker receives it when the
 * app is created.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
	internal class AddAppViewModel : ConnectedViewModel
	{
		//============================================================[ Members ]===============

		private string appName;
		public BaseStringVM Name { get; } = new BaseStringVM();
		public Action<string> NameValidator
		{
			get
			{
				return ValidateName;
			}
		}

		//============================================================[ Properties ]============

		public bool IsSupportedApiVersion { get; }

		//============================================================[ Methods ]===============

		public AddAppViewModel( string appName, int apiVersion ) : base()
		{
			// appName keeps the name passed in, while Name.Value may later be replaced or edited;
			// AddAppAsync receives both.
			Name.Value = this.appName = appName;
			Name.Validate = ValidateName;
			IsSupportedApiVersion = ApiVersion.IsSupportedDAppApiVersion( apiVersion );

			Initialize();
		}

		private void Initialize()
		{
			Name.Value = DetermineUniqueName( Name.Value );
		}

		private string DetermineUniqueName( string initialName )
		{
			// The unique name is marked valid without running ValidateName.
			Name.IsValid = true;
			return CloudCache.DetermineUniqueName( initialName );
		}

		private void ValidateName( string name )
		{
			var result = Validation.ValidateAppName( name, null, null );

			// A null result from Validation.ValidateAppName means the name is acceptable, so the
			// error text is cleared.
			if ( result == null )
			{
				Name.ErrorText = "";
				Name.IsValid = true;
			}
			else
			{
				Name.ErrorText = result;
				Name.IsValid = false;
			}
		}

		public async Task<string> CreateAppAsync( CancellationToken ctoken )
		{
			// Returns the final name on success and null on failure; errors go to
			// DefaultErrorHandler.
			if ( ( await DataBroker.AddAppAsync( DefaultErrorHandler, appName, Name.Value, ctoken, false ) ).Succeeded )
			{
				return Name.Value;
			}
			else
			{
				return null;
			}
		}

	}
}
